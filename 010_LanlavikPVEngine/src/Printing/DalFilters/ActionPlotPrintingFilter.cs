using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ActionPlot print.
	/// </summary>
	public class ActionPlotPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public List<Guid> PlotIds { get; set; }

		#endregion
	}
}
