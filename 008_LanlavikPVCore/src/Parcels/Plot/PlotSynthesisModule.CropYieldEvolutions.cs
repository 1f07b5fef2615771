/*
 * Builds the crop figures for the plot synthesis cockpit: economic data per crop, treatment
 * frequency indicators, and yield evolution curves, each for the selected harvest year and, where
 * one exists, the previous one. LoadCropEconomicData calls the synthesis service once per year and
 * copies the previous year's surface, margin and yield onto the matching current-year crop.
 * AsyncLoadCropIFTData starts one background computation per year and joins them on the caller's
 * synchronization context. LoadCropYieldEvolutions, guarded by DoLoadCropYieldEvolutions, fills a
 * seven-year window per crop, converts every yield to a single unit and sets the chart's lower Y
 * bound. The map and selection members of IPVModule and IMapModule throw NotSupportedException
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Tfi;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Indicators module
    /// </summary>
    public partial class PlotSynthesisModule : UIItemModule<Common.Parcels.Plot.Synthesis.Cockpit, Synthesis.CockpitView>, IPVModule, IMapModule
    {
        #region Events
        /// <summary>
        /// Occurred when module data need to be refreshed
        /// </summary>
        public event EventHandler<ExecutedEventArgs> NeedDataActualized;

        /// <summary>
        /// Occurred when a modale show is required.
        /// </summary>
        public event EventHandler<ShowModaleEventArgs> ShowModale;

        /// <summary>
        /// Occurred when a modale show is required for focus on the map.
        /// </summary>
        public event EventHandler<EventArgs> MapFocus;

        /// <summary>
        /// Occurred when a modale show is required to realize a cut item.
        /// </summary>
        public event EventHandler<CutEventArgs> ShowCutModale;

        /// <summary>
        /// Occurred when a modale show is required to import raster.
        /// </summary>
        public event EventHandler<EventArgs> ShowImportRasterWizard;

        /// <summary>
        /// Occurred when theme settings change.
        /// </summary>
        public event EventHandler<InputMapSettingsNotifierEventArgs> UpdateMapSettings;

        /// <summary>
        /// Occurred when unit settings change.
        /// </summary>
        public event EventHandler<InputAttractionSettingsNotifierEventArgs> UpdateAttractionSettings;

        /// <summary>
        /// Occurred when a copyTo show is required.
        /// </summary>
        public event EventHandler<CopyToEventArgs> ShowCopyToModale;

        /// <summary>
        /// Occurred when data Refresh is required.
        /// </summary>
        public event EventHandler<NeedDataRefreshedEventArgs> NeedDataRefreshed;

        /// <summary>
        /// Occurred when map filter show is required.
        /// </summary>
        public event EventHandler<ShowMapFilterEventArgs> ShowMapFilter;

        /// <summary>
        /// Occurred when theme settings change.
        /// </summary>
        public event EventHandler<ThemeSettingsEventArgs> ShowThemeSettings;
        #endregion Events

        #region Methods

        /// <summary>
        /// Load economic data.
        /// </summary>
        /// <returns>List of CropEconomicItem</returns>
        private CropEconomicItemCollection LoadCropEconomicData()
        {
            var crops = new CropEconomicItemCollection();
            CropEconomicItemCollection previousCropEconomicItems = null;
            // Asks the harvest-year provider for the year before the filter's year; when no
            // earlier year exists, the id that comes back equals the current one, and the
            // comparison below uses that to skip the previous-year call.
            var prevHarvestYearId = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(_plotFilterForLoading.DefaultFilterSettings.HarvestYearId, NavigationMode.Previous, false);
            // True unless the user's right on function "143" is of type none; the same flag goes
            // to both service calls so the two years are computed the same way.
            var distributeCostIncomeThroughTheYears = !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143");
            if (!_plotFilterForLoading.DefaultFilterSettings.HarvestYearId.Equals(prevHarvestYearId))
            {
                var res = ServiceProviderHelper<IPlotSynthesisService>.Instance.ComputeEconomicData(_plotFilterForLoading, prevHarvestYearId, distributeCostIncomeThroughTheYears);
                // CheckBusinessResult runs before Value is read, so a failed result is handled
                // before any data is used.
                CheckBusinessResult(res);
                previousCropEconomicItems = res.Value;
            }

            var result = ServiceProviderHelper<IPlotSynthesisService>.Instance.ComputeEconomicData(_plotFilterForLoading, _plotFilterForLoading.DefaultFilterSettings.HarvestYearId, distributeCostIncomeThroughTheYears);
            CheckBusinessResult(result);
            var currentCropEconomicItems = result.Value;
            // Merging needs both years; if either service value is null, the current items keep
            // their own values and the Previous fields are left unset.
            if (previousCropEconomicItems != null && currentCropEconomicItems != null)
            {
                MergeCropEconomicData(previousCropEconomicItems, currentCropEconomicItems);
            }

            if (currentCropEconomicItems != null)
            {
                // Crops are listed by current-year quantity, largest first; the merge above has
                // already run, so sorting does not change which previous-year values each item
                // holds.
                crops.AddRange(currentCropEconomicItems.OrderByDescending(i => i.CurrentHarvestYearQuantity));
                foreach (var crop in crops)
                {
                    // An item with an empty crop id stands for the plots with no crop, and only
                    // its display name is replaced by a localized text.
                    if (crop.CropId.IsEqual(Guid.Empty))
                    {
                        crop.CropName = ApplicationResources.Instance.GetString(@"Core.Parcels.Plot.PlotSynthesisForm.NoCrop");
                    }
                }
            }

            return crops;
        }

        private static void MergeCropEconomicData(CropEconomicItemCollection ecoItemPrevYear, CropEconomicItemCollection ecoItemCurrYear)
        {
            // An empty list on either side leaves the current items unchanged; neither argument
            // may be null, because Any would throw, and the only caller checks this first.
            if (!ecoItemPrevYear.Any() || !ecoItemCurrYear.Any())
            {
                return;
            }

            foreach (var cei in ecoItemCurrYear)
            {
                // Crops are paired by id; a current-year crop with no match in the previous year
                // keeps its Previous fields untouched.
                var prevYear = ecoItemPrevYear.FirstOrDefault(i => i.CropId.IsEqual(cei.CropId));
                if (prevYear != null)
                {
                    // The previous quantity is the sum of the previous year's main and secondary
                    // surfaces, not its CurrentHarvestYearQuantity, so the two figures shown side
                    // by side come from different fields.
                    cei.PreviousHarvestYearQuantity = prevYear.CurrentHarvestYearMainSurface + prevYear.CurrentHarvestYearSecondarySurface;
                    cei.PreviousHarvestYearEconomicItemMargin = prevYear.CurrentHarvestYearEconomicItemMargin;
                    cei.PreviousHarvestYearRealizedYield = prevYear.CurrentHarvestYearRealizedYield;
                }
            }
        }

        private static void ComputeTFI(LookupHarvestYear harvestYear, List<Guid> farmIds)
        {
            // A new TFI helper is built for each call and given the service instance; only the
            // harvest year's Id and YearId are passed on, wrapped in a fresh HarvestYear.
            var helper = new Tfi.Helper()
            {
                ITfiManagerService = ServiceProviderHelper<ITfiManagerService>.Instance
            };
            helper.Compute(new Common.List.HarvestYear.HarvestYear() { Id = harvestYear.Id, YearId = harvestYear.YearId }, farmIds);
        }

        /// <summary>
        /// Load TF Indicator data.
        /// </summary>
        /// <returns>List of TFItem</returns>
        private Task<CropTFIBase> AsyncLoadCropIFTData(CropEconomicItemCollection cropEconomicItems)
        {
            // Given && binding tighter than ||, TFI is recomputed for an internal organism not in
            // external mobility mode, for any external organism, or for an individual; otherwise
            // stored TFIs are loaded without recomputing.
            var canExecute = false;
            if (FunctionManagerClientHelper.IsInternalOrganisme(FunctionManager.Instance) && OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.ExternalMobility || FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) || FunctionManagerClientHelper.IsIndividual())
            {
                canExecute = true;
            }

            // Fills the shared _plotFilterForLoading field itself, so the crop list built here
            // stays for later loads; the previous-year filter below is cloned after this step and
            // gets the same crop ids.
            if (_plotFilterForLoading.CropIds.IsNullOrEmpty())
            {
                _plotFilterForLoading.CropIds = cropEconomicItems.Where(i => !i.CropId.IsEqual(Guid.Empty)).Select(i => i.CropId).ToList();
            }

            // Captured before the tasks start, so this method must be called on a thread that has
            // a synchronization context; the continuations below run there, which lets
            // CheckBusinessResult and the result handling run on that context.
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // The current year's entity comes from DefaultFilter, while the TFI load below uses
            // _plotFilterForLoading; both are expected to name the same harvest year.
            var harvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(DefaultFilter.HarvestYearId);
            Task<BusinessResult<CropTFICollection>> tCurrTask = Task.Factory.StartNew(() =>
            {
                // Each background task first calls ChangeConfigWithCurrentConfigOfMainSingleton on
                // the service provider, before any service call made from that thread.
                ServiceProvider.Instance.ChangeConfigWithCurrentConfigOfMainSingleton();
                if (canExecute)
                {
                    ComputeTFI(harvestYear, DefaultFilter.FarmIds);
                }

                return ServiceProviderHelper<IPlotSynthesisService>.Instance.LoadCropTFIs(_plotFilterForLoading);
            }, TaskCreationOptions.LongRunning);

            var prevHarvestYearId = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(_plotFilterForLoading.DefaultFilterSettings.HarvestYearId, NavigationMode.Previous, false);
            // Same previous-year check as in LoadCropEconomicData: a second task runs only when an
            // earlier harvest year exists.
            if (!_plotFilterForLoading.DefaultFilterSettings.HarvestYearId.Equals(prevHarvestYearId))
            {
                // The clone keeps the crop ids and other settings and changes only the harvest
                // year, so the previous-year load does not touch the shared filter.
                var filterPrevHarvestYear = (PlotFilter)_plotFilterForLoading.Clone();
                filterPrevHarvestYear.DefaultFilterSettings.HarvestYearId = prevHarvestYearId;
                var previousHarvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(prevHarvestYearId);
                var tPrevTask = Task.Factory.StartNew(() =>
                {
                    ServiceProvider.Instance.ChangeConfigWithCurrentConfigOfMainSingleton();
                    if (canExecute)
                    {
                        ComputeTFI(previousHarvestYear, DefaultFilter.FarmIds);
                    }

                    return ServiceProviderHelper<IPlotSynthesisService>.Instance.LoadCropTFIs(filterPrevHarvestYear);
                }, TaskCreationOptions.LongRunning);
                // Task.WhenAll returns results in argument order, so index 0 is always the current
                // year and index 1 the previous one; if either task faulted, reading t.Result
                // throws an AggregateException in the continuation.
                return Task.WhenAll(tCurrTask, tPrevTask).ContinueWith(t =>
                {
                    foreach (var bResult in t.Result)
                    {
                        CheckBusinessResult(bResult);
                    }

                    var result = new CropTFIBase { Current = t.Result[0].Value };
                    // Always true in this branch because two tasks were joined.
                    if (t.Result.Length == 2)
                    {
                        result.Previous = t.Result[1].Value;
                    }

                    return result;
                }, scheduler);
            }

            // Only the current-year task is joined here, so Result has one entry and Previous
            // stays null.
            return Task.WhenAll(tCurrTask).ContinueWith(t =>
            {
                foreach (var bResult in t.Result)
                {
                    CheckBusinessResult(bResult);
                }

                var result = new CropTFIBase { Current = t.Result[0].Value };
                if (t.Result.Length == 2)
                {
                    result.Previous = t.Result[1].Value;
                }

                return result;
            }, scheduler);
        }

        private static PlotFilter ClonePlotFilterForLoading(PlotFilter plotFilter)
        {
            // Works on a clone so the caller's filter keeps its settings; trace and undersown
            // plots are always excluded from loading.
            var plotFilterForLoading = (PlotFilter)plotFilter.Clone();
            plotFilterForLoading.PlotFilterSettings.IsTraceVisible = 0;
            plotFilterForLoading.PlotFilterSettings.IsUndersownPlotVisible = 0;

            // When both main and secondary plots are hidden, both are turned back on, so the load
            // covers every plot rather than none.
            if (plotFilterForLoading.PlotFilterSettings.IsMainPlotVisible == 0 && plotFilterForLoading.PlotFilterSettings.IsSecondaryPlotVisible == 0)
            {
                // not supported yet for those filters
                plotFilterForLoading.PlotFilterSettings.IsMainPlotVisible = 1;
                plotFilterForLoading.PlotFilterSettings.IsSecondaryPlotVisible = 1;
            }

            return plotFilterForLoading;
        }

        /// <summary>
        /// Load CropYieldEvolutions
        /// </summary>
        /// <returns>Return true if load crop yield evolutions is done</returns>
        public bool LoadCropYieldEvolutions()
        {
            // The flag makes repeated calls cheap: false means the evolutions are already loaded,
            // and the flag is cleared at the end of every full run, whether or not units were
            // mixed.
            if (!DoLoadCropYieldEvolutions)
            {
                return false;
            }

            // Uses the PlotFilter property, not _plotFilterForLoading, and clones it so that
            // filling the crop ids below does not change it.
            var plotFilterForLoading = (PlotFilter)PlotFilter.Clone();

            if (plotFilterForLoading.CropIds.IsNullOrEmpty())
            {
                // Without an explicit crop selection, every crop from the loaded economic data
                // except the no-crop entry is used, so the economic data must be loaded before
                // this method runs.
                plotFilterForLoading.CropIds = CurrentEntity.CropEconomic.CropEconomicItems.Where(i => i.CropId != Guid.Empty).Select(i => i.CropId).ToList();
            }

            // Load crop yield evolutions if necessary
            CropYieldEvolutionCollection cropYieldEvolutionCollection;
            // No service call is made when there are no crop ids; an empty collection takes its
            // place and then gets the placeholder below.
            if (plotFilterForLoading.CropIds.Any())
            {
                var sr = ServiceProviderHelper<IPlotSynthesisService>.Instance.LoadCropYieldEvolutions(plotFilterForLoading);
                CheckBusinessResult(sr);
                cropYieldEvolutionCollection = sr.Value;
            }
            else
            {
                cropYieldEvolutionCollection = new CropYieldEvolutionCollection();
            }

            // GetEntity must find the filter's harvest year, because its YearId is read directly;
            // yearId is the last year of the seven-year window.
            var yearId = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(plotFilterForLoading.DefaultFilterSettings.HarvestYearId).YearId;

            // -Add crop yield evolution item with no crop yield if no result, to have empty graph
            if (!cropYieldEvolutionCollection.Any())
            {
                cropYieldEvolutionCollection.Add(new CropYieldEvolution
                {
                    CropYields = new CropYieldCollection
                    {
                        new CropYield
                        {
                            // Fresh ids make the placeholder match no real crop, so the
                            // name-and-colour update later leaves it unnamed; its NaN yield is
                            // neither converted nor counted in the axis minimum.
                            CropId = Guid.NewGuid(),
                            HarvestYearYearId = yearId,
                            RealizedYield = double.NaN,
                            RealizedYieldUnitId = Guid.NewGuid()
                        }
                    }
                });
            }

            // - Retrieve the higher unit
            var highestUnitConversion = GetHighestCropYieldUnit(cropYieldEvolutionCollection);

            // A result of 0 means the units are of different kinds, or no unit was checked; the
            // collection is then not stored on CurrentItem and IsMixedCropUnitKind tells the view.
            if (highestUnitConversion.Equals(0))
            {
                // no unit conversion for crop yield evolutions, because mixed unit kind.
                IsMixedCropUnitKind = true;
            }
            else
            {
                // Complete HarvestYear for crop yield evolutions
                // - Go back from currentHarvestYear to previousHarvestYear - 6
                // - For each crop yield evolutions
                // - - comput max/min value
                // - - Search crop yielde by HarvestYear
                // - - - Add if not exist
                // - - - Convert crop yield value x unit conversion if crop yield value is not null
                CompleteHarvestYearCropYield(cropYieldEvolutionCollection, yearId, highestUnitConversion);

                // SetValueWithoutEdit stores the collection on the view; this must come before
                // UpdateCropYieldEvolutionsNameAndColor, which reads it back from CurrentItem.
                CurrentItem.CropEconomic.SetValueWithoutEdit(Synthesis.CropEconomicView.CropYieldEvolutionsProperty, cropYieldEvolutionCollection);

                // Update crop yield evolution name and color
                UpdateCropYieldEvolutionsNameAndColor();
                IsMixedCropUnitKind = false;
            }

            DoLoadCropYieldEvolutions = false;
            return true;
        }

        private void CompleteHarvestYearCropYield(CropYieldEvolutionCollection cropYieldEvolutionCollection, int yearId, decimal yieldUnitConversion)
        {
            double? maxValue = null;
            double? minValue = null;
            foreach (var cropYieldEvolution in cropYieldEvolutionCollection)
            {
                // The first yield's crop id stands for the whole evolution, so every evolution
                // needs at least one yield; the service result and the placeholder both provide
                // one.
                var cropId = cropYieldEvolution.CropYields[0].CropId;
                // decreaseYearId counts from 6 to 0, so the years yearId-6 through yearId are
                // visited oldest first; with yearId 2020 that is 2014 to 2020.
                for (var decreaseYearId = 6; decreaseYearId >= 0; decreaseYearId--)
                {
                    var cropYieldItem = cropYieldEvolution.CropYields.Find(item => item.HarvestYearYearId == yearId - decreaseYearId);
                    if (cropYieldItem == null)
                    {
                        cropYieldItem = new CropYield
                        {
                            CropId = cropId,
                            HarvestYearYearId = yearId - decreaseYearId,
                            RealizedYield = double.NaN
                        };
                        // A missing year goes into slot 6 - decreaseYearId: year yearId-6 into
                        // slot 0 and yearId into slot 6, so the window builds up in year order
                        // from the start of the list.
                        cropYieldEvolution.CropYields.Insert(System.Math.Abs(6 - decreaseYearId), cropYieldItem);
                    }
                    else if (!double.IsNaN(cropYieldItem.RealizedYield))
                    {
                        // Yields are divided by the highest conversion found; for example 7000
                        // with a conversion of 100 becomes 70. Filled-in years keep NaN and are
                        // skipped.
                        cropYieldItem.RealizedYield = cropYieldItem.RealizedYield / (double)yieldUnitConversion;
                        // A surface conversion of 10000 is taken as the hectare the service
                        // figures are based on; any other value rescales, so 70 with a conversion
                        // of 100 becomes 70 / 10000 * 100 = 0.7.
                        if (PlotSurfaceUnit.Conversion != 10000)
                        {
                            // CropYieldEvolutions calculated with surface in ha
                            cropYieldItem.RealizedYield = cropYieldItem.RealizedYield / 10000 * (double)PlotSurfaceUnit.Conversion;
                        }

                        // Math.Min keeps the smallest converted yield across all crops and years
                        // in maxValue, and the Y-axis minimum below is derived from that value.
                        if (maxValue.HasValue)
                        {
                            maxValue = Math.Min(maxValue.Value, cropYieldItem.RealizedYield);
                            minValue = Math.Max(minValue.Value, cropYieldItem.RealizedYield);
                        }
                        else
                        {
                            maxValue = cropYieldItem.RealizedYield;
                            minValue = cropYieldItem.RealizedYield;
                        }
                    }
                }
            }

            if (maxValue != null)
            {
                // The bound sits 5% below the smallest yield, rounded to a whole number away from
                // zero and then lowered to a multiple of 10: 73.4 gives 69.73, which rounds to 70
                // and stays 70; 85 gives 80.75, which rounds to 81 and becomes 80.
                var axisY = Math.Round(Math.RoundKind.AwayFromZero, maxValue.Value * 0.95, 0);
                CropYieldAxesYMin = axisY - axisY % 10;
            }
            else
            {
                // With no real yield in any evolution, for example only the placeholder, the axis
                // starts at 0.
                CropYieldAxesYMin = 0;
            }
        }

        private decimal GetHighestCropYieldUnit(CropYieldEvolutionCollection cropYieldEvolutionCollection)
        {
            // A set, so each distinct unit is looked up once; its order decides which unit is
            // checked first when kinds differ.
            var cropYieldUnitIds = new HashSet<Guid>();

            foreach (var cropYieldEvolution in cropYieldEvolutionCollection)
            {
                foreach (var cropYield in cropYieldEvolution.CropYields)
                {
                    cropYieldUnitIds.Add(cropYield.RealizedYieldUnitId);
                }
            }

            // All is only the starting value, so the first unit never fails the kind check; after
            // it, unitKinds holds the previous unit's kind.
            var unitKinds = UnitKinds.All;
            var highestUnitConversion = 0m;
            LookupUnit assignedCropYieldUnit = null;
            foreach (var cropYieldUnitId in cropYieldUnitIds)
            {
                var conversionUnit = LookupUnitDataProvider.GetEntity(cropYieldUnitId);
                if (conversionUnit == null)
                {
                    // A unit id that the provider can't resolve stops the scan and returns 1, so
                    // yields are left unscaled and no unit name or symbol is shown.
                    highestUnitConversion = 1;
                    assignedCropYieldUnit = null;
                    break;
                }

                if (conversionUnit.UnitKinds != unitKinds && unitKinds != UnitKinds.All)
                {
                    // Two units of different kinds cannot share one scale, so the scan stops with
                    // 0, which LoadCropYieldEvolutions treats as mixed units.
                    highestUnitConversion = 0;
                    assignedCropYieldUnit = null;
                    break;
                }

                unitKinds = conversionUnit.UnitKinds;
                // Among units of one kind the one with the largest Conversion wins; its name and
                // symbol become the chart's unit labels.
                if (conversionUnit.Conversion > highestUnitConversion)
                {
                    highestUnitConversion = conversionUnit.Conversion;
                    assignedCropYieldUnit = conversionUnit;
                }
            }

            if (assignedCropYieldUnit != null)
            {
                CropYieldUnitName = assignedCropYieldUnit.Name;
                CropYieldUnitSymbol = assignedCropYieldUnit.Symbol;
            }
            else
            {
                CropYieldUnitName = null;
                CropYieldUnitSymbol = null;
            }

            // An empty collection skips the loop and returns 0, which the caller treats as mixed
            // units.
            return highestUnitConversion;
        }

        /// <summary>
        /// Update crop yield evolutions name and color
        /// </summary>
        private void UpdateCropYieldEvolutionsNameAndColor()
        {
            // Nothing is stored when units were mixed or before the first load, so this may be
            // null.
            if (CurrentItem.CropEconomic.CropYieldEvolutions == null)
            {
                return;
            }

            foreach (var cropYieldEvolution in CurrentItem.CropEconomic.CropYieldEvolutions)
            {
                var cropId = cropYieldEvolution.CropYields[0].CropId;
                // An evolution whose crop has no matching economic item, such as the placeholder,
                // keeps its existing name and colour.
                CropEconomicItem cropEconomicItem = CurrentEntity.CropEconomic.CropEconomicItems.Find(item => item.CropId.IsEqual(cropId));
                if (cropEconomicItem != null)
                {
                    cropYieldEvolution.CropName = cropEconomicItem.CropName;
                    cropYieldEvolution.CropColor = cropEconomicItem.CropColor;
                }
            }
        }

        /// <summary>
        /// Get the selected identifiers
        /// </summary>
        /// <returns>The selected identifiers</returns>
        public List<Guid> GetSelectedIds()
        {
            // Selection by id is not offered by this module; callers through IPVModule must not
            // call it.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the selected concept
        /// </summary>
        /// <returns>The selected concept</returns>
        public Common.Concept GetSelectedConcept()
        {
            // Same as GetSelectedIds: this module has no selected concept to return.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Initialize Data Total for all groups
        /// </summary>
        public void InitGroupDataTotals()
        {
            // Group totals do not apply to this module; calling this throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clear data totals
        /// </summary>
        public void ClearDataTotal()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Save module
        /// </summary>
        /// <param name="suppressValidateMap">Is Map validate</param>
        /// <returns>Is module saved</returns>
        public bool Save(bool suppressValidateMap)
        {
            // The synthesis module has nothing to save, so Save always throws whatever
            // suppressValidateMap is.
            throw new NotSupportedException();
        }

        #region IMapModule Members

        /// <summary>
        /// Get list of IMapObjectView
        /// </summary>
        /// <param name="mapObjectIds">List of MapObject Guid</param>
        /// <returns>Returns a list of MapOject</returns>
        public IEnumerable<IMapObjectView> GetIMapObjectViews(IEnumerable<Guid> mapObjectIds)
        {
            // Every IMapModule member in this region throws NotSupportedException, so map code
            // must not treat this module as a map source.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the current selected IMapObjectView
        /// </summary>
        /// <returns>Return current IMapObjectView</returns>
        public IMapObjectView GetCurrentMapObjectView()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// RefreshMap
        /// </summary>
        /// <param name="sheets">List of LookupSheet</param>
        public void RefreshMap(IEnumerable<LookupSheet> sheets)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Refresh map aspects
        /// </summary>
        /// <param name="mapObjectIds">List of MapObject Guid</param>
        public void RefreshMapAspects(List<Guid> mapObjectIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reposition the map at the module level
        /// </summary>
        /// <param name="repositioning">Is map repositioning</param>
        public void InitializeMapPosition(bool repositioning)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Init the module MapEngine
        /// </summary>
        /// <param name="mapEngine">MapEngine</param>
        public void InitializeMap(PVMapEngine mapEngine)
        {
            // Since this throws, no map engine should be attached to this module.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Delete all selected items
        /// </summary>
        /// <returns></returns>
        public bool DeleteSelectedItems()
        {
            // Deletion through the map is not offered here.
            throw new NotSupportedException();
        }
        #endregion IMapModule Members
        #endregion Methods
    }
}
