/*
 * Holds the criteria for the PlotActionSupportSupply print loader: optional ids, a date range,
 * boolean flags and the selected plot ids. They are plain properties with no checks, so unset
 * flags are false and unset lists are null.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.Printing.DalFilters {
	/// <summary>
	/// Filter handed to the data loader of the PlotActionSupportSupply print.
	/// </summary>
	public class PlotActionSupportSupplyPrintingFilter : PrintingFilterBase {
		#region Properties

		public Guid? ActionId { get; set; }

		public Lanlavik.PV.Common.Action.ActionStatuses ActionStatus { get; set; }

		public bool CanComputeTfi { get; set; }

		public Guid? CropId { get; set; }

		public DateTime? EndingDate { get; set; }

		public Guid? FarmId { get; set; }

		public Guid? HarvestYearId { get; set; }

		/// <summary>
		/// Carried alongside HarvestYearId, and nothing here keeps the two in step, so a caller
		/// that sets one sets the other itself.
		/// </summary>
		public int HarvestYearValue { get; set; }

		public bool IsExport { get; set; }

		public bool IsNFluxDeclarationReport { get; set; }

		public bool IsOnlyPlotWithoutCrop { get; set; }

		public bool IsUndersownActionIncluded { get; set; }

		public Guid? NextHarvestYearId { get; set; }

		/// <summary>
		/// An int here, where the SupplyPlotAction filter uses the PeriodKind enum.
		/// </summary>
		public int? PeriodKindId { get; set; }

		public int PlotKindUsed { get; set; }

		public List<Guid> SelectedPlotIds { get; set; }

		public DateTime? StartingDate { get; set; }

		public int? SupplyCostKindId { get; set; }

		public Guid? SupplyId { get; set; }

		public Guid? SupportId { get; set; }

		#endregion
	}
}
