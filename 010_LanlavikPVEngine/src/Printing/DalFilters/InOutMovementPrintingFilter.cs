using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the InOutMovement print.
	/// </summary>
	public class InOutMovementPrintingFilter : PrintingFilterBase {
		#region Properties

		public DateTime? EndingDate { get; set; }

		public Guid? FarmId { get; set; }

		public Guid? HarvestYearId { get; set; }

		public int? PeriodKindId { get; set; }

		public DateTime? StartingDate { get; set; }

		public Guid? SupplyId { get; set; }

		#endregion
	}
}
