#pragma warning disable 1591

using System.CodeDom.Compiler;
using Lanlavik.Windows.Data.PropertyDescription;
using PerEntities = Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// Synthèse des cultures
    /// </summary>
    
    public class OFAGCropSynthesisView : Lanlavik.Windows.Data.EntityViewBase<PerEntities.OFAGCropSynthesis>
    {
        #region Properties

        #region RealizedCropsText
        public string RealizedCropsText
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} / {1}", RealizedCropsIndicator,
                    RealizedCropsObjective);
            }
        }
        #endregion

        #region RealizedCropsBackgroundColor
        public System.Windows.Media.Brush RealizedCropsBackgroundColor
        {
            get
            {
                return RealizedCropsIndicator >= RealizedCropsObjective
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGreen)
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkRed);
            }
        }
        #endregion

        #region SPBIndicatorText
        public string SPBIndicatorText
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    "{0:#####0.00} / {1:#####0.00} {2}", SPBRealizedSurface, SPBRequiredSurface,
                    ApplicationResources.Instance.GetString("Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.UnitSymbol"));
            }
        }
        #endregion

        #region SPBIndicatorBackgroundColor
        public System.Windows.Media.Brush SPBIndicatorBackgroundColor
        {
            get
            {
                return SPBRealizedSurface >= SPBRequiredSurface
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGreen)
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkRed);
            }
        }
        #endregion

        #region TOTillageIndicatorText
        public string TOTillageIndicatorText
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                       "{0:#####0.00} / {1:#####0.00} {2}", RealizedTOTillageIndicator, ObjectiveTOTillageIndicator,
                       ApplicationResources.Instance.GetString("Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.UnitSymbol"));
            }
        }
        #endregion

        #region TOTillageBackgroundColor
        public System.Windows.Media.Brush TOTillageBackgroundColor
        {
            get
            {
                return RealizedTOTillageIndicator >= ObjectiveTOTillageIndicator
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGreen)
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            }
        }
        #endregion


        #region NotValidTOIndicatorText
        public string NotValidTOIndicatorText
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                       "{0:#####0.00} {1}", NotValidTOIndicator,
                       ApplicationResources.Instance.GetString("Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.UnitSymbol"));
            }
        }
        #endregion

        #region NotValidTOIndicatorBackgroundColor
        public System.Windows.Media.Brush NotValidTOIndicatorBackgroundColor
        {
            get
            {
                return NotValidTOIndicator <= 0
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGreen)
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkRed);
            }
        }
        #endregion

        #region Entity properties
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.Windows.Data.ListView<OFAGCropSynthesisItemView> OFAGCropSynthesisItems
        {
            get { return GetValue<Lanlavik.Windows.Data.ListView<OFAGCropSynthesisItemView>>(OFAGCropSynthesisItemsProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public OFAGGroupingHistogramView Histogram
        {
            get { return GetValue<OFAGGroupingHistogramView>(HistogramProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalSurface
        {
            get { return GetValue<decimal?>(TotalSurfaceProperty); }
            set { SetValue<decimal?>(TotalSurfaceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalSAU
        {
            get { return GetValue<decimal?>(TotalSAUProperty); }
            set { SetValue<decimal?>(TotalSAUProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalTO
        {
            get { return GetValue<decimal?>(TotalTOProperty); }
            set { SetValue<decimal?>(TotalTOProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalTA
        {
            get { return GetValue<decimal?>(TotalTAProperty); }
            set { SetValue<decimal?>(TotalTAProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalSFE
        {
            get { return GetValue<decimal?>(TotalSFEProperty); }
            set { SetValue<decimal?>(TotalSFEProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? TotalSPB
        {
            get { return GetValue<decimal?>(TotalSPBProperty); }
            set { SetValue<decimal?>(TotalSPBProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? RealizedCropsIndicator
        {
            get { return GetValue<int?>(RealizedCropsIndicatorProperty); }
            set { SetValue<int?>(RealizedCropsIndicatorProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? RealizedCropsObjective
        {
            get { return GetValue<int?>(RealizedCropsObjectiveProperty); }
            set { SetValue<int?>(RealizedCropsObjectiveProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SPBRequiredSurface
        {
            get { return GetValue<decimal?>(SPBRequiredSurfaceProperty); }
            set { SetValue<decimal?>(SPBRequiredSurfaceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? SPBRealizedSurface
        {
            get { return GetValue<decimal?>(SPBRealizedSurfaceProperty); }
            set { SetValue<decimal?>(SPBRealizedSurfaceProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? ObjectiveTOTillageIndicator
        {
            get { return GetValue<decimal?>(ObjectiveTOTillageIndicatorProperty); }
            set { SetValue<decimal?>(ObjectiveTOTillageIndicatorProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? RealizedTOTillageIndicator
        {
            get { return GetValue<decimal?>(RealizedTOTillageIndicatorProperty); }
            set { SetValue<decimal?>(RealizedTOTillageIndicatorProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? NotValidTOIndicator
        {
            get { return GetValue<decimal?>(NotValidTOIndicatorProperty); }
            set { SetValue<decimal?>(NotValidTOIndicatorProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? VegetableFamilyNumber
        {
            get { return GetValue<int?>(VegetableFamilyNumberProperty); }
            set { SetValue<int?>(VegetableFamilyNumberProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? FruitTreeNumber
        {
            get { return GetValue<int?>(FruitTreeNumberProperty); }
            set { SetValue<int?>(FruitTreeNumberProperty, value); }
        }
        #endregion
        #endregion

        #region Property descriptors
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView> OFAGCropSynthesisViewInstance =
            new EntityInstanceProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, PerEntities.OFAGCropSynthesisItem, OFAGCropSynthesisItemView> OFAGCropSynthesisItemsProperty =
            new EntityListProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, PerEntities.OFAGCropSynthesisItem, OFAGCropSynthesisItemView>("OFAGCropSynthesisItems");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, PerEntities.OFAGGroupingHistogram, OFAGGroupingHistogramView> HistogramProperty =
            new EntityReferenceProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, PerEntities.OFAGGroupingHistogram, OFAGGroupingHistogramView>("Histogram");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> TotalSurfaceProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("TotalSurface");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> TotalSAUProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("TotalSAU");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> TotalTOProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("TotalTO");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> TotalTAProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("TotalTA");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> TotalSFEProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("TotalSFE");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> TotalSPBProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("TotalSPB");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, int?> RealizedCropsIndicatorProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, int?>("RealizedCropsIndicator");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, int?> RealizedCropsObjectiveProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, int?>("RealizedCropsObjective");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> SPBRequiredSurfaceProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("SPBRequiredSurface");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> SPBRealizedSurfaceProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("SPBRealizedSurface");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> ObjectiveTOTillageIndicatorProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("ObjectiveTOTillageIndicator");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> RealizedTOTillageIndicatorProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("RealizedTOTillageIndicator");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?> NotValidTOIndicatorProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, decimal?>("NotValidTOIndicator");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, int?> VegetableFamilyNumberProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, int?>("VegetableFamilyNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, int?> FruitTreeNumberProperty =
            new EntityValueProperty<PerEntities.OFAGCropSynthesis, OFAGCropSynthesisView, int?>("FruitTreeNumber");
        #endregion
    }
}
#pragma warning restore 1591
