/*
 * Holds the criteria that the ItemSupplyEntries print loader receives, as plain settable
 * properties that have no checks or defaults of their own.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the ItemSupplyEntries print.
	/// </summary>
	public class ItemSupplyEntriesPrintingFilter : PrintingFilterBase {
		#region Properties

		public DateTime? EndingDate { get; set; }

		public Guid? FarmId { get; set; }

		public Guid HarvestYearId { get; set; }

		public PeriodKind PeriodKindId { get; set; }

		public DateTime? StartingDate { get; set; }

		public Guid SupplyEntryId { get; set; }

		/// <summary>
		/// Stays null until it is assigned, because the class never creates the list itself.
		/// </summary>
		public List<int> SupplyEntryKindIds { get; set; }

		public List<Guid> SupplyIds { get; set; }

		#endregion
	}
}
