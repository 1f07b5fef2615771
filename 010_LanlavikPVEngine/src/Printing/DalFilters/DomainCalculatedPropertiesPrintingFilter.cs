using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the DomainCalculatedProperties print.
	/// </summary>
	public class DomainCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? HarvestYearId { get; set; }

		#endregion
	}
}
