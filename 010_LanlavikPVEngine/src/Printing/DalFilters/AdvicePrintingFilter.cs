using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Advice print.
	/// </summary>
	public class AdvicePrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> FarmIds { get; set; }

		public Guid? HarvestYearId { get; set; }

		#endregion
	}
}
