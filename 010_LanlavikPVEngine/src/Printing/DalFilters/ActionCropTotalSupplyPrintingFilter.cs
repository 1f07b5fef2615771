using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ActionCropTotalSupply print.
	/// </summary>
	public class ActionCropTotalSupplyPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public Guid? FarmId { get; set; }

		#endregion
	}
}
