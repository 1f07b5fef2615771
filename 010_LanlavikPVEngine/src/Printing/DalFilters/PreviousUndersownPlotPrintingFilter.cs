using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PreviousUndersownPlot print.
	/// </summary>
	public class PreviousUndersownPlotPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> PlotIds { get; set; }

		#endregion
	}
}
