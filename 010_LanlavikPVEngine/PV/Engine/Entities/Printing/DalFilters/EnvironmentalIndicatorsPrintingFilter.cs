using System;
using System.Collections.Generic;

namespace PV.Engine.Entities.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the EnvironmentalIndicators print.
	/// </summary>
	public class EnvironmentalIndicatorsPrintingFilter : Lanlavik.PV.Engine.Printing.DalFilters.PrintingFilterBase {
		#region Properties

		public Guid FarmId { get; set; }

		public Guid HarvestYearId { get; set; }

		#endregion
	}
}
