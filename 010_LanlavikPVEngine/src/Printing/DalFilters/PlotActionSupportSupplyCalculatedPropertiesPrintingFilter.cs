/*
 * Holds the criteria for the PlotActionSupportSupplyCalculatedProperties print loader as plain
 * properties. Every id here is nullable, so an id that is never set stays null.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotActionSupportSupplyCalculatedProperties print.
	/// </summary>
	public class PlotActionSupportSupplyCalculatedPropertiesPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public Guid? FarmId { get; set; }

		public Guid? HarvestYearId { get; set; }

		/// <summary>
		/// This is a plain bool, so it is false unless the caller sets it.
		/// </summary>
		public bool IsUndersownActionIncluded { get; set; }

		public Guid? NationalSupplyId { get; set; }

		public string SeparatorField { get; set; }

		public Guid? SupplyId { get; set; }

		public Guid? SupportId { get; set; }

		#endregion
	}
}
