using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Specification print.
	/// </summary>
	public class SpecificationPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? SelectedPlotId { get; set; }

		public List<Guid> SpecificationIds { get; set; }

		#endregion
	}
}
