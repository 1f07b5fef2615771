using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotSeedTreatmentsSupply print.
	/// </summary>
	public class PlotSeedTreatmentsSupplyPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public Guid? PlotId { get; set; }

		#endregion
	}
}
