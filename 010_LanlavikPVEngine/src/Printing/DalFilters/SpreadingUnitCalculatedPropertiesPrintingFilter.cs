using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the SpreadingUnitCalculatedProperties print.
	/// </summary>
	public class SpreadingUnitCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public List<Guid> SelectedSpreadingUnitIds { get; set; }

		public Guid? SpreadingUnitId { get; set; }

		#endregion
	}
}
