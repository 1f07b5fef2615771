using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the FertiPlotFertilizer print.
	/// </summary>
	public class FertiPlotFertilizerPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? FertiPlotId { get; set; }

		#endregion
	}
}
