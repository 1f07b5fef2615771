using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the HarvestInvoiceLine print.
	/// </summary>
	public class HarvestInvoiceLinePrintingFilter : PrintingFilterBase {
		#region Properties

		public DateTime? EndingDate { get; set; }

		public Guid HarvestId { get; set; }

		public Guid HarvestInvoiceId { get; set; }

		public List<Guid> HarvestInvoiceLineIds { get; set; }

		public Guid? HarvestYearId { get; set; }

		public int? PeriodKindId { get; set; }

		public DateTime? StartingDate { get; set; }

		#endregion
	}
}
