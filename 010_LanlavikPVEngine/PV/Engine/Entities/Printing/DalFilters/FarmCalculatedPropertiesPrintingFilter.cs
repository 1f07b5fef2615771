using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the FarmCalculatedProperties print: the farm, its harvest year and the plots selected.
	/// </summary>
	public class FarmCalculatedPropertiesPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public Guid FarmId { get; set; }

		public Guid HarvestYearId { get; set; }

		public List<Guid> SelectedPlotIds { get; set; }

		#endregion
	}
}
