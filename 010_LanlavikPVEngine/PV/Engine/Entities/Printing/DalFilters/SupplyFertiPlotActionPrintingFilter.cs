using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the SupplyFertiPlotAction print.
	/// </summary>
	public class SupplyFertiPlotActionPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public Guid? HarvestId { get; set; }

		public List<Guid> SupplyIds { get; set; }

		#endregion
	}
}
