using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ItemStockPriceSupply print.
	/// </summary>
	public class ItemStockPriceSupplyPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public DateTime? EndingDate { get; set; }

		public Guid? FarmId { get; set; }

		public Guid HarvestYearId { get; set; }

		public int? PeriodKindId { get; set; }

		public DateTime? StartingDate { get; set; }

		public Guid SupplyId { get; set; }

		#endregion
	}
}
