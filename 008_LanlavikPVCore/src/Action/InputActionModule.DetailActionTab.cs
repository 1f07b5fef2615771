/*
 * Supplies the bindable state behind an action input form: timeline dates, right-based access
 * levels, column headers that carry unit symbols, totals for equipment, third-party and harvest
 * lines of the current action, and a check for whether any business filter is active. Most values
 * are read from CurrentItems.CurrentItem, the settings objects and lookup providers. The DependOn
 * attributes tie each computed property to the paths whose changes should re-evaluate it. Several
 * results are cached in fields: the plot unit, the surface format and the current harvest year.
 * DefaultStartingDate uses DefaultStartDate only once and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using static Lanlavik.Math;
using Lanlavik.PV.Common.Action;

using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Action
{
	public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
	{

        #region Dependency Properties

        /// <summary>
        /// Gets or sets a value indicating TimeLineMaxEndDate.
        /// </summary>
        public DateTime? TimeLineMaxDate
        {
            get
            {
                // Stored as a dependency property rather than a field, so the timeline can bind to
                // it and be notified when it changes.
                return GetValue(TimeLineMaxDateProperty);
            }
            set
            {
                SetValue(TimeLineMaxDateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating CentralDate.
        /// </summary>
        public DateTime TimeLineCentralDate
        {
            get
            {
                return GetValue(TimeLineCentralDateProperty);
            }
            set
            {
                SetValue(TimeLineCentralDateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating StartDate.
        /// </summary>
        public DateTime TimeLineStartDate
        {
            get
            {
                return GetValue(TimeLineStartDateProperty);
            }
            set
            {
                SetValue(TimeLineStartDateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating EndDate.
        /// </summary>
        public DateTime TimeLineEndDate
        {
            get
            {
                return GetValue(TimeLineEndDateProperty);
            }
            set
            {
                SetValue(TimeLineEndDateProperty, value);
            }
        }

        /// <summary>
        /// Gets ToolTip to add in timeLine.
        /// </summary>
        public string ToolTipToAddInTimeLine
        {
            get
            {
                // Without the creation right for function "99", the timeline shows no tooltip
                // inviting the user to add an action.
                if (this.CanUserAddAction)
                {
                    return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ToolTipToAddInTimeLine");
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets TimeLineMargin.
        /// </summary>
        public Thickness TimeLineMargin
        {
            get
            {
                // With the consultation right for function "99" the timeline has no margin; in
                // every other case it is shifted up by 30 units.
                if (FunctionManagerClientHelper.IsRightTypeConsultation(Lanlavik.Windows.Rights.FunctionManager.Instance, "99"))
                {
                    return new Thickness(0, 0, 0, 0);
                }
                else
                {
                    return new Thickness(0, -30, 0, 0);
                }
            }
        }

        public bool CanUserAddAction
        {
            get
            {
                // True only when function "99" grants the creation right; the tooltip above
                // depends on this same check.
                return FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "99");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating start date of new action (set from action timeLine).
        /// </summary>
        public DateTime? DefaultStartDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether timeLine is refreshing.
        /// </summary>
        public bool IsTimeLineRefreshing { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether current item of action grid can changed.
        /// </summary>
        public bool CanCurrentItemChange
        {
            get
            {
                // Dependency-property backed, so bindings on the action grid see this flag change.
                return GetValue(CanCurrentItemChangeProperty);
            }

            set
            {
                SetValue(CanCurrentItemChangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets CropNameGrowthStageDictionary.
        /// </summary>
        public Dictionary<string, Guid?> CropNameGrowthStageDictionary
        {
            get
            {
                // Plain field-backed property that can be set to null; callers should not assume a
                // dictionary is always present.
                return _cropNameGrowthStageDictionary;
            }
            set
            {
                _cropNameGrowthStageDictionary = value;
            }
        }

        #endregion Dependency Properties

        #region ActionGrid        

        /// <summary>
        /// Gets label of starting date column.
        /// </summary>
        public string StartingDateLabel
        {
            get
            {
                if (ActionSettings.ActionDomainSettings.EndingDateInput)
                {
                    _startingDateLabel = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.StartingDate");
                }
                else
                {
                    _startingDateLabel = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Date");
                }

                return _startingDateLabel;
            }
        }

        /// <summary>
        /// Gets a value of worked Surface with unit.
        /// </summary>
        [DependOn("SurfaceUnitSymbol")]
        public string WorkedSurfaceWithUnitHeaderColumn
        {
            get
            {
                // Returns empty when the current action has no surface unit, so the header does
                // not show a format string with an empty unit.
                if (string.IsNullOrEmpty(this.SurfaceUnitSymbol))
                {
                    return string.Empty;
                }

                return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.WorkedSurfaceWithUnit", this.SurfaceUnitSymbol);
            }
        }

        /// <summary>
        ///  Gets SymboleUnite de superficie for total surface worked.
        /// </summary>
        [DependOn("PlotUnit.Symbol")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots[AnyItems].PlotId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.SurfaceUnit.Symbol")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        public string SurfaceUnitSymbol
        {
            get
            {
                // The symbol comes only from the current action's SurfaceUnit. The DependOn
                // attributes on plots, operation and status make the headers built from this value
                // re-evaluate whenever those inputs change.
                if(CurrentItems?.CurrentItem?.SurfaceUnit != null)
                    return CurrentItems.CurrentItem.SurfaceUnit.Symbol;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value of worked Surface with unit (based on surface unit of the operation.)..
        /// </summary>
        [DependOn("PlotUnit.Symbol")]
        public string TotalWorkedSurfaceWithUnitHeaderColumn
        {
            get
            {
                // Unlike the per-action header above, this one uses the plot-kind unit from the
                // settings and not the current action's surface unit.
                if (this.PlotUnit != null)
                {
                    return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.WorkedSurfaceWithUnit", this.PlotUnit.Symbol);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets for S% the surface.
        /// </summary>
        [DependOn("SurfaceUnitSymbol")]
        public string ByPlotUnitSymbol
        {
            get
            {
                // Shares the empty-symbol guard with the worked-surface header, so both columns go
                // blank together.
                if (string.IsNullOrEmpty(this.SurfaceUnitSymbol))
                {
                    return string.Empty;
                }

                return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ByFieldUnitSymbol", this.SurfaceUnitSymbol);
            }
        }

        public LookupUnit PlotUnit
        {
            get
            {
                // Resolved once and cached. If the lookup returns null, the cache stays null and
                // the lookup runs again on the next read.
                if (_plotUnit == null)
                {
                    // First throws InvalidOperationException when no PlotKindSurfaceUnit entry
                    // matches the plot kind. That kind's id is parsed from the enum's string value
                    // using the invariant culture.
                    Guid unitId = UnitSettings.PlotKindSurfaceUnitCollection.First(unit => unit.PlotKindId == Convert.ToInt32(PlotKindSurfaceUnitType.Plot.StringValueOf(), CultureInfo.InvariantCulture)).UnitId;
                    _plotUnit = LookupUnitDataProviderApplicationDescription.GetEntity(unitId);
                }
                return _plotUnit;
            }
        }

        /// <summary>
        /// Gets or sets SurfaceFormat.
        /// </summary>
        public override string SurfaceFormat
        {
            get
            {
                string format = "";
                // The format is computed on the first read only; later changes to UnitSettings do
                // not update it.
                if (_surfaceFormat == null)
                {
                    if (this.UnitSettings != null)
                    {
                        // Built from the plot-kind surface unit, the same kind that PlotUnit uses.
                        _surfaceFormat = ParcelRule.SurfaceFormat(this.UnitSettings, PlotKindSurfaceUnitType.Plot);
                    }
                    else
                    {
                        // When UnitSettings is missing on the first read, the empty string is
                        // cached. From then on the format stays empty even if settings become
                        // available.
                        _surfaceFormat = format;
                    }
                }

                return _surfaceFormat;
            }
        }

        /// <summary>
        /// Gets TotalActionEquipmentsDuration.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionEquipments[AnyItems].TotalActionQuantity")]
        public int TotalActionEquipmentsDuration
        {
            get
            {
                int actionEquipmentsDuration = 0;
                // A missing current item or an empty equipment list leaves the total at zero.
                if ((this.CurrentItems.CurrentItem != null) && (this.CurrentItems.CurrentItem.ActionEquipments != null) && (this.CurrentItems.CurrentItem.ActionEquipments.Count > 0))
                {
                    foreach (ActionEquipmentView actionEquipmentView in this.CurrentItems.CurrentItem.ActionEquipments)
                    {
                        // Each line is rounded before it is added. For example, two lines of 0.4
                        // each round to 0 + 0 = 0, not to the 1 that rounding their 0.8 sum would
                        // give, while 1.4 and 2.6 give 1 + 3 = 4.
                        actionEquipmentsDuration += (int)global::Lanlavik.Math.Round(RoundKind.Closest, actionEquipmentView.TotalActionQuantity, 0);
                    }
                }

                // The sum is capped at 59999, so any larger total reads back as exactly 59999.
                if (actionEquipmentsDuration > 59999)
                {
                    actionEquipmentsDuration = 59999;
                }

                return actionEquipmentsDuration;
            }
        }

        /// <summary>
        /// Gets TotalActionThirdsDurationProperty.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionThirds[AnyItems].TotalActionQuantity")]
        public int TotalActionThirdsDuration
        {
            get
            {
                int actionThirdsDuration = 0;
                if ((this.CurrentItems.CurrentItem != null) && (this.CurrentItems.CurrentItem.ActionThirds != null) && (this.CurrentItems.CurrentItem.ActionThirds.Count > 0))
                {
                    foreach (ActionThirdView actionThirdView in this.CurrentItems.CurrentItem.ActionThirds)
                    {
                        actionThirdsDuration += (int)global::Lanlavik.Math.Round(RoundKind.Closest, actionThirdView.TotalActionQuantity, 0);
                    }
                }

                if (actionThirdsDuration > 59999)
                {
                    actionThirdsDuration = 59999;
                }

                return actionThirdsDuration;
            }
        }

        /// <summary>
        /// Default startDate.
        /// </summary>
        /// <returns>Datetime.</returns>]
        public global::System.DateTime? DefaultStartingDate()
        {
            // The checks run in order, and later ones override earlier ones. With CurrentDay, the
            // result is today at midnight.
            if (this.ActionSettings.ActionUserSettings.DefaultStartingDate == DefaulStartingDate.CurrentDay)
            {
                _startingDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            }

            // With LastInputDate, the value remembered in _lastInputActionDate is used. If none
            // has been stored yet, today at midnight is stored there first.
            if (this.ActionSettings.ActionUserSettings.DefaultStartingDate == DefaulStartingDate.LastInputDate)
            {
                // The initialisation persists in the field, so the next call reuses this date
                // instead of recomputing it.
                if (_lastInputActionDate == null)
                {
                    _lastInputActionDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                }

                _startingDate = _lastInputActionDate;
            }

            // A date chosen on the timeline takes priority over both settings. If neither setting
            // matches and no timeline date is set, the previous _startingDate is returned
            // unchanged.
            if (DefaultStartDate != null)
            {
                _startingDate = DefaultStartDate;
                // Cleared after use, so a timeline pick applies to one new action only and the
                // next call falls back to the settings.
                DefaultStartDate = null;
            }

            return _startingDate;
        }

        #endregion ActionGrid

        #region DetailActionTab

        #region Harvest

        /// <summary>
        /// Gets TotalActionHarvestsQuantity.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionHarvests[AnyItems].TotalActionQuantity")]
        [DependOn("CurrentItems[AnyItems].ActionHarvests[AnyItems].UnitId")]
        public decimal TotalActionHarvestsQuantity
        {
            get
            {
                // Requires at least one harvest line; otherwise the total is zero without any unit
                // conversion.
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionHarvests != null && CurrentItems.CurrentItem.ActionHarvests.FirstOrDefault() != null)
                {
                    decimal totalActionHarvestsQuantity = 0;
                    decimal convertedQuantityToReferenceUnit = decimal.Zero;
                    decimal totalFinalActionHarvestsQuantity = decimal.Zero;

                    foreach (ActionHarvestView actionHarvestView in CurrentItems.CurrentItem.ActionHarvests)
                    {
                        // Lines whose harvest cannot be resolved, or whose kind is not
                        // MainHarvestYield, add nothing to the total.
                        LookupHarvest lookupHarvest = LookupHarvestDataProviderDescription.GetEntity(actionHarvestView.ProdFactId);
                        if (lookupHarvest != null && lookupHarvest.HarvestKind == HarvestKinds.MainHarvestYield) //ignorer la récolte pour calculer totalActionHarvestsQuantity
                        {
                            // Each quantity is brought to a common reference unit before summing,
                            // so lines in different units can be added together.
                            convertedQuantityToReferenceUnit = ConvertToReferenceUnit(actionHarvestView.TotalActionQuantity, actionHarvestView.UnitId);
                            totalActionHarvestsQuantity += convertedQuantityToReferenceUnit;
                        }
                    }

                    // The sum is converted back into the display unit chosen by
                    // TotalActionHarvestsUnitId. That is the lines' shared unit when they agree,
                    // or the species' default unit when they differ.
                    totalFinalActionHarvestsQuantity = ConvertFromReferenceUnit(totalActionHarvestsQuantity, TotalActionHarvestsUnitId);
                    return totalFinalActionHarvestsQuantity;
                }

                return decimal.Zero;
            }
        }

        /// <summary>
        /// Gets TotalActionHarvestsRatio.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionHarvests[AnyItems].TotalActionRatio")]
        [DependOn("CurrentItems[AnyItems].ActionHarvests[AnyItems].UnitId")]
        public decimal TotalActionHarvestsRatio
        {
            get
            {
                // Unlike the quantity total, the ratio requires the current action to have at
                // least one plot. An empty harvest list passes this check and yields zero.
                if ((CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionPlots != null && CurrentItems.CurrentItem.ActionPlots.Any()) && (CurrentItems.CurrentItem.ActionHarvests != null)) //verification que les parcelles sont bien obligatoire donc le tableau de récolte est bien initialisée
                {
                    decimal totalActionHarvestsRatio = 0;
                    decimal convertedQuantityToReferenceUnit = decimal.Zero;
                    decimal totalFinalActionHarvestsRatio = decimal.Zero;

                    foreach (ActionHarvestView actionHarvestView in CurrentItems.CurrentItem.ActionHarvests)
                    {
                        // Applies the same main-yield filter as the quantity total, summing
                        // TotalActionRatio instead of TotalActionQuantity.
                        LookupHarvest lookupHarvest = LookupHarvestDataProviderDescription.GetEntity(actionHarvestView.ProdFactId);
                        if (lookupHarvest != null && lookupHarvest.HarvestKind == HarvestKinds.MainHarvestYield) //ignorer la récolte pour calculer totalActionHarvestsQuantity
                        {
                            convertedQuantityToReferenceUnit = ConvertToReferenceUnit(actionHarvestView.TotalActionRatio, actionHarvestView.UnitId);
                            totalActionHarvestsRatio += convertedQuantityToReferenceUnit;
                        }

                        // The conversion runs on every iteration, but only the value computed
                        // after the last line is returned. That equals converting the final sum
                        // once.
                        totalFinalActionHarvestsRatio = ConvertFromReferenceUnit(totalActionHarvestsRatio, TotalActionHarvestsUnitId);
                    }

                    return totalFinalActionHarvestsRatio;
                }

                return decimal.Zero;
            }
        }
        /// <summary>
        /// Retuns the unit of the recolte if same for all harvest otherwise return the default unit for botanicalEspecies.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionHarvests[AnyItems].UnitId")]
        public Guid TotalActionHarvestsUnitId
        {
            get
            {
                // Returns Guid.Empty when there is no current item or no harvest lines; callers
                // treat Guid.Empty as "no unit".
                if (CurrentItems.CurrentItem != null && EnumerableHelper.IsNotNullOrEmpty(CurrentItems.CurrentItem.ActionHarvests))
                {
                    // The fallback unit is taken from the first harvest line whatever its kind. If
                    // that line's harvest cannot be resolved, the whole result is Guid.Empty.
                    LookupHarvest lookupHarvest = LookupHarvestDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionHarvests.First().ProdFactId);
                    if (lookupHarvest == null)
                    {
                        return Guid.Empty;
                    }

                    // This species default unit is returned only when the main-yield lines
                    // disagree on their unit.
                    Guid commonUnitId = LookupBotanicalSpeciesDataProviderDescription.GetEntity(lookupHarvest.BotanicalSpeciesId).UnitId;
                    Guid unitIdHarvest = Guid.Empty;

                    foreach (ActionHarvestView actionHarvestView in CurrentItems.CurrentItem.ActionHarvests)
                    {
                        // Only main-yield lines whose unit differs from the one already recorded
                        // get past this check, so repeats of the same unit are skipped.
                        if (!GuidHelper.IsNullOrEmpty(actionHarvestView.ProdFactId) && LookupHarvestDataProviderDescription.GetEntity(actionHarvestView.ProdFactId)?.HarvestKind == HarvestKinds.MainHarvestYield && actionHarvestView.UnitId != unitIdHarvest)
                        {
                            // The first qualifying line records its unit. A second, different unit
                            // means the lines disagree. Example: units A, A, A give A; units A, A,
                            // B give the species unit.
                            if (unitIdHarvest == Guid.Empty)
                            {
                                unitIdHarvest = actionHarvestView.UnitId;
                            }
                            else
                            {
                                return commonUnitId;
                            }
                        }
                    }

                    // Guid.Empty here means no line with a resolvable MainHarvestYield harvest and
                    // a non-empty unit was found.
                    return unitIdHarvest;
                }

                return Guid.Empty;
            }
        }
       
        [DependOn("TotalActionHarvestsUnitId")]
        public string TotalActionHarvestsUnitSymbol
        {
            get
            {
                // A single space keeps the concatenated totals spaced consistently even when no
                // unit is known.
                if (TotalActionHarvestsUnitId == Guid.Empty)
                {
                    return " ";
                }
                LookupUnit lookupUnit = LookupUnitDataProviderApplicationDescription.GetEntity(TotalActionHarvestsUnitId);
                // The leading space separates number and symbol in the strings below.
                return " " + lookupUnit.Symbol;
            }
        }

        [DependOn("TotalActionHarvestsRatio")]
        public string TotalHarvestsRatio
        {
            get
            {
                // For example, a ratio of 12.5 with symbol "t" gives "12.5 t". decimal.ToString
                // uses the current culture, so the decimal separator follows the user's locale.
                return TotalActionHarvestsRatio.ToString() + TotalActionHarvestsUnitSymbol;
            }
        }

        [DependOn("TotalActionHarvestsQuantity")]
        public string TotalHarvestsQuantity
        {
            get
            {
                return TotalActionHarvestsQuantity.ToString() + TotalActionHarvestsUnitSymbol;
            }
        }

        #endregion Harvest

        #region Supply

        /// <summary>
        /// Gets a value of worked Surface with unit.
        /// </summary>
        [DependOn("PlotUnit.Symbol")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots[AnyItems].PlotId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public string RatioWithUnit
        {
            get
            {
                string stringRessource = "Core.Action.InputActionForm.RatioWithUnit";

                if (CurrentItems?.CurrentItem?.ActionDescription != null)
                {
                    // A plot-specific unit is considered only when the current action has a
                    // description and at least one plot.
                    if (CurrentItems?.CurrentItem?.ActionPlots != null
                        && !CurrentItems.CurrentItem.ActionPlots.IsEmpty)
                    {
                        LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                        // For post-treatment operations, the unit is the surface unit of the first
                        // plot of the action and not the plot-kind unit from the settings.
                        if (operation != null && operation.OperationKindId == Convert.ToInt32(OperationKinds.PostTreatments.StringValueOf(), CultureInfo.InvariantCulture))
                        {
                            // Only ActionPlots[0] is consulted, so in this case any other plots do
                            // not affect the unit shown.
                            Guid surfaceUnitId = LookupPlotDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionPlots[0].PlotId).SurfaceUnitId;
                            LookupUnit lookupUnit = LookupUnitDataProviderApplicationDescription.GetEntity(surfaceUnitId);
                            return ApplicationResources.Instance.GetString(stringRessource, lookupUnit.Symbol);
                        }
                    }
                }

                // Used for every operation that is not a post-treatment, and when the conditions
                // above are not met.
                if (this.PlotUnit != null)
                {
                    return ApplicationResources.Instance.GetString(stringRessource, this.PlotUnit.Symbol);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value of worked Surface with first index of first supply.
        /// </summary>
        [DependOn("SurfaceUnitSymbol")]
        public string SupplyRatioHeaderColumn
        {
            get
            {
                if (string.IsNullOrEmpty(this.SurfaceUnitSymbol))
                {
                    return string.Empty;
                }

                return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.RatioHeaderColumn", SurfaceUnitSymbol);
                
            }
        }

        [DependOn("UnitSettings.SprayVolumeUnitId")]
        public string DrenchVolumeUnitSymbol
        {
            get
            {
                // The symbol follows the spray volume unit from the unit settings. It is empty
                // when that unit cannot be resolved.
                Guid sprayVolumeId = UnitSettings.SprayVolumeUnitId;
                LookupUnit lookupUnit = LookupUnitDataProviderApplicationDescription.GetEntity(sprayVolumeId);
                if (lookupUnit != null)
                {
                    return lookupUnit.Symbol;
                }

                return string.Empty;
            }
        }

        [DependOn("PlotUnit.Symbol")]
        public string DrenchVolumeByPlotUnit
        {
            get
            {
                if (this.PlotUnit != null)
                {
                    return ApplicationResources.Instance.GetString("Core.Action.InputActionForm.DrenchVolumeByFieldUnit", this.PlotUnit.Symbol);
                }

                return string.Empty;
            }
        }

        public List<Guid> SupportIdsBeforeChange { get; set; }

        public RightType WizardImportOverrideRightType
        {
            get
            {
                // Consultation is granted whenever function "10149" exists with any right other
                // than None; otherwise the wizard import is hidden with None.
                if (FunctionManager.Instance.GetFunction("10149") != null && FunctionManager.Instance.GetFunction("10149").RightType != RightType.None)
                {
                    return RightType.Consultation;
                }

                return RightType.None;
            }
        }

        public RightType WizardImportActionCSVOverrideRightType
        {
            get
            {
                // Same pattern as above for function "10521", and it additionally requires that
                // function "183" does not have the None right.
                if (FunctionManager.Instance.GetFunction("10521") != null && FunctionManager.Instance.GetFunction("10521").RightType != RightType.None && !FunctionManagerClientHelper.IsRightTypeNone(Lanlavik.Windows.Rights.FunctionManager.Instance, "183"))
                {
                    return RightType.Consultation;
                }

                return RightType.None;
            }
        }

        /// <summary>
        /// Gets SupplySynthesisRefreshFlag.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionSupplies[AnyItems].ActionSupplyTargetId")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots.Count")]
        public int SupplySynthesisToolTipRefreshFlag
        {
            get
            {
                // Post-increment returns a different number on every read. Each change on the
                // DependOn paths therefore reports a new value, which forces the bound tooltip to
                // refresh.
                return _supplySynthesisRefreshFlag++;
            }
        }

        /// <summary>
        /// Gets list des données modifiée.
        /// </summary>
        public HashSet<Guid> ModifiedSupplyIds
        {
            get
            {
                // Created lazily, so callers always receive the same non-null set and can add ids
                // without checking for null first.
                if (_modifiedSupplyIds == null)
                {
                    _modifiedSupplyIds = new HashSet<Guid>();
                }

                return _modifiedSupplyIds;
            }
        }

        #endregion Supply

        #region Settings
        public ActionSettings ActionSettings
        {
            get
            {
                // Settings are fetched from SettingsManager on every access; this property keeps
                // no copy of its own.
                return SettingsManager.GetSettings<ActionSettings>();
            }
        }

        public static PlotSettings PlotSettings
        {
            get
            {
                return SettingsManager.GetSettings<PlotSettings>();
            }
        }

        #endregion Settings

        #region dependency properties

        [DependOn("ActionFilter.DefaultFilterSettings.HarvestYearId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.HarvestYearId")]
        public LookupHarvestYear CurrentHarvestYear
        {
            get
            {
                Guid? harvestYearId = null;
                // The current action's harvest year takes precedence; the filter's default year is
                // used only when no action is selected.
                if (CurrentItems?.CurrentItem != null)
                {
                    harvestYearId = CurrentItems.CurrentItem.ActionDescription.HarvestYearId;
                }
                else if (ActionFilter?.DefaultFilterSettings != null)
                {
                    harvestYearId = ActionFilter.DefaultFilterSettings.HarvestYearId;
                }

                // The cached year is reused only when its id matches. A null id never matches, so
                // it always goes through GetHarvestYear, which returns null.
                if (this._currentHarvestYear != null && this._currentHarvestYear.Id == harvestYearId)
                {
                    return this._currentHarvestYear;
                }
                else
                {
                    // A changed id replaces the cache, so switching between actions of different
                    // years reloads the entity.
                    this._currentHarvestYear = this.GetHarvestYear(harvestYearId);
                    return this._currentHarvestYear;
                }
            }
        }

        private LookupHarvestYear GetHarvestYear(Guid? harvestYearId)
        {
            LookupHarvestYear harvestYear = null;

            // No id means no lookup and a null result.
            if (!harvestYearId.HasValue)
            {
                return harvestYear;

            }

            BusinessResult businessResult;

            // Loads every harvest year at full loading level and picks the one with the matching
            // id. If none matches, FirstOrDefault yields null.
            harvestYear = LookupHarvestYearDataProviderApplicationDescription.GetEntities(new LookupHarvestYearFilter() { LoadingLevel = LoadingLevel.All }, out businessResult).FirstOrDefault(item => item.Id == harvestYearId);
            // The business result is checked after the query, before the possibly null year is
            // returned.
            CheckBusinessResult(businessResult);

            return harvestYear;

        }

        public override bool HasBusinessFilterApplied
        {
            get
            {
                // True when a filter exists and at least one criterion is active. Settings
                // criteria count when present: recent entries by category with LastActions set, a
                // day count that is non-null and non-zero, a start or end date for day-count or
                // period modes, or a status other than None. Other criteria are visible-only
                // loading, any non-empty id list, and supply categories or operation kinds other
                // than None.
                if ((ActionFilter != null)
                    && (((ActionFilter.ActionFilterSettings != null)
                    && (((ActionFilter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.LastEntriesByCategory)
                    && (ActionFilter.ActionFilterSettings.LastActions != null))
                    || ((ActionFilter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.NumberDays)
                    && ((ActionFilter.ActionFilterSettings.ForNumberDays != null))
                    && (ActionFilter.ActionFilterSettings.ForNumberDays != 0))
                    || ((ActionFilter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.NumberDays) || (ActionFilter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.ForPeriod))
                    && (ActionFilter.ActionFilterSettings.StartingFilterDate != null)
                    || ((ActionFilter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.NumberDays) || (ActionFilter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.ForPeriod))
                    && (ActionFilter.ActionFilterSettings.EndingFilterDate != null)
                    || (ActionFilter.ActionFilterSettings.ActionStatuses != ActionStatuses.None)))
                    || ActionFilter.LoadOnlyVisibleActions
                    || (ActionFilter.PlotIds != null && ActionFilter.PlotIds.Any())
                    || (ActionFilter.OperationIds != null && ActionFilter.OperationIds.Any())
                    || (ActionFilter.CropIds != null && ActionFilter.CropIds.Any())
                    || (ActionFilter.HarvestIds != null && ActionFilter.HarvestIds.Any())
                    || (ActionFilter.SupplyIds != null && ActionFilter.SupplyIds.Any())
                    || (ActionFilter.ThirdIds != null && ActionFilter.ThirdIds.Any())
                    || (ActionFilter.EquipmentIds != null && ActionFilter.EquipmentIds.Any())
                    || (ActionFilter.SupplyCategories != SupplyCategories.None)
                    || (ActionFilter.OperationKinds != OperationKinds.None)))
                {
                    return true;
                }

                return false;
            }

            set
            {
                // The setter only forwards to the base property; the getter ignores that stored
                // value and always recomputes from ActionFilter.
                base.HasBusinessFilterApplied = value;
            }
        }

        public static bool HasCuadernoRight
        {
            get
            {
                // True only when function "303" exists and its right is not None.
                return FunctionManager.Instance.GetFunction("303") != null && FunctionManager.Instance.GetFunction("303").RightType != RightType.None ? true : false;
            }
        }

        public static RightType AgronomistRightType
        {
            get
            {
                // Consultation is granted by either function "269" or HasCuadernoRight; if neither
                // applies, the result is None.
                if ((FunctionManager.Instance.GetFunction("269") != null && FunctionManager.Instance.GetFunction("269").RightType != RightType.None) || HasCuadernoRight)
                {
                    return RightType.Consultation;
                }

                return RightType.None;
            }
        }

        private bool IsCurrentItemPostTreatment()
        {
            // A missing current item counts as not a post-treatment, so the three right types
            // below fall back to their non-post-treatment values.
            return CurrentItems?.CurrentItem?.IsPostTreatment ?? false;
        }

        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType PostTreatmentRightType
        {
            get
            {
                if (IsCurrentItemPostTreatment())
                {
                    return RightType.Consultation;
                }

                return RightType.None;
            }
        }

        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType DelayAfterApplicationRightType
        {
            get
            {
                // Needs both a post-treatment action and a right other than None on function
                // "269"; failing either gives None.
                if (IsCurrentItemPostTreatment()
                    && !FunctionManagerClientHelper.IsRightTypeNone(
                        FunctionManager.Instance,
                        "269"))
                {
                    return RightType.Consultation;
                }

                return RightType.None;
            }
        }
        /// <summary>
        /// On force la consultation des controls de traitements post application si l'action n'est pas un post traitement
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType RatioRightType
        {
            get
            {
                // This is the inverse of PostTreatmentRightType: the ratio controls are hidden for
                // post-treatments and shown read-only otherwise.
                if (IsCurrentItemPostTreatment())
                {
                    return RightType.None;
                }

                return RightType.Consultation;
            }
        }

        #endregion dependency properties
    }
        #endregion DetailActionTab
}
