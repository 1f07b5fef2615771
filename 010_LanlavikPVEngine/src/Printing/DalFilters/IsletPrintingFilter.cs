using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Islet print.
	/// </summary>
	public class IsletPrintingFilter : PrintingFilterBase {
		#region Properties

		public bool IsTraceExcluded { get; set; }

		public List<Guid> IsletIds { get; set; }

		#endregion
	}
}
