using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the SpreadingUnit print.
	/// </summary>
	public class SpreadingUnitPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> SpreadingUnitIds { get; set; }

		#endregion
	}
}
