using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the FertiPlotAction print.
	/// </summary>
	public class FertiPlotActionPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> ActionIds { get; set; }

		public Guid FertiPlotId { get; set; }

		#endregion
	}
}
