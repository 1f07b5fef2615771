using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the EffluentStockCalculatedProperties print.
	/// </summary>
	public class EffluentStockCalculatedPropertiesPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public Guid? FarmId { get; set; }

		public Guid? HarvestYearId { get; set; }

		public Guid? SupplyId { get; set; }

		#endregion
	}
}
