using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the NextUndersownPlot print.
	/// </summary>
	public class NextUndersownPlotPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> PlotIds { get; set; }

		#endregion
	}
}
