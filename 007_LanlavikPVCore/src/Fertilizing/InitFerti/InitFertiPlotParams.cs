/*
 * Carries the inputs of a plot initialization pass: which elements to reset, the service level,
 * the plot with its neighbouring plots and ferti plots, crop lookups, harvest year and soil
 * analysis.
 */
using System;

using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
	public class InitFertiPlotParams
    {
		#region properties

		/// <summary>
		/// The initialization steps test these flags with HasFlag, and several elements may be
		/// combined.
		/// </summary>
		public FertiElements ElementsToInitialize { get; set; }

		/// <summary>
		/// WithSowing makes InitFertiOAD build the OAD description even when N is not among the
		/// flags.
		/// </summary>
		public ServiceLevel ServiceLevel { get; set; }

		public Plot Plot { get; set; }

		public Plot PenultimatePlot { get; set; }

		public Plot NextUndersownPlot { get; set; }

		public Plot UndersownPlot { get; set; }

		public Plot PreviousUndersownPlot { get; set; }

		public Plot PreviousPlot { get; set; }

		public FertiPlot PreviousFertiPlot { get; set; }

		public FertiPlot PenultimateFertiPlot { get; set; }

		public LookupCrop MainLookupCrop { get; set; }

		public bool HasFarmStarAndNForGRENGCOrHNormandieNOColza { get; set; }

		public Int32 HarvestYear { get; set; }

		public LookupCropCollection LookupCrops { get; set; }

		public SoilAnalysis SoilAnalysis { get; set; }
		
		#endregion
	}
}
