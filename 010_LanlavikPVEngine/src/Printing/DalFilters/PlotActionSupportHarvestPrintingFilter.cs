using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotActionSupportHarvest print.
	/// </summary>
	public class PlotActionSupportHarvestPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public Guid? HarvestId { get; set; }

		public bool IsExport { get; set; }

		public bool IsUndersownActionIncluded { get; set; }

		public Guid? SupportId { get; set; }

		#endregion
	}
}
