using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotCalculatedProperties print.
	/// </summary>
	public class PlotCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<int> ActionStatusIds { get; set; }

		public DateTime? EndingDate { get; set; }

		public Guid HarvestYearId { get; set; }

		public int? PeriodKindId { get; set; }

		public Guid? PlotId { get; set; }

		public DateTime? StartingDate { get; set; }

		#endregion
	}
}
