using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the CropPlotsMainAndSecondary print.
	/// </summary>
	public class CropPlotsMainAndSecondaryPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid HarvestYearId { get; set; }

		public List<Guid> PlotIds { get; set; }

		#endregion
	}
}
