using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Farm print.
	/// </summary>
	public class FarmPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> FarmIds { get; set; }

		public Guid HarvestYearId { get; set; }

		public bool IsExport { get; set; }

		public Guid OADFertilizing { get; set; }

		public Guid OADHarvestYear { get; set; }

		public int OADPhyto { get; set; }

		#endregion
	}
}
