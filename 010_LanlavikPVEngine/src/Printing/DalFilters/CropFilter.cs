using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Crop print: the crops, the harvest year and the plots selected.
	/// </summary>
	public class CropFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> CropIds { get; set; }

		public Guid? HarvestYearId { get; set; }

		public List<Guid> SelectedPlotsId { get; set; }

		#endregion
	}
}
