/*
 * Adds to the common printing filter the criteria of the StockPriceSupply print: a required
 * harvest year, an optional current farm and date range, farm, stock price and supply id lists, a
 * nullable period kind and a nullable NFlux declaration flag.
 */
using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the StockPriceSupply print.
	/// </summary>
	public class StockPriceSupplyPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public Guid? CurrentFarmId { get; set; }

		public DateTime? EndingDate { get; set; }

		public List<Guid> FarmIds { get; set; }

		public Guid HarvestYearId { get; set; }

		public bool? IsForNFluxDeclaration { get; set; }

		public int? PeriodKindId { get; set; }

		public DateTime? StartingDate { get; set; }

		public List<Guid> StockPriceSupplyIds { get; set; }

		public List<Guid> SupplyIds { get; set; }

		#endregion
	}
}
