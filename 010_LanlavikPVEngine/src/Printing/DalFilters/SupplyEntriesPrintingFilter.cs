using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the SupplyEntries print.
	/// </summary>
	public class SupplyEntriesPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid CurrentFarmId { get; set; }

		public DateTime? EndingDate { get; set; }

		public int? PeriodKindId { get; set; }

		public DateTime? StartingDate { get; set; }

		public List<Guid> SupplyEntryIds { get; set; }

		#endregion
	}
}
