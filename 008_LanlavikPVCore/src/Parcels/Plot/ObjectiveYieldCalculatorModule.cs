/*
 * Drives a read-only list screen that shows one plot yield history for six past harvest years and
 * computes an objective yield from it. LoadData stores the caller's parameter object, builds a
 * fresh history from the input plot service when needed, resolves the unit symbol and harvest
 * year, and loads the single history into the list. Edits to any of the six yield columns raise
 * static property events that recompute the sufficiency flag, the average and the min/max columns
 * to strike through. UpdateReturnValues writes the edited history and the average back into the
 * same parameter object. LoadData must run first, because the lazy lookups and the reinitialize
 * command all read the stored parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class ObjectiveYieldCalculatorModule : UIListModule<PlotYieldHistory, PlotYieldHistoryView>
    {
        /// <summary>
        /// Backs the year that the six column headers count back from; it is filled from the
        /// harvest year lookup in UpdateCurrentHarvestYear.
        /// </summary>
        public static readonly ViewValueProperty<ObjectiveYieldCalculatorModule, int> CurrentHarvestYearProperty = new ViewValueProperty<ObjectiveYieldCalculatorModule, int>(nameof(CurrentHarvestYear));

        /// <summary>
        /// Parameter object received by LoadData. The lookups, FarmName, CropName and
        /// ReinitializeYieldHistory read it, and UpdateReturnValues writes its results back into
        /// it, so it stays null until LoadData has run.
        /// </summary>
        private ParamObjectiveYieldCalculator _parameters;

        private LookupUnitDataProvider _lookupUnitDataProvider;

        private LookupHarvestYearDataProvider _lookupHarvestYearDataProvider;
        
        private LookupCropDataProvider _lookupCropDataProvider;

        /// <summary>
        /// Caches for the names shown in the welcoming messages; they stay null while they cannot
        /// be resolved, so the getter retries on the next read.
        /// </summary>
        private string _farmName;

        private string _cropName;

        #region Properties

        public int CurrentHarvestYear
        {
            get => GetValue(CurrentHarvestYearProperty);

            set => SetValue(CurrentHarvestYearProperty, value);
        }

        /// <summary>
        /// Each header is a fixed offset from CurrentHarvestYear, so the six headers label the
        /// columns from six years back to one year back and refresh together when the year changes.
        /// </summary>
        [DependOn(nameof(CurrentHarvestYear))]
        public int HeaderYieldMinusSix => CurrentHarvestYear - 6;

        public void UpdateReturnValues()
        {
            // Hands results back through the object passed to LoadData: a DeepCopy of the entity
            // being edited in the current row, and the current average, which may be null when no
            // average could be computed.
            _parameters.PlotYieldHistory = CurrentItems.CurrentItem.UpdatingEntity.DeepCopy();
            _parameters.ObjectiveYield = AverageComputedYield;
        }

        [DependOn(nameof(CurrentHarvestYear))]
        public int HeaderYieldMinusFive => CurrentHarvestYear - 5;

        [DependOn(nameof(CurrentHarvestYear))]
        public int HeaderYieldMinusFour => CurrentHarvestYear - 4;

        [DependOn(nameof(CurrentHarvestYear))]
        public int HeaderYieldMinusThree => CurrentHarvestYear - 3;

        [DependOn(nameof(CurrentHarvestYear))]
        public int HeaderYieldMinusTwo => CurrentHarvestYear - 2;

        [DependOn(nameof(CurrentHarvestYear))]
        public int HeaderYieldMinusOne => CurrentHarvestYear - 1;

        public static readonly ViewValueProperty<ObjectiveYieldCalculatorModule, bool> IsYieldHistoryEnoughProperty = new ViewValueProperty<ObjectiveYieldCalculatorModule, bool>(
            nameof(IsYieldHistoryEnough));

        public static readonly ViewValueProperty<ObjectiveYieldCalculatorModule, bool> HasSelectedMultipleFarmsProperty = new ViewValueProperty<ObjectiveYieldCalculatorModule, bool>(
            nameof(HasSelectedMultipleFarms));

        public bool IsYieldHistoryEnough
        {
            get => GetValue(IsYieldHistoryEnoughProperty);

            set => SetValue(IsYieldHistoryEnoughProperty, value);
        }

        public bool HasSelectedMultipleFarms
        {
            get => GetValue(HasSelectedMultipleFarmsProperty);

            set => SetValue(HasSelectedMultipleFarmsProperty, value);
        }

        /// <summary>
        /// The second footnote is shown only when the history is not sufficient, matching the
        /// double-asterisk marker appended to AverageComputedYieldString.
        /// </summary>
        [DependOn(nameof(IsYieldHistoryEnough))]
        public RightType SecondFootNoteMessageRightType
        {
            get
            {
                if (!IsYieldHistoryEnough)
                {
                    return RightType.ReadWrite;
                }

                return RightType.Invisible;
            }
        }

        /// <summary>
        /// With one farm or none selected, the welcoming message and reinitialize button appear
        /// read-only; with more than one farm they are hidden and the multiple-farm message takes
        /// their place.
        /// </summary>
        [DependOn(nameof(HasSelectedMultipleFarms))]
        public RightType WelcomingMessageAndReinitializeButtonRightType
        {
            get
            {
                if (!HasSelectedMultipleFarms)
                {
                    return RightType.ReadOnly;
                }

                return RightType.Invisible;
            }
        }

        /// <summary>
        /// Exact complement of WelcomingMessageAndReinitializeButtonRightType, so only one of the
        /// two welcoming messages is visible at a time.
        /// </summary>
        [DependOn(nameof(HasSelectedMultipleFarms))]
        public RightType WelcomingMessageMultipleFarmSelectedRightType
        {
            get
            {
                if (!HasSelectedMultipleFarms)
                {
                    return RightType.Invisible;
                }

                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Set by UpdateAverageYield from YieldHelper.ComputeAverageYield; null means no average is
        /// available and the display string is null too.
        /// </summary>
        public static readonly ViewValueProperty<ObjectiveYieldCalculatorModule, decimal?> AverageComputedYieldProperty = new ViewValueProperty<ObjectiveYieldCalculatorModule, decimal?>(
            nameof(AverageComputedYield));

        public decimal? AverageComputedYield
        {
            get => GetValue(AverageComputedYieldProperty);
            set => SetValue(AverageComputedYieldProperty, value);
        }

        [DependOn(nameof(AverageComputedYield))]
        [DependOn(nameof(IsYieldHistoryEnough))]
        public string AverageComputedYieldString
        {
            get
            {
                // Returns null when there is no average. Otherwise the value is rounded to two
                // places and suffixed with "*" when the history is sufficient or "**" when it is
                // not; for example an average of 7.5 with enough history reads "7.50 *".
                string averageComputedYieldString = null;
                if (AverageComputedYield.HasValue)
                {
                    decimal averageYield = Math.Round(Math.RoundKind.AwayFromZero, AverageComputedYield.Value, 2);
                    averageComputedYieldString = string.Format(CultureInfo.InvariantCulture, "{0} {1}" , averageYield.ToString("0.00", CultureInfo.InvariantCulture), IsYieldHistoryEnough?"*":"**");
                }

                return averageComputedYieldString;
            }
        }

        public static readonly ViewValueProperty<ObjectiveYieldCalculatorModule, string> ReferentialUnitProperty = new ViewValueProperty<ObjectiveYieldCalculatorModule, string>(nameof(ReferentialUnit));

        public string ReferentialUnit
        {
            get => GetValue(ReferentialUnitProperty);
            set => SetValue(ReferentialUnitProperty, value);
        }

        /// <summary>
        /// Holds the name of the one column showing the minimum yield used in the average
        /// ("MinusSix" to "MinusOne"), or null when no column is marked.
        /// </summary>
        public static readonly ViewValueProperty<ObjectiveYieldCalculatorModule, string> MinYieldToStrokethroughProperty = new ViewValueProperty<ObjectiveYieldCalculatorModule, string>(
            nameof(MinYieldToStrokethrough));

        public string MinYieldToStrokethrough
        {
            get => GetValue(MinYieldToStrokethroughProperty);
            set => SetValue(MinYieldToStrokethroughProperty, value);
        }

        /// <summary>
        /// Same as MinYieldToStrokethrough, but for the column holding the maximum yield.
        /// </summary>
        public static readonly ViewValueProperty<ObjectiveYieldCalculatorModule, string> MaxYieldToStrokethroughProperty = new ViewValueProperty<ObjectiveYieldCalculatorModule, string>(
            nameof(MaxYieldToStrokethrough));

        public string MaxYieldToStrokethrough
        {
            get => GetValue(MaxYieldToStrokethroughProperty);
            set => SetValue(MaxYieldToStrokethroughProperty, value);
        }

        /// <summary>
        /// ReadOnly when YieldRule counts the sixth-year-back value in the calculation and
        /// ReadWrite otherwise; the strokethrough updaters read this value to decide whether that
        /// column may be marked.
        /// </summary>
        public static readonly ViewValueProperty<ObjectiveYieldCalculatorModule, RightType> YieldMinusSixColumnRightTypeProperty = new ViewValueProperty<ObjectiveYieldCalculatorModule, RightType>(
            nameof(YieldMinusSixColumnRightType));

        public RightType YieldMinusSixColumnRightType
        {
            get => GetValue(YieldMinusSixColumnRightTypeProperty);
            set => SetValue(YieldMinusSixColumnRightTypeProperty, value);
        }

        /// <summary>
        /// Data provider for Unit.
        /// Used to refersh data, Applicative lists, fill in all fields from the id.
        /// </summary>
        public LookupUnitDataProvider LookupUnitDataProvider
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_lookupUnitDataProvider == null)
                {
                    _lookupUnitDataProvider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                }

                return _lookupUnitDataProvider;
            }
        }
        
        /// <summary>
        /// Data provider for Harvest Year.
        /// Used to refersh data, Applicative lists, fill in all fields from the id.
        /// </summary>
        public LookupHarvestYearDataProvider LookupHarvestYearDataProvider
        {
            get
            {
                if (_lookupHarvestYearDataProvider == null)
                {
                    _lookupHarvestYearDataProvider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
                }

                return _lookupHarvestYearDataProvider;
            }
        }
        
        /// <summary>
        /// Data provider for Crop.
        /// Used to refersh data, Applicative lists, fill in all fields from the id.
        /// </summary>
        public LookupCropDataProvider LookupCropDataProvider
        {
            get
            {
                if (_lookupCropDataProvider == null)
                {
                    // On first creation, if a crop is set, the crop is loaded once at complete
                    // level with picture information, so later GetEntity calls such as the one in
                    // CropName can use it. This reads _parameters, so it must not be reached
                    // before LoadData.
                    _lookupCropDataProvider = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);

                    if (_parameters.CropId != null)
                    {
                        _lookupCropDataProvider.GetEntities(new LookupCropFilter
                        {
                            IdsToLoad = new HashSet<Guid> { _parameters.CropId.Value },
                            LoadingLevel = LoadingLevel.Complete,
                            DataKinds = DataKinds.Reference,
                            CropInfoLevels = LookupCropInfoLevels.Picture,
                        }, out _);
                    }
                }

                return _lookupCropDataProvider;
            }
        }

        public static readonly ViewCommandProperty<ObjectiveYieldCalculatorModule> ReinitializeYieldHistoryCommandProperty = new ViewCommandProperty<ObjectiveYieldCalculatorModule>(
            nameof(ReinitializeYieldHistoryCommand), ReinitializeYieldHistoryCommandProperty_Execute);

        /// <summary>
        /// The static execute handler below forwards to the module instance carried by the event
        /// arguments.
        /// </summary>
        public ViewCommand ReinitializeYieldHistoryCommand => GetValue(ReinitializeYieldHistoryCommandProperty);

        private static void ReinitializeYieldHistoryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<ObjectiveYieldCalculatorModule> e)
        {
            e.EntityView.ReinitializeYieldHistory();
        }

        /// <summary>
        /// Not a property because won't match the entity update
        /// </summary>
        public string FarmName
        {
            get
            {
                // Resolved only when exactly one farm is selected; with several farms or none the
                // name stays null, and the multiple-farm message, which does not use it, is the
                // one shown.
                if (_farmName == null && _parameters.FarmIds != null && _parameters.FarmIds.Count == 1)
                {
                    _farmName = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description)
                        .GetEntity(_parameters.FarmIds.First()).Name;
                }

                return _farmName;
            }
        }
        
        /// <summary>
        /// Not a property because won't match the entity update
        /// </summary>
        public string CropName
        {
            get
            {
                // Resolved through the crop lookup, which on first use also preloads the crop.
                if (_cropName == null && _parameters.CropId != null)
                {
                    _cropName = LookupCropDataProvider.GetEntity(_parameters.CropId.Value).Name;
                }

                return _cropName;
            }
        }
        
        /// <summary>
        /// Both strings come from application resources; the first one is formatted with the crop
        /// name followed by the farm name, the second with the crop name only.
        /// </summary>
        public string WelcomingMessage => ApplicationResources.Instance.GetString("Core.Parcels.Plot.ObjectiveYieldCalculatorForm.WelcomingMessage", CropName, FarmName);
        public string WelcomingMessageMultipleFarmSelected => ApplicationResources.Instance.GetString("Core.Parcels.Plot.ObjectiveYieldCalculatorForm.WelcomingMessageMultipleFarmSelected", CropName);

        #endregion

        /// <summary>
        /// The module is opened read-only, and a handler is attached to the Changed event of each
        /// of the six yield properties, so editing any column refreshes the computed state.
        /// </summary>
        public ObjectiveYieldCalculatorModule() : base(
            UIModuleBaseOptions.ReadOnly)
        {
            PlotYieldHistoryView.YieldMinusSixProperty.Changed += PlotYieldProperty_Changed;
            PlotYieldHistoryView.YieldMinusFiveProperty.Changed += PlotYieldProperty_Changed;
            PlotYieldHistoryView.YieldMinusFourProperty.Changed += PlotYieldProperty_Changed;
            PlotYieldHistoryView.YieldMinusThreeProperty.Changed += PlotYieldProperty_Changed;
            PlotYieldHistoryView.YieldMinusTwoProperty.Changed += PlotYieldProperty_Changed;
            PlotYieldHistoryView.YieldMinusOneProperty.Changed += PlotYieldProperty_Changed;
        }

        private void PlotYieldProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotYieldHistory, PlotYieldHistoryView, decimal?> e)
        {
            // Sufficiency is recomputed before the average, so the footnote and the asterisk
            // marker reflect the same edit.
            UpdateIsYieldHistoryEnough();
            UpdateAverageYield();
        }

        public void LoadData(ParamObjectiveYieldCalculator param)
        {
            PlotYieldHistory plotYieldHistory = param.PlotYieldHistory;
            // Stored before anything else because the lookup providers and names used further down
            // read these parameters.
            _parameters = param;
            // Counts above one switch the screen to the multiple-farm welcoming message.
            HasSelectedMultipleFarms = param.FarmIds.Count > 1;

            // A fresh history is requested from the service in two cases: single selection whose
            // given history has nothing in it according to YieldHelper.HasHistory, or grouped
            // selection limited to one farm. A grouped selection spanning several farms keeps the
            // given history as it is. The call uses the crop id and the first farm id, so in these
            // cases a crop and at least one farm are required.
            if ((param.SelectionMode == SelectionMode.Single && !YieldHelper.HasHistory(plotYieldHistory)) ||
                (param.SelectionMode == SelectionMode.Grouped && !HasSelectedMultipleFarms))
            {
                BusinessResult<PlotYieldHistory> businessResult = ServiceProviderHelper<IInputPlotService>.Instance.InitializeYieldHistory(param.CropId.Value,
                                                                                                                               param.CurrentHarvestYearId,
                                                                                                                               param.FarmIds.First(),
                                                                                                                               param.YieldUnitId);
                // The business result is checked before its value replaces the given history.
                CheckBusinessResult(businessResult);
                plotYieldHistory = businessResult.Value;
            }

            // The unit symbol and harvest year are resolved before the history is loaded into the
            // list.
            UpdateReferentialUnit(param.YieldUnitId);
            UpdateCurrentHarvestYear(param.CurrentHarvestYearId);
            UpdateVisual(plotYieldHistory);
        }

        private void UpdateVisual(PlotYieldHistory plotYieldHistory)
        {
            // Any edit still in progress is cancelled before the list content is replaced.
            if (IsEditing)
            {
                CancelEdit();
            }

            // The list always holds exactly one history; the updaters below read it back through
            // CurrentItems.CurrentItem.
            CurrentEntities.LoadFrom(new List<PlotYieldHistory> { plotYieldHistory });

            UpdateIsYieldHistoryEnough();
            UpdateAverageYield();
        }

        private void UpdateAverageYield()
        {
            // Works on the entity being edited, so uncommitted values typed in the grid are taken
            // into account.
            PlotYieldHistory plotYieldHistory = CurrentItems.CurrentItem.UpdatingEntity;

            decimal? minYield;
            decimal? maxYield;
            AverageComputedYield = YieldHelper.ComputeAverageYield(plotYieldHistory, out minYield, out maxYield);
            // Both markers are cleared first, so when there is no min or max, or no column matches
            // it, the previous marking does not linger.
            MinYieldToStrokethrough = null;
            MaxYieldToStrokethrough = null;
            
            // Must be set before the strokethrough updaters run, because they read this right type
            // to decide whether the sixth-year-back column may be marked.
            YieldMinusSixColumnRightType = YieldRule.IsYieldMinusSixUsedForCalcul(plotYieldHistory) ? RightType.ReadOnly : RightType.ReadWrite;
            
            UpdateMinYieldToStrokethrough(plotYieldHistory, minYield);
            UpdateMaxYieldToStrokethrough(plotYieldHistory, maxYield);
        }

        private void UpdateMaxYieldToStrokethrough(PlotYieldHistory plotYieldHistory, decimal? maxYield)
        {
            // Columns are tested from oldest to most recent and the first one equal to the maximum
            // wins, so with ties only the oldest matching column is struck. The sixth-year-back
            // column is considered only when it is used in the calculation (ReadOnly). For
            // example, with maximum 9 found in both MinusFour and MinusOne, only "MinusFour" is
            // marked.
            if (maxYield != null)
            {
                if (YieldMinusSixColumnRightType == RightType.ReadOnly && plotYieldHistory.YieldMinusSix == maxYield)
                {
                    MaxYieldToStrokethrough = "MinusSix";
                }
                else if (plotYieldHistory.YieldMinusFive == maxYield)
                {
                    MaxYieldToStrokethrough = "MinusFive";
                }
                else if (plotYieldHistory.YieldMinusFour == maxYield)
                {
                    MaxYieldToStrokethrough = "MinusFour";
                }
                else if (plotYieldHistory.YieldMinusThree == maxYield)
                {
                    MaxYieldToStrokethrough = "MinusThree";
                }
                else if (plotYieldHistory.YieldMinusTwo == maxYield)
                {
                    MaxYieldToStrokethrough = "MinusTwo";
                }
                else if (plotYieldHistory.YieldMinusOne == maxYield)
                {
                    MaxYieldToStrokethrough = "MinusOne";
                }
            }
        }
        
        private void UpdateMinYieldToStrokethrough(PlotYieldHistory plotYieldHistory, decimal? minYield)
        {
            // Mirrors UpdateMaxYieldToStrokethrough: same order, the same first-match rule for
            // ties, and the same restriction on the sixth-year-back column.
            if (minYield != null)
            {
                if (YieldMinusSixColumnRightType == RightType.ReadOnly && plotYieldHistory.YieldMinusSix == minYield)
                {
                    MinYieldToStrokethrough = "MinusSix";
                }
                else if (plotYieldHistory.YieldMinusFive == minYield)
                {
                    MinYieldToStrokethrough = "MinusFive";
                }
                else if (plotYieldHistory.YieldMinusFour == minYield)
                {
                    MinYieldToStrokethrough = "MinusFour";
                }
                else if (plotYieldHistory.YieldMinusThree == minYield)
                {
                    MinYieldToStrokethrough = "MinusThree";
                }
                else if (plotYieldHistory.YieldMinusTwo == minYield)
                {
                    MinYieldToStrokethrough = "MinusTwo";
                }
                else if (plotYieldHistory.YieldMinusOne == minYield)
                {
                    MinYieldToStrokethrough = "MinusOne";
                }
            }
        }

        private void UpdateIsYieldHistoryEnough()
        {
            PlotYieldHistoryView plotYieldHistoryView = CurrentItems.CurrentItem;

            // Evaluated on the entity being edited, so the flag follows unsaved cell edits.
            IsYieldHistoryEnough = YieldRule.IsYieldHistoryEnough(plotYieldHistoryView.UpdatingEntity);
        }

        private void UpdateReferentialUnit(Guid yieldUnitId)
        {
            // Only the unit symbol is kept, for display next to the yields.
            ReferentialUnit = LookupUnitDataProvider.GetEntity(yieldUnitId).Symbol;
        }

        private void UpdateCurrentHarvestYear(Guid currentHarvestYearId)
        {
            // Setting the year refreshes all six column headers through their DependOn attributes.
            CurrentHarvestYear = LookupHarvestYearDataProvider.GetEntity(currentHarvestYearId).YearId;
        }

        private void ReinitializeYieldHistory()
        {
            // Discards whatever is currently shown and rebuilds the history from the service,
            // using the same crop, harvest year, first farm and unit as LoadData; the reload
            // cancels any edit in progress and recomputes the flags and average.
            BusinessResult<PlotYieldHistory> businessResult = ServiceProviderHelper<IInputPlotService>.Instance.InitializeYieldHistory(_parameters.CropId.Value,
                                                                                                                           _parameters.CurrentHarvestYearId,
                                                                                                                           _parameters.FarmIds.First(),
                                                                                                                           _parameters.YieldUnitId);
            CheckBusinessResult(businessResult);
            UpdateVisual(businessResult.Value);
        }
    }
}
