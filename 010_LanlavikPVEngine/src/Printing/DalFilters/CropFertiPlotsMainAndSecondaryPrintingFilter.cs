using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the CropFertiPlotsMainAndSecondary print.
	/// </summary>
	public class CropFertiPlotsMainAndSecondaryPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid HarvestYearId { get; set; }

		public List<Guid> PlotIds { get; set; }

		#endregion
	}
}
