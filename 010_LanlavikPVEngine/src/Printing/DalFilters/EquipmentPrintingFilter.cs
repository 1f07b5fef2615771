using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Equipment print.
	/// </summary>
	public class EquipmentPrintingFilter : PrintingFilterBase {
		#region Properties

		public bool DisplayDepreciation { get; set; }

		public DateTime? EndingDate { get; set; }

		public List<Guid> EquipmentIds { get; set; }

		public Guid FarmId { get; set; }

		public Guid? HarvestYearId { get; set; }

		public bool OnlyWithEquiMaint { get; set; }

		public int? PeriodKindId { get; set; }

		public DateTime? StartingDate { get; set; }

		#endregion
	}
}
