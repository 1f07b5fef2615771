using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ActionSupply print.
	/// </summary>
	public class ActionSupplyPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		#endregion
	}
}
