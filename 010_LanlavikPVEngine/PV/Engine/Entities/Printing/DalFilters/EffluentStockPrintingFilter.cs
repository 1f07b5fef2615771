using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the EffluentStock print.
	/// </summary>
	public class EffluentStockPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public List<Guid> EffluentStockIds { get; set; }

		#endregion
	}
}
