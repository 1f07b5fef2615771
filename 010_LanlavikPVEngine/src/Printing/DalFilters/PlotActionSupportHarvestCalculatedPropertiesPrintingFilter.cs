using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotActionSupportHarvestCalculatedProperties print.
	/// </summary>
	public class PlotActionSupportHarvestCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid ActionId { get; set; }

		public Guid HarvestId { get; set; }

		public Guid SupportId { get; set; }

		#endregion
	}
}
