using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the Variety print.
	/// </summary>
	public class VarietyPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> SelectedPlotsIds { get; set; }

		public List<Guid> VarietyIds { get; set; }

		#endregion
	}
}
