using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Core.Map.UIMapForm;
using System.Windows;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Rights;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Harvest;
using System.ComponentModel;
using System.Collections.Generic;
using System;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Printing.IFT;
using Lanlavik.PV.Core.BusinessFilter;
using System.Linq;
using System.Globalization;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotSynthesisModule : UIItemModule<Common.Parcels.Plot.Synthesis.Cockpit, Core.Parcels.Plot.Synthesis.CockpitView>, IPVModule, IMapModule, IDistanceProvider, ISurfaceProvider, IBusinessModule
    {
        #region Data

        private PlotFilter _plotFilterForLoading;

        private String _plotSurfaceDisplayFormat;

        private LookupUnitDataProvider _lookupUnitDataProvider;
        /// <summary>
        /// Retourne le provider des unités
        /// </summary>
        public LookupUnitDataProvider LookupUnitDataProvider
        {
            get
            {
                // The provider is created and filled only on first access, then reused for every
                // later read. The filter loads dry, measuring, mixed-absolute and surface units at
                // the maximum loading level, and unit lookups such as PlotSurfaceUnit go through
                // this same instance.
                if (_lookupUnitDataProvider == null)
                {
                    _lookupUnitDataProvider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                    Data.BusinessResult result;
                    _lookupUnitDataProvider.GetEntities(new LookupUnitFilter()
                    {
                        UnitKinds = UnitKinds.Dry | UnitKinds.Measuring | UnitKinds.MixedAbsolute | UnitKinds.Surface,
                        LoadingLevel = LoadingLevel.MAX
                    }, out result);
                }
                return _lookupUnitDataProvider;
            }
        }

        private LookupUnit _plotSurfaceUnit;
        /// <summary>
        /// Retourne l'unité de surface de la parcelle
        /// </summary>
        public LookupUnit PlotSurfaceUnit
        {
            get
            {
                // The unit is resolved lazily from the unit settings. If no surface-unit entry
                // matches the plot kind, the field stays null and the lookup runs again on the
                // next read.
                if (_plotSurfaceUnit == null)
                {
                    UnitSettings unitSettings = SettingsManager.GetSettings<UnitSettings>();
                    // The plot kind is identified by the integer parsed from the Plot enum's
                    // string value. Invariant culture keeps the parse independent of the user's
                    // regional settings.
                    Int32 plotKindId = Convert.ToInt32(PlotKindSurfaceUnitType.Plot.StringValueOf(), CultureInfo.InvariantCulture);
                    PlotKindSurfaceUnit plotKindSurfaceUnit = unitSettings.PlotKindSurfaceUnitCollection.FirstOrDefault(unit => unit.PlotKindId == plotKindId);
                    if (plotKindSurfaceUnit != null)
                        _plotSurfaceUnit = LookupUnitDataProvider.GetEntity(plotKindSurfaceUnit.UnitId);
                }

                return _plotSurfaceUnit;
            }
        }

        private string _cropYieldUnitSymbol;

        private LookupHarvestYear _loohupHarvestYearInstance;

        private bool _isOperationDataLoaded;

        private bool _needToRefreshDetailAfterReload;

        private bool _isYieldDataDisplayable;

        #endregion

        #region Properties

        #region Business Properties

        /// <summary>
        /// Retourne le symbole de l'unité de surface de la parcelle
        /// </summary>
        public String PlotSurfaceUnitSymbol { get { return PlotSurfaceUnit.Symbol; } }

        /// <summary>
        /// Retourne le symbole de l'unité de surface de la parcelle mis entre parenthèses
        /// </summary>
        public String PlotSurfaceUnitSymbolInParenthesis { get { return "(" + PlotSurfaceUnit.Symbol + ")"; } }

        /// <summary>
        /// Retourne le format d'affichage des surfaces de parcelles
        /// </summary>
        public String PlotSurfaceDisplayFormat
        {
            get
            {
                // The format is computed once from the unit settings for the plot kind and cached.
                // Later changes to those settings are not picked up by this instance.
                if (_plotSurfaceDisplayFormat == null)
                    _plotSurfaceDisplayFormat = ParcelRule.SurfaceFormat(SettingsManager.GetSettings<UnitSettings>(), PlotKindSurfaceUnitType.Plot);
                return _plotSurfaceDisplayFormat;
            }
        }

        public string CropYieldUnitSymbol
        {
            get
            {
                // A null symbol is never returned here; an unset or empty symbol reads as an empty
                // string, so bindings and concatenations always get a string.
                if (!_cropYieldUnitSymbol.IsNullOrEmpty())
                    return _cropYieldUnitSymbol;

                return string.Empty;
            }
            set
            {
                _cropYieldUnitSymbol = value;
            }
        }

        #endregion

        #region Presentation Properties

        /// <summary>
        /// Valeur indiquant si le calcul de l'IFT est détaillé par classe de substances ou non
        /// </summary>
        public bool IFTComputed
        {
            get { return GetValue(IFTComputedProperty); }
            set { SetValue(IFTComputedProperty, value); }
        }

        /// <summary>
        /// Valeur indiquant si le calcul de la TFI est effectuée 
        /// </summary>
        public bool IsTfiComplete
        {
            get { return GetValue(IsTfiCompleteProperty); }
            set { SetValue(IsTfiCompleteProperty, value); }
        }

        public decimal YieldUnitConversion { get; set; }
        public string UnitYieldSymbol { get; set; }

        /// <summary>
        /// Retourne le libellé du bouton de la valeur globale par surface de la parcelle
        /// </summary>
        public string GlobalValuePerPlotSurfaceUnitButtonContent
        {
            get { return GetValue(GlobalValuePerPlotSurfaceUnitButtonContentProperty); }
            set { SetValue(GlobalValuePerPlotSurfaceUnitButtonContentProperty, value); }
        }

        /// <summary>
        /// Retourne le libellé du bouton de la valeur globale par unité de rendement
        /// </summary>
        public string GlobalValuePerYieldUnitButtonContent
        {
            get { return GetValue(GlobalValuePerYieldUnitButtonContentProperty); }
            set { SetValue(GlobalValuePerYieldUnitButtonContentProperty, value); }
        }

        /// <summary>
        /// Charge uniquement le graph courant
        /// </summary>
        public bool DisplayEconomicalGraphic
        {
            get { return GetValue(DisplayEconomicalGraphicProperty); }
            set { SetValue(DisplayEconomicalGraphicProperty, value); }
        }

        /// <summary>
        /// Indique si on peut afficher le graphique des coûts économiques
        /// </summary>
        private bool CanDisplayEconomicalGraphic { get; set; }

        /// <summary>
        /// Unité dans laquelle on affiche les graphique corps de production et bilan des coûts
        /// </summary>
        public string UnitEconomicalGraphics
        {
            get { return GetValue(UnitEconomicalGraphicsProperty); }
            set { SetValue(UnitEconomicalGraphicsProperty, value); }
        }

        /// <summary>
        /// Libellé du graphique "Corps de production" (cockpit économique)
        /// </summary>
        [DependOn(nameof(UnitEconomicalGraphics))]
        public string CropProductionCostTitle
        {
            get
            {
                string unit = string.Empty;

                // The unit is wrapped in parentheses only when one is set. For example, a unit of
                // "€/ha" becomes "(€/ha)", and an empty unit leaves no empty "()" in the title.
                if (!string.IsNullOrEmpty(UnitEconomicalGraphics))
                {
                    unit = string.Concat("(", UnitEconomicalGraphics, ")");
                }

                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.CropProductionCostTitle", unit, CurrentHarvestYear);
            }
        }

        /// <summary>
        /// Libellé du graphique "Bilan des coûts" (cockpit économique)
        /// </summary>
        [DependOn(nameof(UnitEconomicalGraphics))]
        public string CostBalancingTitle
        {
            get
            {
                string unit = string.Empty;

                // This applies the same parenthesis rule as CropProductionCostTitle, so both
                // economic chart titles show the unit identically.
                if (!string.IsNullOrEmpty(UnitEconomicalGraphics))
                {
                    unit = string.Concat("(", UnitEconomicalGraphics, ")");
                }

                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.CostBalancing", unit, CurrentHarvestYear);
            }
        }

        #region Work around for the issue of IP - Bindings on Custom Property of the UI Item not working inside the dependency of Customer Property of Business item

        public Guid CurrentHarvestYearId { get; set; }

        /// <summary>
        /// Retourne l'année culturale de la culture courante
        /// </summary>
        public String CurrentHarvestYear
        {
            get { return GetValue(CurrentHarvestYearProperty); }
            set { SetValue(CurrentHarvestYearProperty, value); }
        }

        /// <summary>
        /// Retourne l'année culturale de la culture précédente
        /// </summary> 
        public String PreviousHarvestYear
        {
            get { return GetValue(PreviousHarvestYearProperty); }
            set { SetValue(PreviousHarvestYearProperty, value); }

        }
        public Guid PreviousHarvestYearId { get; set; }
        

        #endregion

        #region IFT
        /// <summary>
        /// Retourne la valeur de l'IFT de la culture du N-1
        /// </summary>
        [DependOn("CurrentItem.CropEconomic.CropTFIs.Previous[AnyItems].DoseIFTHerbicide")]
        [DependOn("CurrentItem.CropEconomic.CropTFIs.Previous[AnyItems].DoseIFTNoHerbicide")]
        public double IFTAverageNMinusOne
        {
            get
            {
                double iftAverageNMinusOneValue = 0;
                if (CurrentItem.CropEconomic.CropTFIs != null && 
                    CurrentItem.CropEconomic.CropTFIs.Previous != null && 
                    CurrentItem.CropEconomic.CropTFIs.Previous.Count > 0 && 
                    CurrentItem.CropEconomic.TotalPreviousHarvestYearQuantity > 0)
                {
                    // The N-1 average is the herbicide dose sum plus the non-herbicide dose sum,
                    // divided by the previous year's total quantity and rounded to two decimals.
                    // For example, 1.5 + 2.25 over a quantity of 2 gives 1.875, shown as about
                    // 1.88. When there are no previous TFIs or the quantity is zero, it stays 0,
                    // so there is never a division by zero.
                    iftAverageNMinusOneValue = Math.Round(Math.RoundKind.Standard,
                        (
                            (double)CurrentItem.CropEconomic.CropTFIs.Previous.Sum(item => (decimal)item.DoseIFTHerbicide.Value) +
                            (double)CurrentItem.CropEconomic.CropTFIs.Previous.Sum(item => (decimal)item.DoseIFTNoHerbicide.Value)
                        ) /
                        (double)CurrentItem.CropEconomic.TotalPreviousHarvestYearQuantity,
                        2);
                }

                // Reading this getter also sets AxisYMax as a side effect. The axis must fit the
                // larger of the N and N-1 averages so both bars share one scale. For example,
                // averages of 1.88 and 2.4 give an axis maximum of 2.4.
                double iftAverageN = IFTAverageN;
                double axisYMax = Math.Max(iftAverageNMinusOneValue, iftAverageN);
                // When both averages are 0, the axis maximum is cleared to null rather than set to
                // 0, so the chart falls back to its own scaling instead of drawing a zero-height
                // axis.
                AxisYMax = axisYMax == 0 ? null : new List<double>() { axisYMax };

                return iftAverageNMinusOneValue;
            }
        }

        /// <summary>
        /// Obtient ou définit le maximum de l'axe Y
        /// </summary>
        public List<double> AxisYMax
        {
            get
            {
                return GetValue(AxisYMaxProperty);
            }

            set
            {
                SetValue(AxisYMaxProperty, value);
            }
        }

        /// <summary>
        /// Retourne la valeur de l'IFT de la culture courante
        /// </summary>
        [DependOn("CurrentItem.CropEconomic.CropTFIs.Current[AnyItems].DoseIFTHerbicide")]
        [DependOn("CurrentItem.CropEconomic.CropTFIs.Current[AnyItems].DoseIFTNoHerbicide")]
        [DependOn("CurrentItem.CropEconomic.CropTFIs.Current.Count")]
        public double IFTAverageN
        {
            get
            {
                // The guard matches the N-1 one: the average is computed only when current TFIs
                // exist and the current year's total quantity is positive. Otherwise it returns 0,
                // which also keeps the division safe.
                if (CurrentItem.CropEconomic.CropTFIs != null && 
                    CurrentItem.CropEconomic.CropTFIs.Current != null && 
                    CurrentItem.CropEconomic.CropTFIs.Current.Count > 0 && 
                    CurrentItem.CropEconomic.TotalCurrentHarvestYearQuantity > 0)
                {
                    // The current-year average uses the same formula as N-1: the sum of both dose
                    // kinds over the total current quantity, rounded to two decimals.
                    double iftAverageN = 
                        Math.Round(Math.RoundKind.Standard,
                            (
                              (double)CurrentItem.CropEconomic.CropTFIs.Current.Sum(item => (decimal)item.DoseIFTHerbicide.Value) +
                              (double)CurrentItem.CropEconomic.CropTFIs.Current.Sum(item => (decimal)item.DoseIFTNoHerbicide.Value)
                            ) / 
                            (double)CurrentItem.CropEconomic.TotalCurrentHarvestYearQuantity,
                            2);

                    return iftAverageN;                    
                }
                return 0;
            }
        }

        /// <summary>
        /// Info-bulle de l'IFT de la culture courante
        /// </summary>
        [DependOn(nameof(CurrentHarvestYear))]
        [DependOn(nameof(IFTAverageN))]
        public string IFTAverageNToolTip
        {
            get { return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.IFTAverageToolTip", CurrentHarvestYear, IFTAverageN); }
        }

        /// <summary>
        /// Info-bulle de l'IFT de la culture précédente
        /// </summary>

        [DependOn(nameof(PreviousHarvestYear))]
        [DependOn(nameof(IFTAverageNMinusOne))]
        public string IFTAverageNMinusOneToolTip
        {
            get { return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.IFTAverageToolTip", PreviousHarvestYear, IFTAverageNMinusOne); }
        }
        #endregion

        #region Filtre

        /// <summary>
        /// Retourne le module de filtre métier
        /// </summary>
        public IBusinessFilterModule BusinessFilterModule { get; }

        /// <summary>
        /// Retourne le module des paramètres de filtre par défaut
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterModule
        {
            get { return BusinessFilterModule.DefaultFilterSettingsModule; }
        }

        /// <summary>
        /// Obtient ou définit les paramètres de filtre par défaut
        /// </summary>
        public DefaultFilterSettings DefaultFilter
        {
            // This reads the entity being edited in the default filter module, not the saved one,
            // so unsaved filter edits are visible here.
            get { return BusinessFilterModule.DefaultFilterSettingsModule.CurrentItem.UpdatingEntity; }
            set
            {
                // The entity is set before OnFilterChanged is raised, so listeners see the new
                // filter when they are notified.
                BusinessFilterModule.DefaultFilterSettingsModule.CurrentEntity = value;
                BusinessFilterModule.DefaultFilterSettingsModule.OnFilterChanged(value);
            }
        }

        public int YearId { get; set; }

        #endregion

        #region Crop Yield

        /// <summary>
        /// Libellé de l'unité de rendement
        /// </summary>
        public string CropYieldUnitName
        {
            get
            {
                return GetValue(CropYieldUnitNameProperty);
            }
            set
            {
                SetValue(CropYieldUnitNameProperty, value);
            }
        }

        public double CropYieldAxesYMin
        {
            get
            {
                return GetValue(CropYieldAxesYMinProperty);
            }
            set
            {
                SetValue(CropYieldAxesYMinProperty, value);
            }
        }

        #endregion

        #region Crop distribution

        /// <summary>
        /// Gets and sets the title of ResultBoard Chart
        /// </summary>
        public string CropDistributionDonutTitle
        {
            get
            {
                return GetValue(CropDistributionDonutTitleProperty);
            }
            set
            {
                SetValue(CropDistributionDonutTitleProperty, value);
            }
        }

        /// <summary>
        /// Retourne l'unité de quantité de blé
        /// </summary>
        [DependOn(nameof(UnitEconomicalGraphics))]
        public string CropDistributionMargin
        {
            get
            {
                // This returns the economic-graphics unit in parentheses, or an empty string when
                // no unit is set.
                if (!string.IsNullOrEmpty(UnitEconomicalGraphics))
                    return "(" + UnitEconomicalGraphics + ")";

                return string.Empty;
            }
        }

        #region MixedCrop

        /// <summary>
        /// Booléen indiquant si au moins une culture du cockpit est mélangée
        /// </summary>
        public bool IsMixedCropUnitKind
        {
            get
            {
                return GetValue(IsMixedCropUnitKindProperty);
            }
            set
            {
                SetValue(IsMixedCropUnitKindProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Retourne la visibilité de la culture principale en fonction du filtre de COP
        /// </summary>
        [DependOn("PlotFilter.PlotFilterSettings.IsMainPlotVisible")]
        [DependOn("PlotFilter.PlotFilterSettings.IsSecondaryPlotVisible")]
        public RightType MainCropVisibility
        {
            get
            {
                // The main crop is hidden, as RightType.None, only when a filter is present and
                // explicitly turns the main plot off. In every other case, including a null
                // filter, the main crop is shown with Change rights.
                if (PlotFilter != null && PlotFilter.DefaultFilterSettings != null && PlotFilter.PlotFilterSettings.IsMainPlotVisible == 0)
                    return RightType.None;
                return RightType.Change;
            }
        }

        /// <summary>
        /// Retourne la visibilité de la culture secondaire en fonction du filtre de COP
        /// </summary>
        [DependOn("PlotFilter.PlotFilterSettings.IsSecondaryPlotVisible")]
        [DependOn("PlotFilter.PlotFilterSettings.IsMainPlotVisible")]
        public RightType SecondaryCropVisibility
        {
            get
            {
                // The secondary crop uses the same rule as the main crop: it is hidden only when
                // the filter explicitly turns the secondary plot off.
                if (PlotFilter != null && PlotFilter.DefaultFilterSettings != null && PlotFilter.PlotFilterSettings.IsSecondaryPlotVisible == 0)
                    return RightType.None;
                return RightType.Change;
            }
        }

        /// <summary>
        /// Retourne la visibilté de l'UserControl contenant les graph de la TFI IFT en fonction de la configuration du cockpit par rapport aux unités, fonctions relatives aux commandes 
        /// </summary>
        public static Visibility CropTFIUserControlVisibility
        {
            get
            {
                // The TFI/IFT control is visible only when both function rights exist and neither
                // is None. If either function is missing or denied, the control collapses.
                if (FunctionManager.Instance.GetFunction("186") != null && FunctionManager.Instance.GetFunction("186").RightType != RightType.None &&
                    FunctionManager.Instance.GetFunction("241") != null && FunctionManager.Instance.GetFunction("241").RightType != RightType.None)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        #endregion

        #region Unité de calcul des montants

        /// <summary>
        /// Type unité pour les montants de données
        /// </summary>
        public AmountKind AmountKind
        {
            get { return GetValue<AmountKind>(AmountKindProperty); }
            set { SetValue(AmountKindProperty, value); }
        }

        /// <summary>
        /// Type unité pour les montants de données
        /// </summary>
        public ChartKind ChartKind
        {
            get { return GetValue<ChartKind>(ChartKindProperty); }
            set { SetValue(ChartKindProperty, value); }
        }

        private Data.BusinessResult InitializeLookupChartKind()
        {
            // This loads every chart kind at the maximum loading level and returns the business
            // result to the caller for inspection.
            LookupChartKindDataProvider lookupChartKindDataProvider = InstanceFor<LookupChartKindDataProvider>(LookupChartKindDataProvider.Description);
            LookupChartKindFilter chartKindFilter = new LookupChartKindFilter() { LoadingLevel = LoadingLevel.MAX };
            Data.BusinessResult result;
            lookupChartKindDataProvider.GetEntities(chartKindFilter, out result);

            return result;
        }

        #endregion

        #endregion

        #endregion

        #region Authorized Button

        public Common.Parcels.Plot.Synthesis.PlotSynthesisSettings PlotSynthesisSettingsLoaded { get; private set; }

        public static string PlotAndEconomicChartsCaption
        {
            get
            {
                // The caption is shown only when both function rights are None. If either right is
                // granted, the caption is an empty string.
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143") &&
                    FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "276"))
                {
                    return ResourcesString.GetString("Core.Parcels.Plot.%Activity%.PlotSynthesisForm.Plot");
                }

                return string.Empty;
            }
        }

        #endregion

        #region Harvest year

        /// <summary>
        /// Fait-on le chargement des données agronomiques dans le graphique design rendement ?
        /// </summary>
        public bool DoLoadCropYieldEvolutions { get; private set; }

        /// <summary>
        /// Fait-on le chargement des données agronomiques du tableau section récoltes ?
        /// </summary>
        public bool DoLoadHarvestDatas { get; private set; }

        public LookupHarvestYear LookupHarvestYearInstance
        {
            get
            {
                // The harvest year is looked up once from the filter's default harvest year, then
                // cached. Assigning the property replaces the cached instance, and assigning null
                // makes the next read look it up again.
                if (_loohupHarvestYearInstance == null)
                    _loohupHarvestYearInstance = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(PlotFilter.DefaultFilterSettings.HarvestYearId);
                return _loohupHarvestYearInstance;
            }

            set
            {
                _loohupHarvestYearInstance = value;

            }
        }

        #endregion

        #region Commands

        #region Affichage du titre des tableaux de bord

        /// <summary>
        /// Retourne le titre du donut graph
        /// </summary>
        [DependOn(nameof(CurrentHarvestYear))]
        public string TotalCurrentYear
        {
            get { return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.TotalYearDistributionBoard", CurrentHarvestYear); }
        }

        /// <summary>
        /// Retourne le titre du donut graph
        /// </summary>
        [DependOn(nameof(CurrentHarvestYear))]
        [DependOn(nameof(PreviousHarvestYear))]
        public string TotalPreviousYear
        {
            // The previous year is derived from the current one rather than read from
            // PreviousHarvestYear. For example, a current year of "2024" gives 2023. Int32.Parse
            // throws a FormatException if CurrentHarvestYear is null or not a plain integer, so
            // CurrentHarvestYear must hold a numeric year before this title is read.
            get { return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.TotalYearDistributionBoard", Int32.Parse(CurrentHarvestYear, CultureInfo.InvariantCulture) - 1); }
        }

        /// <summary>
        /// Retourne le titre du donut graph
        /// </summary>
        [DependOn(nameof(CurrentHarvestYear))]
        public string MarginCurrentYear
        {
            get { return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.MarginYearDistributionBoard", CurrentHarvestYear); }
        }

        /// <summary>
        /// Retourne le titre du donut graph
        /// </summary>
        [DependOn(nameof(CurrentHarvestYear))]
        [DependOn(nameof(PreviousHarvestYear))]
        public string MarginPreviousYear
        {
            // This derives the previous year as current minus one, like TotalPreviousYear, with
            // the same need for CurrentHarvestYear to parse as an integer.
            get { return ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.MarginYearDistributionBoard", Int32.Parse(CurrentHarvestYear, CultureInfo.InvariantCulture) - 1); }
        }

        #endregion

        #region CropTFI User Control (IFT and TFI Graphs)

        /// <summary>
        /// Retourne le bouton Culture en Quotient dose par dose
        /// </summary>
        public ViewCommand CropTonCommand
        {
            get { return GetValue(CropTonCommandProperty); }
        }

        /// <summary>
        /// Recalcule l'ensemble des données
        /// </summary>
        private static void CropTonCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
            // The wait status is always turned off in finally, even when the recomputation throws,
            // so the screen never stays in the waiting state.
            Wait.EnableWaitStatus();
            try
            {
                e.EntityView.ComputeAllData();
            }
            finally
            {
                Wait.DisableWaitStatus();
            }
        }

        /// <summary>
        /// Retourne la commande pour ouvrir la fiche Parcelle exploitation liée à la culture du cockpit
        /// </summary>
        public ViewCommand OpenInputFieldCommand
        {
            get { return GetValue(OpenInputFieldCommandProperty); }
        }

        /// <summary>
        /// Evénement déclenché lors de l'éxécution de la commande
        /// </summary>
        private static void OpenInputFieldCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
            // The input-plot form opens with this module's current plot filter, so it shows the
            // same plot and season as the cockpit.
            InputPlotFormProxy.Instance.Show(e.EntityView.PlotFilter);
        }

        #endregion

        #region Impression du bord de champs

        /// <summary>
        /// Retourne la commande impression du bordereau d'application
        /// </summary>
        public ViewCommand PlotSupplyIFTPrintingCommand
        {
            get { return GetValue(PlotSupplyIFTPrintingCommandProperty); }
        }

        /// <summary>
        /// Evénement déclenché lors de l'éxécution de la commande
        /// </summary>
        private static void PlotSupplyIFTPrintingCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
            // This prints the treatment-index sheet for every plot shown by the current filter,
            // based on crops. SelectedIds is left empty because the selection comes from the
            // filter.
            DocumentPrintingParameters documentPrintingParameters = new DocumentPrintingParameters()
            {
                SelectedIds = new List<Guid>(),
                DocumentCode = DocumentCodes.IFTSheet,
                DetailPrintingParameters = new PlotSelectionPrintingParameters { PlotPrinting = PlotPrintings.AllShown },
                InputFilter = e.EntityView.PlotFilter,
                InputKind = InputKinds.CropBased
            };

            // The printing form receives a clone of the default filter settings, so changes made
            // in the dialog do not alter this module's filter. The form is disposed when the
            // dialog closes.
            using (IFTPrintingForm control = new IFTPrintingForm(null, e.EntityView.PlotFilter.DefaultFilterSettings.Clone()))
            {
                control.ShowDialog(documentPrintingParameters);
            }
        }

        /// <summary>
        /// Retourne la commande impression du bordereau de consommation
        /// </summary>
        public ViewCommand PlotSupplySignedIFTPrintingCommand
        {
            get { return GetValue(PlotSupplySignedIFTPrintingCommandProperty); }
        }
        #endregion

        #endregion
    }
}
