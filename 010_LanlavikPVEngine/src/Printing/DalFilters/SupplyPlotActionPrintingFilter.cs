/*
 * Holds the criteria for the SupplyPlotAction print loader: statuses, a date range, a harvest,
 * grouping and farm selection, and plot and supply id lists, all as plain properties.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the SupplyPlotAction print.
	/// </summary>
	public class SupplyPlotActionPrintingFilter : PrintingFilterBase {
		#region Properties

		/// <summary>
		/// The statuses are plain ints rather than an enum.
		/// </summary>
		public List<int> ActionStatuses { get; set; }

		public DateTime? EndingDate { get; set; }

		public Guid? HarvestId { get; set; }

		public bool IsGroupedByFarm { get; set; }

		public Lanlavik.PV.Common.PeriodKind PeriodKindId { get; set; }

		public int SelectedFarmNumber { get; set; }

		public List<Guid> SelectedPlotIds { get; set; }

		public DateTime? StartingDate { get; set; }

		public List<Guid> SupplyIds { get; set; }

		#endregion
	}
}
