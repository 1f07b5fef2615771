using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the SupplyFertiPlotAction print.
	/// </summary>
	public class SupplyFertiPlotActionPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? HarvestId { get; set; }

		public List<Guid> SupplyIds { get; set; }

		#endregion
	}
}
