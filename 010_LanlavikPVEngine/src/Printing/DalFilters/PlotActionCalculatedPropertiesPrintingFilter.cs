using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotActionCalculatedProperties print.
	/// </summary>
	public class PlotActionCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public Guid? HarvestYearId { get; set; }

		public bool IsUndersownActionIncluded { get; set; }

		public Guid? PlotId { get; set; }

		public Guid? SupportId { get; set; }

		#endregion
	}
}
