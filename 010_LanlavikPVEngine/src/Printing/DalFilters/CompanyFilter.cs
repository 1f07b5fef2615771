using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Company print: the companies printed.
	/// </summary>
	public class CompanyFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> CompanyIds { get; set; }

		#endregion
	}
}
