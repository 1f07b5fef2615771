using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Plot print.
	/// </summary>
	public class PlotPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<int> ActionStatusIds { get; set; }

		public Guid? HarvestYearId { get; set; }

		public PVPlotKinds PVPlotKinds { get; set; }

		public List<Guid> PlotIds { get; set; }

		#endregion
	}
}
