using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Action;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
#if !SILVERLIGHT
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.Supply;
using Lanlavik.ComponentModel;
using System.Dynamic;
#endif

namespace Lanlavik.PV.Core.Economic.Action
{
    public class ActionCostGraphModule : UIItemModule<ActionCostItemValue, ActionCostItemValueView>
    {
        #region Properties

        private PV.Common.Action.Action _action;

        public Guid ActionId { get { return _action?.Id ?? Guid.Empty; } }

        private Guid _supportId;

        public Guid SupportId { get { return _supportId; } }

        public CostEconomicItemCollection SelectionCosts { get; set; }

        public CostEconomicItemCollection GlobalCosts { get; set; }

        public static Visibility ThousandRealFeetVisibility
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "196"))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility SurfaceVisibility
        {
            get { return GetValue(SurfaceVisibilityProperty); }
            set { SetValue(SurfaceVisibilityProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, Visibility> SurfaceVisibilityProperty = 
            new ViewValueProperty<ActionCostGraphModule, Visibility>(nameof(SurfaceVisibility), Visibility.Collapsed);

        public Visibility YieldVisibility
        {
            get { return GetValue(YieldVisibilityProperty); }
            set { SetValue(YieldVisibilityProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, Visibility> YieldVisibilityProperty = 
            new ViewValueProperty<ActionCostGraphModule, Visibility>(nameof(YieldVisibility), Visibility.Collapsed);

        public bool PlotActionCostUserControlVisibility
        {
            get { return GetValue(PlotActionCostUserControlVisibilityProperty); }
            set { SetValue(PlotActionCostUserControlVisibilityProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, bool> PlotActionCostUserControlVisibilityProperty = 
            new ViewValueProperty<ActionCostGraphModule, bool>(nameof(PlotActionCostUserControlVisibility), true);

        public bool PlotActionCostGraphVisibility
        {
            get { return GetValue(PlotActionCostGraphVisibilityProperty); }
            set { SetValue(PlotActionCostGraphVisibilityProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, bool> PlotActionCostGraphVisibilityProperty = 
            new ViewValueProperty<ActionCostGraphModule, bool>(nameof(PlotActionCostGraphVisibility), true);

        public bool ActionCostUserControlVisibility
        {
            get { return GetValue(ActionCostUserControlVisibilityProperty); }
            set { SetValue(ActionCostUserControlVisibilityProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, bool> ActionCostUserControlVisibilityProperty = 
            new ViewValueProperty<ActionCostGraphModule, bool>(nameof(ActionCostUserControlVisibility), true);
        
        public string PlotActionCostUserControlAltText
        {
            get { return GetValue(PlotActionCostUserControlAltTextProperty); }
            set { SetValue(PlotActionCostUserControlAltTextProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, string> PlotActionCostUserControlAltTextProperty = 
            new ViewValueProperty<ActionCostGraphModule, string>(nameof(PlotActionCostUserControlAltText));
        
        public string ActionCostUserControlAltText
        {
            get { return GetValue(ActionCostUserControlAltTextProperty); }
            set { SetValue(ActionCostUserControlAltTextProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, string> ActionCostUserControlAltTextProperty = 
            new ViewValueProperty<ActionCostGraphModule, string>(nameof(ActionCostUserControlAltText));

        private LookupUnitDataProvider _lookupUnitDataProvider;

        private LookupUnitDataProvider LookupUnitDataProvider
        {
            get
            {
                if (_lookupUnitDataProvider == null)
                {
                    _lookupUnitDataProvider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                }
                return _lookupUnitDataProvider;
            }
        }

        private LookupUnit _plotSurfaceUnit;

        private LookupUnit PlotSurfaceUnit
        {
            get
            {
                if (_plotSurfaceUnit == null)
                {
                    UnitSettings unitSettings = SettingsManager.GetSettings<UnitSettings>();
                    int intPlotKind = System.Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Vineyard), CultureInfo.InvariantCulture);
                    PlotKindSurfaceUnit plotKindSurfaceUnit = unitSettings.PlotKindSurfaceUnitCollection.FirstOrDefault(unit => unit.PlotKindId == intPlotKind);
                    _plotSurfaceUnit = LookupUnitDataProvider.GetEntity(plotKindSurfaceUnit.UnitId);
                }
                return _plotSurfaceUnit;
            }
        }

        public string BySurfaceAmountKindLabel
        {
            get { return GetValue(BySurfaceAmountKindLabelProperty); }
            set { SetValue(BySurfaceAmountKindLabelProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, string> BySurfaceAmountKindLabelProperty = 
            new ViewValueProperty<ActionCostGraphModule, string>(nameof(BySurfaceAmountKindLabel));

        public string ByYieldAmountKindLabel
        {
            get { return GetValue(ByYieldAmountKindLabelProperty); }
            set { SetValue(ByYieldAmountKindLabelProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, string> ByYieldAmountKindLabelProperty = 
            new ViewValueProperty<ActionCostGraphModule, string>(nameof(ByYieldAmountKindLabel));

        public bool AmountKindButtonsEnable
        {
            get { return GetValue(AmountKindButtonsEnableProperty); }
            set { SetValue(AmountKindButtonsEnableProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, bool> AmountKindButtonsEnableProperty = 
            new ViewValueProperty<ActionCostGraphModule, bool>(nameof(AmountKindButtonsEnable), false);

        /// <summary>
        /// Clear All Data in Model
        /// </summary>
        public void ClearAll()
        {
            _action = null;
            _supportId = Guid.Empty;
            _hasOnlyPlantation = null;
            _yieldConversion = null;
            _yieldUnit = null;
            PlotActionCostUserControlVisibility = true;
            ActionCostUserControlVisibility = true;
            PlotActionCostUserControlAltText = null;
            ActionCostUserControlVisibility = true;
            ActionCostUserControlAltText = null;
            var visibility = Visibility.Collapsed;
            SurfaceVisibility = YieldVisibility = visibility;
            TotalSelectionCostText = null;
            _hasOneCrop = null;
            AmountKindButtonsEnable = false;
        }

        public decimal Surface
        {
            get
            {
                if (CurrentItem?.Plots?.Count > 0)
                {
                    return CurrentItem.Plots.Select(item => item.Surface).Sum().Value;
                }
                else
                {
                    return decimal.Zero;
                }
            }
        }

        public decimal WorkedSurface
        {
            get
            {
                if (_action != null && _action.ActionPlots != null && _action.ActionPlots.Count > 0)
                {
                    if (GuidHelper.IsNullOrEmpty(_supportId))
                    {
                        return _action.ActionPlots.Select(item => item.WorkedSurface).Sum();
                    }
                    else
                    {
                        return _action.ActionPlots.Where(item => item.SupportId == _supportId).Select(item => item.WorkedSurface).First();
                    }
                }
                return decimal.Zero;
            }
        }

        private decimal? _yieldConversion;

        public decimal YieldConversion { get { return _yieldConversion ?? (_yieldConversion = ComputeYieldConversion()).Value; } }

        public decimal QuantityTotal
        {
            get { return CurrentItem.Plots.Where(item => item.HarvestQuantity.HasValue).Select(item => item.HarvestQuantity).Sum().Value; }
        }
        public string TotalSelectionCostText
        {
            get { return GetValue(TotalSelectionCostTextProperty); }
            set { SetValue(TotalSelectionCostTextProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, string> TotalSelectionCostTextProperty = 
            new ViewValueProperty<ActionCostGraphModule, string>(nameof(TotalSelectionCostText));

        public string SelectionTitle
        {
            get { return GetValue(SelectionTitleProperty); }
            set { SetValue(SelectionTitleProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, string> SelectionTitleProperty = 
            new ViewValueProperty<ActionCostGraphModule, string>(nameof(SelectionTitle));

        #region Constructeur

        public ActionCostGraphModule()
        {
            AmountKindProperty.Changed += AmountKindProperty_Changed;
        }

        #endregion

        #region Property GlobalTitle

        public string GlobalTitle
        {
            get { return GetValue(GlobalTitleProperty); }
            set { SetValue(GlobalTitleProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, string> GlobalTitleProperty = 
            new ViewValueProperty<ActionCostGraphModule, string>(nameof(GlobalTitle));

        #endregion

        #region Property AmountKindProperty

        /// <summary>
        /// Gets or sets a value indicating whether the module shows the amount kind buttons bar.
        /// </summary>
        /// <value><c>true</c> if [show amount kind bar]; otherwise, <c>false</c>.</value>
        public bool ShowAmountKindBar
        {
            get { return GetValue(ShowAmountKindBarProperty); }
            set { SetValue(ShowAmountKindBarProperty, value); }
        }
        public static readonly ViewValueProperty<ActionCostGraphModule, bool> ShowAmountKindBarProperty = 
            new ViewValueProperty<ActionCostGraphModule, bool>(nameof(ShowAmountKindBar));

        /// <summary>
        /// /*FRA*/ Méthode appelée lors du changement du type de montant
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AmountKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ItemOfEntity<ActionCostItemValue>, ActionCostGraphModule, AmountKind> e)
        {
            if (ShowAmountKindBar)
            {
                // [PV-18566] : Enregistrement de la setting ActionAmountKindId au changement de l'état du bouton à bascule
                if (AmountKind != AmountKind.None)
                {
                    var actionSettings = SettingsManager.GetSettings<ActionSettings>();
                    if (actionSettings != null)
                    {
                        if (actionSettings.ActionUserSettings.AmountKindId != (int)AmountKind)
                        {
                            actionSettings.ActionUserSettings.AmountKindId = (int)AmountKind;

                            BusinessResult businessResult;
                            ServiceModel.ServiceProviderHelper<ISettingsService>.Instance.SaveAction(actionSettings, PVContextLevel.User, out businessResult);

                            if (businessResult.IsSuccess)
                            {
                                SettingsManager.UpdateSettings(actionSettings);
                            }
                        }
                    }
                }
            }

            if (CurrentItem == null)
            {
                return;
            }


            ComputeChartsVisibility();
            CurrentItem.SelectionCost.Refresh();
            foreach (var item in CurrentItem.GlobalCost)
            {
                item.AmountKindChanged();
            }
            foreach (var item in CurrentItem.SelectionCost)
            {
                item.AmountKindChanged();
            }
            if (CurrentItem.ActionHistoryCosts != null)
            {

                foreach (var item in CurrentItem.ActionHistoryCosts)
                {
                    item.AmountKindChanged();
                }
            }
        }


        /// <summary>
        /// AmountKind Type Property .
        /// </summary>
        public AmountKind AmountKind
        {
            get { return GetValue(AmountKindProperty); }
            set { SetValue(AmountKindProperty, value); }
        }


        public static readonly ViewValueProperty<ActionCostGraphModule, AmountKind> AmountKindProperty = new ViewValueProperty<ActionCostGraphModule, AmountKind>(nameof(AmountKind), AmountKind.None);

        private void ComputeAmountKind()
        {
            if (AmountKind == AmountKind.None)
            {
                var actionProfileAmountKind = (AmountKind)SettingsManager.GetSettings<ActionSettings>().ActionUserSettings.AmountKindId;
                if (actionProfileAmountKind == AmountKind.PerThousandRealFeet &&
                    FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "196"))
                {
                    actionProfileAmountKind = AmountKind.PerSurfaceUnit;
                }
                AmountKind = actionProfileAmountKind;
            }
        }

        #endregion

        #region Commande ComputeCost

        /// <summary>
        /// ComputeCost Command Property.
        /// </summary>
        public ViewCommand ComputeCostCommand
        {
            get { return GetValue(ComputeCostCommandProperty); }
        }
        /// <summary>
        /// ComputeCost Command Property.
        /// </summary>
        public static readonly ViewCommandProperty<ActionCostGraphModule> ComputeCostCommandProperty = new ViewCommandProperty<ActionCostGraphModule>(nameof(ComputeCostCommand), ComputeCostCommandProperty_Execute);

        /// <summary>
        /// Commande ComputeCostCommand
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ComputeCostCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<ActionCostGraphModule> e)
        {
            // WAIT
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

        #endregion

        #region Commande ChangeAmountKind

        /// <summary>
        /// ChangeAmountKind Command Property.
        /// </summary>
        public ViewCommand ChangeAmountKindCommand
        {
            get { return GetValue(ChangeAmountKindCommandProperty); }
        }
        /// <summary>
        /// ChangeAmountKind Command Property.
        /// </summary>
        public static readonly ViewCommandProperty<ActionCostGraphModule> ChangeAmountKindCommandProperty = new ViewCommandProperty<ActionCostGraphModule>(nameof(ChangeAmountKindCommand), ChangeAmountKindCommandProperty_Execute);

        /// <summary>
        /// Commande ChangeAmountKindCommand
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ChangeAmountKindCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<ActionCostGraphModule> e)
        {
            // WAIT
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

        #endregion

        #endregion Properties        

        #region ComputeData

        public void ComputeAllData()
        {
            ComputeAmountKind();
            ComputeAmountKindButtonsEnable();
            ComputeAmountKindButtonsVisibility();
            ComputeTotalSelectionCostText();
            ComputeChartsVisibility();
            ComputeChartTitles();
            ComputeAmountKindButtonLabels();
        }

        private void ComputeAmountKindButtonsEnable()
        {
            AmountKindButtonsEnable = true;
        }

        private void ComputeAmountKindButtonsVisibility()
        {
            SurfaceVisibility = Visibility.Visible;
            YieldVisibility = Visibility.Visible;
        }

        public decimal Convert(AmountKind amountKind, decimal? cost, bool workedArea = false)
        {
            if (workedArea)
            {
                return ActionCostHelper.ConvertCost(amountKind, cost.Value, QuantityTotal / YieldConversion, ComputeAllRealVineFeet(), WorkedSurface);
            }
            else
            {
                return ActionCostHelper.ConvertCost(amountKind, cost.Value, QuantityTotal / YieldConversion, ComputeAllRealVineFeet(), Surface / PlotSurfaceUnit.Conversion);
            }
            
        }

        private decimal ComputeTotalSelectionCost()
        {
            var cost = 0.0m;
            if (CurrentItem != null && CurrentItem.SelectionCost != null)
            {
                cost = Convert(AmountKind, CurrentItem.SelectionCost.Where(item => item.Value.HasValue).Select(item => item.Value).Sum(), true);
            }
            return cost;
        }

        private void ComputeTotalSelectionCostText()
        {
            var totalSelectionCost = ComputeTotalSelectionCost();
            if (totalSelectionCost == decimal.Zero)
            {
                TotalSelectionCostText = null;
                return;
            }
            var builder = new StringBuilder();
            if (totalSelectionCost < 10)
            {
                builder.Append(string.Format(CultureInfo.CurrentCulture, "{0:0.##}", totalSelectionCost));
            }
            else
            {
                builder.Append(string.Format(CultureInfo.CurrentCulture, "{0:### ##0.##}", Math.Round(totalSelectionCost, MidpointRounding.AwayFromZero)));
            }
            builder.Append(" " + PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol);
            TotalSelectionCostText = builder.ToString();
        }

        private void ComputeAmountKindButtonLabels()
        {
            BySurfaceAmountKindLabel = "/" + PlotSurfaceUnit.Symbol;
            ByYieldAmountKindLabel = "/" + ComputeYieldUnitSymbol();
        }

        private void ComputeChartsVisibility()
        {
            ComputePlotActionCostUserControlVisibility();
            ComputeActionCostUserControlVisibility();
        }

        private void ComputeActionCostUserControlVisibility()
        {
            ActionCostUserControlVisibility = true;
            if (!CurrentItem.SelectionCost.Any(item => item.Value > decimal.Zero))
            {
                ActionCostUserControlVisibility = false;
                ActionCostUserControlAltText = Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.WarningNoCost");
                return;
            }
            if (AmountKind == AmountKind.PerYieldUnit && !HasOneYieldUnit)
            {
                ActionCostUserControlVisibility = false;
                ActionCostUserControlAltText = Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.WarningYieldUnitConsistency");
                return;
            }
        }

        private void ComputePlotActionCostUserControlVisibility()
        {
            PlotActionCostUserControlVisibility = true;
            PlotActionCostGraphVisibility = true;
            if (_action.ActionDescription.ActionStatusId == (int)ActionStatutEnum.Potentiel)
            {
                //[PV-16167] -Economic - Graph - 13 Comparaison de l'action aux actions historiques Si Potentielle
                PlotActionCostUserControlVisibility = false;
                PlotActionCostUserControlAltText = null;
                return;
            }
            if (!CurrentItem.ActionHistoryCosts.Any(item => item.TotalCost > decimal.Zero))
            {
                PlotActionCostGraphVisibility = false;
                PlotActionCostUserControlAltText = Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.WarningNoCost");
                return;
            }
            if (!HasOneCrop)
            {
                PlotActionCostGraphVisibility = false;
                PlotActionCostUserControlAltText = Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.WarningMultiCrop");
                return;
            }
            if (AmountKind == AmountKind.PerYieldUnit && !HasOneYieldUnit)
            {
                PlotActionCostGraphVisibility = false;
                PlotActionCostUserControlAltText = Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.WarningYieldUnitConsistency");
                return;
            }
        }

        private static void ComputeHistoryCost(ActionCostItemValue c)
        {
            var cost = CostEconomicItemCollection.Subtract(c.GlobalCost, c.SelectionCost);

            var list = new List<ActionCostHistory>();
            list.Add(ComputeActionCostHistory(cost, Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.Without")));
            list.Add(ComputeActionCostHistory(c.GlobalCost, Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.With")));

            c.ActionHistoryCosts = list;
        }

        private static ActionCostHistory ComputeActionCostHistory(CostEconomicItemCollection costs, string time)
        {
            var history = new ActionCostHistory();
            var totalCost = 0.0m;

            var count = 0;

            foreach (var item in costs)
            {
                if (item.Kind == CalculatedEconomicKind.Equipments)
                {
                    history.EquipmentCost = item.Value;
                    count++;
                }
                else if (item.Kind == CalculatedEconomicKind.Farmlabors)
                {
                    history.FarmlaborCost = item.Value;
                    count++;
                }
                else if (item.Kind == CalculatedEconomicKind.Operation)
                {
                    history.OperationCost = item.Value;
                    count++;
                }
                else if (item.Kind == CalculatedEconomicKind.Supplies)
                {
                    history.SupplyCost = item.Value;
                    count++;
                }
                totalCost += item.Value;
            }

            history.History = time;
            if (count != 0)
            {
                history.TotalCost = totalCost;
            }

            return history;
        }

        public decimal ComputeCostPercentage(decimal? cost)
        {
            if (CurrentItem.SelectionCost.Any())
            {
                if (CurrentItem.SelectionCost.Sum(item => item.Value.GetValueOrDefault()) > decimal.Zero)
                {
                    return cost.Value * 100 / CurrentItem.SelectionCost.Sum(item => item.Value.GetValueOrDefault());
                }
            }
            return decimal.One;
        }

        public int ComputeAllRealVineFeet()
        {
            return CurrentItem.Plots.Where(item => item.RealVineFeetNumber.HasValue).Select(item => item.RealVineFeetNumber.Value).Sum();
        }

        public string ComputeChartTitlesUnit()
        {
            return ActionCostHelper.ComputeUnit(AmountKind, PlotSurfaceUnit.Symbol, ComputeYieldUnitSymbol());
        }

        private void ComputeChartTitles()
        {
            var unitString = ComputeChartTitlesUnit();
            if (GuidHelper.IsNullOrEmpty(_supportId))
            {
                SelectionTitle = string.Format(CultureInfo.InvariantCulture, Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.SelectionTitleAction", unitString));

                GlobalTitle = string.Format(CultureInfo.InvariantCulture, Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.GlobalTitleAction", unitString));
            }
            else
            {
                SelectionTitle = string.Format(CultureInfo.InvariantCulture, Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.SelectionTitlePlot", unitString));

                GlobalTitle = string.Format(CultureInfo.InvariantCulture, Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.GlobalTitlePlot", unitString));
            }
        }
        
        private string ComputeYieldUnitSymbol()
        {
            if (YieldUnit != null)
            {
                return YieldUnit.Symbol;
            }
            else
            {
                return Lanlavik.ApplicationResources.Instance.GetString("Core.Economic.Action.CostGraph.YieldAbbreviation");
            }
        }

        private decimal ComputeYieldConversion()
        {
            if (YieldUnit != null)
            {
                return YieldUnit.Conversion;
            }
            else
            {
                return decimal.One;
            }
        }

        private bool HasOneYieldUnit
        {
            get
            {
                var hasOneYieldUnit = true;
                // Control on CurrentItem
                if ((CurrentItem != null) && (CurrentItem.Plots != null))
                {
                    // Test the Property IsDifferentUnitKindCode : can be True|False|NULL
                    if ((CurrentItem.Plots.Any(item => item.IsDifferentUnitKindCode.HasValue && item.IsDifferentUnitKindCode.Value)))
                    {
                        // Found True 
                        // Turn the property hasOneYieldUnit to false
                        hasOneYieldUnit = false;
                    }
                }
                return hasOneYieldUnit;
            }
        }

        private bool? _hasOneCrop;

        private bool HasOneCrop
        {
            get
            {
                if (_hasOneCrop == null)
                {
                    if ((CurrentItem != null) && (CurrentItem.Plots != null))
                    {
                        if (CurrentItem.Plots.Select(item => item.CropId).Distinct().Count() > 1)
                        {
                            _hasOneCrop = false;
                        }
                        else
                        {
                            _hasOneCrop = true;
                        }
                    }
                    else
                    {
                        _hasOneCrop = true;
                    }
                }
                return _hasOneCrop.Value;
            }
        }

        private LookupUnit _yieldUnit;

        private LookupUnit YieldUnit
        {
            get
            {
                if (CurrentItem.Plots.Any(item => item.IsDifferentUnitKindCode.GetValueOrDefault()))
                {
                    return null;
                }
                if (_yieldUnit != null)
                {
                    return _yieldUnit;
                }
                var resultUnits = new Dictionary<UnitKinds, List<LookupUnit>>();
                foreach (var item in CurrentItem.Plots.Where(item => (item.YieldUnitId.HasValue)).Select(item => item.YieldUnitId.Value))
                {
                    if (resultUnits.Count > 1)
                    {
                        break;
                    }
                    var unit = LookupUnitDataProvider.GetEntity(item);
                    foreach (var possibleKind in Enum.GetValues(typeof(UnitKinds)).Cast<UnitKinds>())
                    {
                        if (possibleKind == UnitKinds.None)
                        {
                            continue;
                        }
                        if (possibleKind == UnitKinds.Third)
                        {
                            continue;
                        }
                        if ((unit.UnitKinds & possibleKind) == possibleKind)
                        {
                            if (!resultUnits.ContainsKey(possibleKind))
                            {
                                resultUnits.Add(possibleKind, new List<LookupUnit> { unit });
                                if (resultUnits.Count <= 1)
                                {
                                    continue;
                                }
                                break;
                            }
                            resultUnits[possibleKind].Add(unit);
                        }
                    }
                }
                if (resultUnits.Count == 1)
                {
                    _yieldUnit = resultUnits.First().Value.OrderByDescending(item => item.Conversion).First();
                }
                else
                {
                    _yieldUnit = null;
                }
                return _yieldUnit;
            }
        }

        private bool? _hasOnlyPlantation;

        public bool HasOnlyPlantation
        {
            get
            {
                if (_hasOnlyPlantation == null)
                {
                    _hasOnlyPlantation = false;
                    // Control on CurrentItem
                    if ((CurrentItem != null) && (CurrentItem.Plots != null))
                    {
                        // All Plot with RealVineFeetNumber > 0
                        var allPlotReal = CurrentItem.Plots.Where(item => item.RealVineFeetNumber > 0);
                        if ((allPlotReal.Any()))
                        {
                            if (allPlotReal.Count() == CurrentItem.Plots.Count)
                            {
                                _hasOnlyPlantation = true;
                            }
                        }
                    }
                }
                return _hasOnlyPlantation.Value;
            }
        }
        #endregion ComputeData

        #region LoadData

        /// <summary>
        /// Load data for ActionCostModule
        /// </summary>
        /// <param name="actionView"></param>
        /// <param name="supportId"></param>
        /// <param name="amountKind"></param>
        /// <param name="showAmountKindBar"></param>
        public void LoadData(ActionView actionView, Guid supportId, AmountKind amountKind, bool showAmountKindBar)
        {
            if (actionView == null)
            {
                return;
            }
            ClearAll();
            if (actionView.Module is InputActionModule)
            {
                if ((actionView.ActionPlots == null)
                    || (actionView.ActionHarvests == null)
                    || (actionView.ActionEquipments == null)
                    || (actionView.ActionSupplies == null)
                    || (actionView.ActionThirds == null))
                {
                    (actionView.Module as InputActionModule).LoadActionForCost(actionView);
                }
            }
            _action = CreateActionFromActionView(actionView);            
            _supportId = supportId;
            if (amountKind != AmountKind.None)
            {
                AmountKind = amountKind;
            }
            ShowAmountKindBar = showAmountKindBar;

            var businessResult = ServiceModel.ServiceProviderHelper<IActionCostGraphService>.Instance.LoadCost(_action, _supportId);
            CheckBusinessResult(businessResult);
            if (businessResult.Value.Plots == null || businessResult.Value.Plots.Count == 0)
            {
                CurrentEntity = null;
                return;
            }
            ScheduleCost(businessResult.Value);
            if (_action.ActionDescription.ActionStatusId != (int)ActionStatutEnum.Potentiel)
            {

                ComputeHistoryCost(businessResult.Value);
            }
            ComputeDetails(businessResult.Value);

            CurrentEntity = businessResult.Value;
            ComputeAllData();
            return;
        }

        private static Lanlavik.PV.Common.Action.Action CreateActionFromActionView(ActionView actionView)
        {
            var action = CreateActionDescriptionWithPlots(actionView);
            CompleteActionEquipments(action, actionView);
            CompleteActionSupplies(action, actionView);
            CompleteActionThirds(action, actionView);
            CompleteActionHarvests(action, actionView);
            return action;
        }

        private static Lanlavik.PV.Common.Action.Action CreateActionDescriptionWithPlots(ActionView actionView)
        {
            var action = new Lanlavik.PV.Common.Action.Action
            {
                Id = actionView.Id,
                ActionDescription = actionView.ActionDescription.UpdatingEntity
            };
            if (actionView.ActionPlots != null)
            {
                action.ActionPlots = new ActionPlotCollection();
                foreach (var actPlot in actionView.ActionPlots.Select(item => item.UpdatingEntity).Where(item => !GuidHelper.IsNullOrEmpty(item.PlotId)))
                {
                    action.ActionPlots.Add(actPlot);
                }
            }
            return action;
        }

        private static void CompleteActionEquipments(PV.Common.Action.Action action, ActionView actionView)
        {
            if (actionView.ActionEquipments != null)
            {
                action.ActionEquipments = new ActionEquipmentCollection();
                foreach (var actEquipment in actionView.ActionEquipments.Select(item => item.UpdatingEntity).Where(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId)))
                {
                    action.ActionEquipments.Add(actEquipment);
                }
            }
        }

        private static void CompleteActionSupplies(PV.Common.Action.Action action, ActionView actionView)
        {
            if (actionView.ActionSupplies != null)
            {
                action.ActionSupplies = new ActionSupplyCollection();
                foreach (var actSupply in actionView.ActionSupplies.Select(item => item.UpdatingEntity).Where(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId)))
                {
                    #region Update
                    // Update the UnitId property
                    if (actSupply.ActionSupportProdFacts != null && actSupply.ActionSupportProdFacts.Any())
                    {
                        foreach (var item in actSupply.ActionSupportProdFacts)
                        {
                            item.UnitId = GetUnitIdFromLookupSupply(actionView.LookupSupplyDataProviderDescription, item);
                        }
                    }
                    #endregion
                    action.ActionSupplies.Add(actSupply);
                }
            }
        }

        private static void CompleteActionThirds(PV.Common.Action.Action action, ActionView actionView)
        {
            if (actionView.ActionThirds != null)
            {
                action.ActionThirds = new ActionThirdCollection();
                foreach (var actThird in actionView.ActionThirds.Select(item => item.UpdatingEntity).Where(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId)))
                {
                    action.ActionThirds.Add(actThird);
                }
            }
        }

        private static void CompleteActionHarvests(PV.Common.Action.Action action, ActionView actionView)
        {
            if (actionView.ActionHarvests != null)
            {
                action.ActionHarvests = new ActionHarvestCollection();
                foreach (var actHarvest in actionView.ActionHarvests.Select(item => item.UpdatingEntity).Where(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId)))
                {
                    action.ActionHarvests.Add(actHarvest);
                }
            }
        }
        
        private static Guid GetUnitIdFromLookupSupply(LookupSupplyDataProvider provider, ActionSupportSupply item)
        {
            var result = Guid.Empty;
            #region Recupération de l'unite
            // Modification du contenu de la propriété UnitId
            var lookupSupplies = provider.GetEntities();

            if (lookupSupplies != null)
            {
                var lookupSupply = lookupSupplies.FirstOrDefault(e => e.Id == item.ProdFactId);

                if (lookupSupply != null)
                {
                    result = lookupSupply.UnitId;
                }
            }
            #endregion Recupération de l'unite
            return result;
        }

        private static void ComputeDetails(ActionCostItemValue value)
        {
            if (value.SelectionEquipmentCostDetail != null)
            {
                ComputeDetailsInternal(value.SelectionEquipmentCostDetail, value.EquipmentNames, value.SelectionCost, CalculatedEconomicKind.Equipments);
            }
            if (value.SelectionFarmLaborCostDetail != null)
            {
                ComputeDetailsInternal(value.SelectionFarmLaborCostDetail, value.FarmLaborNames, value.SelectionCost, CalculatedEconomicKind.Farmlabors);
            }
            if (value.SelectionSupplyCostDetail != null)
            {
                ComputeDetailsInternal(value.SelectionSupplyCostDetail, value.SupplyNames, value.SelectionCost, CalculatedEconomicKind.Supplies);
            }
        }

        private static void ComputeDetailsInternal(Dictionary<Guid, decimal> dicValues, Dictionary<Guid, string> dicNames, CostEconomicItemCollection costs, CalculatedEconomicKind kind)
        {
            CostDetail costDetail = null;
            foreach (var item in dicValues)
            {
                if (costs.First(item2 => item2.Kind == kind).Details == null)
                {
                    costs.First(item2 => item2.Kind == kind).Details = new List<CostDetail>();
                }
                costDetail = new CostDetail();
                costDetail.Id = item.Key;
                costDetail.Cost = item.Value;
                costDetail.Name = dicNames[costDetail.Id];

                costs.First(item2 => item2.Kind == kind).Details.Add(costDetail);
            }
        }
        
        private static void ScheduleCost(ActionCostItemValue value)
        {
            foreach (var c in value.SelectionCost)
            {
                switch (c.Kind)
                {
                    case CalculatedEconomicKind.Supplies:
                        {
                            c.Order = 1;
                            break;
                        }
                    case CalculatedEconomicKind.Operation:
                        {
                            c.Order = 2;
                            break;
                        }
                    case CalculatedEconomicKind.Farmlabors:
                        {
                            c.Order = 3;
                            break;
                        }
                    case CalculatedEconomicKind.Equipments:
                        {
                            c.Order = 4;
                            break;
                        }
                    default: throw new NotSupportedException();
                }
            }
            value.SelectionCost = new CostEconomicItemCollection(value.SelectionCost.OrderBy(item => item.Order));
        }

        #endregion LoadData

    }
}
