using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the HarvestInvoice print.
	/// </summary>
	public class HarvestInvoicePrintingFilter : PrintingFilterBase {
		#region Properties

		public DateTime? EndingDate { get; set; }

		public Guid? FarmId { get; set; }

		public Guid HarvestId { get; set; }

		public List<Guid> HarvestInvoiceIds { get; set; }

		public Guid HarvestYearId { get; set; }

		public int PeriodKind { get; set; }

		public DateTime? StartingDate { get; set; }

		#endregion
	}
}
