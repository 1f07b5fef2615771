using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ExternalThird print.
	/// </summary>
	public class ExternalThirdPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> ExternalThirdIds { get; set; }

		#endregion
	}
}
