using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlantedGrape print.
	/// </summary>
	public class PlantedGrapePrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> PlantedGrapeIds { get; set; }

		public List<Guid> PlotIds { get; set; }

		#endregion
	}
}
