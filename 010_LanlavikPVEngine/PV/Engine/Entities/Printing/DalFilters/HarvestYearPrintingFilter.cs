using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the HarvestYear print.
	/// </summary>
	public class HarvestYearPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public List<Guid> HarvestYearIds { get; set; }

		#endregion
	}
}
