using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotAction print.
	/// </summary>
	public class PlotActionPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> ActionIds { get; set; }

		public bool AllExportFields { get; set; }

		public short IsUndersownActionIncluded { get; set; }

		public Guid? PlotId { get; set; }

		#endregion
	}
}
