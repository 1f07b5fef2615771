using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Supply print.
	/// </summary>
	public class SupplyPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? HarvestYearId { get; set; }

		public bool IsExport { get; set; }

		public List<Guid> SupplyIds { get; set; }

		#endregion
	}
}
