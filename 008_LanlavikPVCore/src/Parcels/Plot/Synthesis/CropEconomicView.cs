namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    using System.CodeDom.Compiler;
    using Lanlavik.Data;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.PV.Core.Parcels.Plot.PlotSynthesis.Crop;

    /// <summary>
    /// Represents a view of a CropEconomic entity.
    /// </summary>
    public class CropEconomicView : EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic>
    {
        /// <summary>
        /// Represents the TotalPreviousHarvestYearEconomicItemMargin of the CropEconomicView.
        /// </summary>
        public static readonly ViewBase<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic>.ViewValueProperty<CropEconomicView, decimal> TotalPreviousHarvestYearEconomicItemMarginProperty = new ViewBase<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic>.ViewValueProperty<CropEconomicView, decimal>("TotalPreviousHarvestYearEconomicItemMargin");

        /// <summary>
        /// Represents the TotalCurrentHarvestYearEconomicItemMargin of the CropEconomicView.
        /// </summary>
        public static readonly ViewBase<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic>.ViewValueProperty<CropEconomicView, decimal> TotalCurrentHarvestYearEconomicItemMarginProperty = new ViewBase<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic>.ViewValueProperty<CropEconomicView, decimal>("TotalCurrentHarvestYearEconomicItemMargin");

        #region Totals
        /// <summary>
        /// Gets the sum of the current harvest year main surfaces.
        /// </summary>
        [DependOn("CropEconomicItems[AnyItems].CurrentHarvestYearMainSurface")]
        public decimal TotalCurrentHarvestYearMainSurface
        {
            get { return CropEconomicItems.Sum(i => i.CurrentHarvestYearMainSurface); }
        }

        /// <summary>
        /// Gets the sum of the current harvest year secondary surfaces.
        /// </summary>
        [DependOn("CropEconomicItems[AnyItems].CurrentHarvestYearSecondarySurface")]
        public decimal TotalCurrentHarvestYearSecondarySurface
        {
            get { return CropEconomicItems.Sum(i => i.CurrentHarvestYearSecondarySurface); }
        }

        /// <summary>
        /// Gets the sum of the previous harvest year quantities.
        /// </summary>
        [DependOn("CropEconomicItems[AnyItems].PreviousHarvestYearQuantity")]
        public decimal TotalPreviousHarvestYearQuantity
        {
            get { return CropEconomicItems.Sum(i => i.PreviousHarvestYearQuantity); }
        }

        /// <summary>
        /// Gets the total current quantity.
        /// </summary>
        [DependOn("TotalCurrentHarvestYearMainSurface")]
        [DependOn("TotalCurrentHarvestYearSecondarySurface")]
        public decimal TotalCurrentHarvestYearQuantity
        {
            get { return TotalCurrentHarvestYearMainSurface + TotalCurrentHarvestYearSecondarySurface; }
        }

        /// <summary>
        /// Gets or sets the total previous harvest year economic item margin.
        /// </summary>
        public decimal TotalPreviousHarvestYearEconomicItemMargin
        {
            get { return GetValue(TotalPreviousHarvestYearEconomicItemMarginProperty); }
            set { SetValue(TotalPreviousHarvestYearEconomicItemMarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets the total current harvest year economic item margin.
        /// </summary>
        public decimal TotalCurrentHarvestYearEconomicItemMargin
        {
            get { return GetValue(TotalCurrentHarvestYearEconomicItemMarginProperty); }
            set { SetValue(TotalCurrentHarvestYearEconomicItemMarginProperty, value); }
        }

        /// <summary>
        /// Gets Total Surface label.
        /// </summary>
        public static string TotalSurfaceLabel
        {
            get { return Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.TotalSurface"); }
        }

        /// <summary>
        /// Gets the total harvest quantity comparison.
        /// </summary>
        [DependOn("TotalCurrentHarvestYearQuantity")]
        [DependOn("TotalPreviousHarvestYearQuantity")]
        public int TotalHarvestQuantityComparison
        {
            get
            {
                return CropEconomicHelper.ComputeMarginComparison(
                    TotalPreviousHarvestYearQuantity,
                    TotalCurrentHarvestYearQuantity,
                    _comparisonMargin);
            }
        }

        /// <summary>
        /// Gets the total economic margin comparison.
        /// </summary>
        [DependOn("TotalCurrentHarvestYearEconomicItemMargin")]
        [DependOn("TotalPreviousHarvestYearEconomicItemMargin")]
        public int TotalEconomicMarginComparison
        {
            get
            {
                return CropEconomicHelper.ComputeMarginComparison(
                    TotalPreviousHarvestYearEconomicItemMargin,
                    TotalCurrentHarvestYearEconomicItemMargin,
                    _comparisonMargin);
            }
        }

        #endregion

        #region Properties Definition

        /// <summary>
        /// Gets the CropEconomicItems of the view.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<CropEconomicItemView> CropEconomicItems
        {
            get
            {
                return GetValue(CropEconomicItemsProperty);
            }
        }

        /// <summary>
        /// Represents the CropEconomicViewInstance of the CropEconomicView.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView> CropEconomicViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView>();

        /// <summary>
        /// Gets the CropEconomicItemsProperty of the CropEconomicView.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomicItem, CropEconomicItemView> CropEconomicItemsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomicItem, CropEconomicItemView>("CropEconomicItems");

        /// <summary>
        /// Gets the CropCostBalancings of the view.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<CropEconomicItemView> CropCostBalancings
        {
            get
            {
                return GetValue(CropCostBalancingsProperty);
            }
        }

        /// <summary>
        /// Gets the CropCostBalancingsProperty of the CropEconomicView.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomicItem, CropEconomicItemView> CropCostBalancingsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomicItem, CropEconomicItemView>("CropCostBalancings");

        /// <summary>
        /// Gets the CropYieldEvolutions of the view.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<CropYieldEvolutionView> CropYieldEvolutions
        {
            get
            {
                return GetValue(CropYieldEvolutionsProperty);
            }
        }

        /// <summary>
        /// Gets the CropYieldEvolutionsProperty of the CropEconomicView.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropYieldEvolution, CropYieldEvolutionView> CropYieldEvolutionsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropYieldEvolution, CropYieldEvolutionView>("CropYieldEvolutions");

        /// <summary>
        /// Gets the CropTFIs of the view.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CropTFIBaseView CropTFIs
        {
            get
            {
                return GetValue(CropTFIsProperty);
            }
        }

        /// <summary>
        /// Gets the CropTFIsProperty of the CropEconomicView.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropTFIBase, CropTFIBaseView> CropTFIsProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropTFIBase, CropTFIBaseView>("CropTFIs");

        /// <summary>
        /// Gets the EconomicItemSums of the view.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<EconomicItemSumView> EconomicItemSums
        {
            get
            {
                return GetValue(EconomicItemSumsProperty);
            }
        }

        /// <summary>
        /// Gets the EconomicItemSumsProperty of the CropEconomicView.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.EconomicItemSum, EconomicItemSumView> EconomicItemSumsProperty = new EntityListProperty<Lanlavik.PV.Common.Parcels.Plot.Synthesis.CropEconomic, CropEconomicView, Lanlavik.PV.Common.Parcels.Plot.Synthesis.EconomicItemSum, EconomicItemSumView>("EconomicItemSums");

        #endregion

        private const int _comparisonMargin = 5;
    }
}
