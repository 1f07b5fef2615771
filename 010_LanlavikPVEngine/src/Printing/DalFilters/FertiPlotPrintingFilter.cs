using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the FertiPlot print.
	/// </summary>
	public class FertiPlotPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> FertiPlotIds { get; set; }

		#endregion
	}
}
