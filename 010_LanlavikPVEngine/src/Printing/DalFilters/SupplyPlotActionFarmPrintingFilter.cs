using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the SupplyPlotActionFarm print.
	/// </summary>
	public class SupplyPlotActionFarmPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<int> ActionStatus { get; set; }

		public DateTime? EndingDate { get; set; }

		public Guid? HarvestId { get; set; }

		public int? PeriodKindId { get; set; }

		public List<Guid> PlotIdsSelected { get; set; }

		public DateTime? StartingDate { get; set; }

		public Guid? SupplyId { get; set; }

		#endregion
	}
}
