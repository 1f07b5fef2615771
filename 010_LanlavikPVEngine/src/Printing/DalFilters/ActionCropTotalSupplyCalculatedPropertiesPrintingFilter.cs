using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ActionCropTotalSupplyCalculatedProperties print.
	/// </summary>
	public class ActionCropTotalSupplyCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid ActionId { get; set; }

		public Guid? CropId { get; set; }

		public Guid? FarmId { get; set; }

		public Guid? SupplyId { get; set; }

		#endregion
	}
}
