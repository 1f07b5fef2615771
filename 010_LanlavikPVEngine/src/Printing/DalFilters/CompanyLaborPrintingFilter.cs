using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the CompanyLabor print.
	/// </summary>
	public class CompanyLaborPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> CompanyLaborIds { get; set; }

		#endregion
	}
}
