using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ActionSupportHarvestMovement print.
	/// </summary>
	public class ActionSupportHarvestMovementPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public bool ByAction { get; set; }

		public Guid? HarvestId { get; set; }

		public Guid? SupportId { get; set; }

		#endregion
	}
}
