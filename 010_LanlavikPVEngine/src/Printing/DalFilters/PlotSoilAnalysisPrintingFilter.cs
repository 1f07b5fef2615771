using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotSoilAnalysis print.
	/// </summary>
	public class PlotSoilAnalysisPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> PlotIds { get; set; }

		#endregion
	}
}
