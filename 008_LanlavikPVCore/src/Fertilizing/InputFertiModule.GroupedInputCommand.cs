/*
 * Opens the grouped-input dialog for the editable selected plots, applies its outcome back to the
 * main module and also builds the grassland yield calculator input.
 * GroupedInputCommandProperty_Execute builds the form through GetGroupedForm and shows it modally.
 * ExecuteGroupedInput then acts only when the dialog returns OK: it computes actions, clears
 * invalid pulse rate ids, computes and saves the plots, and refreshes their views. In every case
 * it copies the tab index back, resyncs the current description and updates map labels. Timing
 * metrics are recorded for opening and, on OK only, for saving.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock;
using Lanlavik.PV.Core.Fertilizing.FertiCeiling;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Class for changing module.
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, InputFerti.FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, InputFerti.FertiPlotView>
    {

        #region ArgumentCalcultor

        /// <summary>
        /// Input parameters in FertiAdviceEventArgs field
        /// </summary>
        /// <param name="parameters">Parameters entered: harvested corn, corn area, harvested feed, feed area, area meadow, harvested hay</param>
        /// <returns>FertiAdviceEventArgs with previous parameteters</returns>
        internal FertiAdviceEventArgs InitializeArgumentGrasslandYieldCalculator(FertiGrasslandYieldParameters parameters)
        {

            // Starts from the module's current advice, so the pasture values below are written
            // onto that advice object and returned with it.
            FertiAdviceEventArgs args = new FertiAdviceEventArgs { Advice = this.CurrentAdvice};

            // Corn surface is taken as entered; the average yield below is derived from it.
            args.Advice.FertiAdvice.Pasture.FeedCornSurface = parameters.FeedCornArea;

            // Average yield is quantity divided by area, for example 120 over 10 gives 12; a zero
            // area yields 0 instead of a division by zero.
            args.Advice.FertiAdvice.Pasture.AverageYieldCorn = parameters.FeedCornArea != 0 ? parameters.FeedCornObjectiveQuantity / parameters.FeedCornArea : 0;

            // Sorts the caller's list in place by crop name, ignoring case under the current
            // culture, so the stored order is alphabetical.
            parameters.OtherFeeds.Sort((of1, of2) => string.Compare(of1.CropName, of2.CropName, StringComparison.CurrentCultureIgnoreCase));

            args.Advice.FertiAdvice.Pasture.OtherFeeds = parameters.OtherFeeds;

            // The total surface is stored on the pasture and also kept locally as the divisor for
            // the weighted average.
            decimal totalOtherFeedsSurfaces = args.Advice.FertiAdvice.Pasture.OtherFeedsSurface = parameters.OtherFeeds.Sum(of => of.Surface);

            // Surface-weighted average: feeds with (surface 2, yield 10) and (surface 3, yield 5)
            // give (20 + 15) / 5 = 7; zero total surface gives 0.
            args.Advice.FertiAdvice.Pasture.AverageYieldOtherFeeds = totalOtherFeedsSurfaces != 0 ? parameters.OtherFeeds.Sum(of => of.AverageYield * of.Surface) / totalOtherFeedsSurfaces : 0;
         

            args.Advice.FertiAdvice.Pasture.GrasslandSurface = parameters.MeadowArea;
            // Same quantity-over-area rule as for corn, with 0 when the meadow area is zero.
            args.Advice.FertiAdvice.Pasture.InputPastureAverageYieldValue = parameters.MeadowArea != 0 ? parameters.MeadowObjectiveQuantity / parameters.MeadowArea : 0;

            // The livestock amount is computed only when none is set yet, so an existing non-zero
            // value is kept.
            if (args.Advice.FertiAdvice.Pasture.UGBAmount == 0)
            {
                var businessResult = GetUGBAmount();
                // On a failed result the amount stays 0; CheckBusinessResult decides whether the
                // computed value is applied.
                if (CheckBusinessResult(businessResult))
                {
                    args.Advice.FertiAdvice.Pasture.UGBAmount = businessResult.Value;
                }
            }
            // Calculator settings are attached so the caller receives parameters and settings in
            // one object.
            args.Settings = SettingsManager.GetSettings<Common.Settings.GrasslandYieldCalculatorSettings>();
            return args;
        }

        /// <summary>
        /// Sums livestock units over the offline average livestock entries, each weighted by
        /// quantity and attendance time. Any failure or empty data returns 0 with the merged
        /// messages.
        /// </summary>
        internal BusinessResult<decimal> GetUGBAmount()
        {
            var result = new BusinessResult<decimal>();
            result.Value = 0;

            // Reuses the default filter settings of the plot filter so the livestock data matches
            // the plots' context.
            var filter = new AverageLivestockFilter
            {
                DefaultFilterSettings = FertiPlotFilter.DefaultFilterSettings,
                AverageLivestockInfoLevel = AverageLivestockInfoLevel.ElementOffline
            };

            var averageLivestocksResult = this.InstanceOf<IInputAverageLivestockService>().LoadAverageLivestocks(filter);
            result.Merge(averageLivestocksResult);

            // A failed load, a null value or no livestock entries ends here with Value still 0.
            if (!averageLivestocksResult.IsSuccess || averageLivestocksResult.Value == null || averageLivestocksResult.Value.AverageLivestocks.IsNullOrEmpty())
            {
                return result;
            }

            // Loads only the animal categories referenced by the livestock entries, in one call.
            AnimalCategoryCollection categories = this.InstanceOf<IInputAnimalCategoryService>().LoadAnimalCategories(false, LoadingLevel.Element, averageLivestocksResult.Value.AverageLivestocks.Select(item => item.AnimalCategoryId).ToList(), out BusinessResult loadBusinessResult);

            result.Merge(loadBusinessResult);

            // A failed category load also returns 0, since no unit could be matched.
            if (!loadBusinessResult.IsSuccess)
            {
                return result;
            }

            foreach (var category in averageLivestocksResult.Value.AverageLivestocks)
            {
                // Each AnimalCategoryId is expected to be among the loaded categories, because
                // First throws when no match exists; a null LivestockUnit counts as 0.
                decimal? maxUnit = categories.Where(item => item.Id == category.AnimalCategoryId).Select(item => item.LivestockUnit).First();
                if (maxUnit == null)
                {
                    maxUnit = 0;
                }

                // For example a unit of 0.8 with quantity 50 and AttendanceTime 12 adds 0.8 × 50 ×
                // 1 = 40 to the total.
                result.Value += maxUnit.Value * category.Quantity * (category.AttendanceTime / 12);
            }

            return result;
        }
        /// <summary>
        /// Conversion of the op of the PlotFolder in THD/ha
        /// </summary>
        /// <param name="yield">Yield op of the PV</param>
        /// <param name="unitId">Unit identifier of the PV</param>
        /// <returns>Yield op in THD/ha</returns>
        private decimal ConvertUnitFolderObjectYieldToCalculate(decimal yield, Guid unitId)
        {
            LookupUnit unit = LookupUnitDataProvider.GetEntity(unitId);
            // Multiplies by the unit's conversion factor and divides by 1000; with conversion 1, a
            // yield of 8000 becomes 8.
            return yield * unit.Conversion / 1000;
        }

        private decimal ConvertComputedObjectYieldToUnitFolder(decimal value, InputFerti.FertiPlotView fertiPlotView)
        {
            // Reverses ConvertUnitFolderObjectYieldToCalculate: multiply by 1000, then divide by
            // the conversion, so 8 with conversion 1 gives back 8000.
            value = value * 1000;
            // The plot's YieldUnitId must have a value here; .Value throws on null.
            LookupUnit unit = LookupUnitDataProvider.GetEntity(fertiPlotView.FertiPlotDescription.YieldUnitId.Value);
            return value / unit.Conversion;
        }

        #endregion

        #region Command

        /// <summary>
        /// Get ...Information Command
        /// </summary>
        public ViewCommand GetIrrigatedInfoCommand
        {
            get
            {
                // The command instance comes from its registered property, which wires it to the
                // static handler below.
                return GetValue(GetIrrigatedInfoCommandProperty);
            }
        }

        /// <summary>
        /// Get ...Information Property
        /// </summary>
        private static void GetIrrigatedInfoCommandProperty_Executed(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // Only shows a localized information text with an OK button; no module state changes.
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.IrrigationInfo"), MessageBoxButton.OK);
        }

        /// <summary>
        /// Grouped Input Command
        /// </summary>
        public ViewCommand GroupedInputCommand
        {
            get
            {
                return GetValue(GroupedInputCommandProperty);
            }
        }

        /// <summary>
        /// Grouped Input Command Execute
        /// </summary>
        private static void GroupedInputCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            InputFertiModule module = e.EntityView;

            // Without a module or a selection the command does nothing and no dialog opens.
            if (module?.CurrentItems?.SelectedItems == null)
            {
                return;
            }

            // Measures only the time to prepare the form, stopped before the dialog is shown.
            var stopwatch = Stopwatch.StartNew();

            // Read-only items are excluded, so only plots the user may edit enter the grouped
            // form.
            FertiPlotCollection fertiPlots = new FertiPlotCollection(module.CurrentItems.SelectedItems
                                                                        .Where(item => item.IsReadOnly == false)
                                                                        .Select(item => item.Entity));

            // When every selected item is read-only, no form is built and no metric is tracked.
            if (fertiPlots.IsNullOrEmpty())
            {
                return;
            }

            GroupedInputFertiForm groupedInputFertiForm = GetGroupedForm(module, fertiPlots);

            stopwatch.Stop();
            // Records how long opening the grouped form took, in seconds.
            Lanlavik.Diagnostics.Trace.TrackMetric("Fumure_SG_Ouverture", stopwatch.Elapsed.TotalSeconds);

            // ShowDialog blocks until the user closes the form; its result decides in
            // ExecuteGroupedInput whether anything is saved.
            InputFertiModule.ExecuteGroupedInput(fertiPlots, module, groupedInputFertiForm.Module, groupedInputFertiForm.ShowDialog());

            // Runs after the dialog whatever its result, so the default-save and closed
            // notification also follow a cancel.
            module.Manager.SaveExecutedDefault(e);
            module.OnClosedGroupedInputDialogBox();
        }

        /// <summary>
        /// Execute grouped input
        /// </summary>
        /// <param name="fertiPlots">fertiPlots</param>
        /// <param name="module">module</param>
        /// <param name="groupedModule">module of the displayed FertiForm</param>
        /// <param name="dialogResult">dialogResult</param>
        internal static void ExecuteGroupedInput(FertiPlotCollection fertiPlots, InputFertiModule module, InputFertiModule groupedModule, DialogResult dialogResult)
        {
            // Stays null unless the OK branch runs, which also decides whether the save metric is
            // tracked below.
            int? groupedPlotModifiedCount = null;

            var stopwatch = Stopwatch.StartNew();

            // Any other dialog result skips computing and saving, but the tab, description and map
            // resync below still happen.
            if (dialogResult == DialogResult.OK)
            {
                BusinessResult businessResult = new BusinessResult();

                // Actions are recomputed only when the grouped module reports it is needed, and
                // before the plots are computed so those use the updated actions.
                if (groupedModule.IsActionComputeNeeded())
                {
                    businessResult.Merge(ComputeGroupedFertiPlotsActions(groupedModule));
                }

                // Only grouped plots carrying a non-empty pulse rate id are checked; invalid ones
                // are cleared before computing so the saved values exclude them.
                ResetGBRETSecondaryCropPulseCropRateId(groupedModule.GroupedFertiPlots.Where(item => GuidHelper.IsNullOrEmpty(item.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId) == false), module.CurrentItems);

                // Messages from every step are merged into one result and checked once after
                // lookups are reinitialized.
                businessResult.Merge(ComputeGroupedFertiPlots(fertiPlots, module, groupedModule));
                businessResult.Merge(module.InitializeFertiLookups(groupedModule.GroupedFertiPlots));
                module.CheckBusinessResult(businessResult);
                // Views are refreshed after the compute and save steps so they show the recomputed
                // values.
                groupedPlotModifiedCount = RefreshAfterGroupedInput(module, groupedModule);
            }

            //Retour sur la page d'origine            
            module.CurrentTabControlIndex = groupedModule.CurrentTabControlIndex;

            // Resyncs the method data to the current item's description, or null when there is no
            // current item.
            module._methodDataIdentifier.CurrentFertiPlotDescription = module.CurrentItems.CurrentItem?.Entity.FertiPlotDescription;

            //Synchronise le Diag map avec les cartes à droite
            if (module.IsMapMode && module.MapEngine != null)
            {
                // Only items visible in the master list get their map labels updated.
                module.UpdateDiagMapLabels(module.CurrentItems.Where(item => item.IsVisibleInMaster));
            }

            // The elapsed time covers computing, saving and refreshing, tagged with the grouped
            // plot count.
            if (groupedPlotModifiedCount != null)
            {
                stopwatch.Stop();
                TraceMetricParameters parameters = new TraceMetricParameters();
                parameters.SetProperty("NombreParcellesFumure", groupedPlotModifiedCount.Value.ToString(CultureInfo.InvariantCulture));
                Lanlavik.Diagnostics.Trace.TrackMetric("Fumure_SG_Enregistrement", stopwatch.Elapsed.TotalSeconds, parameters);
            }
        }


        /// <summary>
        /// Refresh all fertilized parcels after grouped input
        /// </summary>
        private static int? RefreshAfterGroupedInput(InputFertiModule module, InputFertiModule groupedModule)
        {
            // Ids are taken from the grouped module because those are the plots computed and saved
            // by the grouped input.
            var groupedFertiPlotIds = groupedModule.GroupedFertiPlots.Select(item => item.Id).ToList();

            foreach (var plotView in module.CurrentItems.Where(item => groupedFertiPlotIds.Contains(item.Entity.Id)))
            {
                // Each pending edit is ended before Refresh so the bound views reload the computed
                // nutrient, rainfall and organic product values.
                plotView.EndEdit();

                plotView.PreviousInputDescription.PreviousInputFertilizers.EndEdit();
                plotView.PreviousInputDescription.PreviousInputFertilizers.Refresh();

                plotView.FertiPlotDescription.FertiPlotNResult.EndEdit();
                plotView.FertiPlotDescription.FertiPlotNResult.Refresh();
                plotView.FertiPlotDescription.FertiPlotPResult.EndEdit();
                plotView.FertiPlotDescription.FertiPlotPResult.Refresh();
                plotView.FertiPlotDescription.FertiPlotKResult.EndEdit();
                plotView.FertiPlotDescription.FertiPlotKResult.Refresh();
                plotView.FertiPlotDescription.FertiPlotMGResult.EndEdit();
                plotView.FertiPlotDescription.FertiPlotMGResult.Refresh();
                plotView.FertiPlotDescription.FertiPlotSResult.EndEdit();
                plotView.FertiPlotDescription.FertiPlotSResult.Refresh();
                plotView.FertiPlotDescription.FertiPlotCaOResult.EndEdit();
                plotView.FertiPlotDescription.FertiPlotCaOResult.Refresh();

                //Actions (interculture / CIPAN / Prairie temporaires / Eau - Pluviométrie)
                plotView.FertiPlotDescription.FertiPlotPluvio.EndEdit();
                plotView.FertiPlotDescription.FertiPlotPluvio.Refresh();

                //Engrais organiques
                plotView.OADDescription.EndEdit();
                plotView.OADDescription.Refresh();

                plotView.Refresh();
            }

            // Returns the number of grouped plots, not the number of matching views refreshed.
            return groupedFertiPlotIds.Count;
        }


        /// <summary>
        /// Compute parcel from grouped input
        /// </summary>
        /// <param name="fertiPlots">fertiPlots</param>
        /// <param name="module">module</param>
        private static BusinessResult ComputeGroupedFertiPlots(FertiPlotCollection fertiPlots, InputFertiModule module, InputFertiModule groupedModule)
        {
            BusinessResult businessResult = new BusinessResult();

            // Deferred query; it is re-evaluated each time GetOtherFertiPlotsToCalc enumerates it.
            IEnumerable<FertiPlot> currentFertiPlots = module.CurrentItems.Select(fp => fp.Entity);

            FertiPlotCollection fertiPlotOtherToCalc = new FertiPlotCollection();
            foreach (FertiPlot groupedFertiPlot in groupedModule.GroupedFertiPlots)
            {
                // Each grouped plot is computed, saved and updated in the module one at a time.
                module.CalcAndSaveAndUpdate(true, groupedFertiPlot, PVPlotKinds.Undefined);

                // Only a crop change makes other plots need recalculation; those are gathered and
                // handled afterwards in blocks.
                if (groupedModule.FertiPlotIdsWithCropChanged.Contains(groupedFertiPlot.Id))
                {
                    fertiPlotOtherToCalc.AddRange(GetOtherFertiPlotsToCalc(groupedFertiPlot, fertiPlots, currentFertiPlots));
                }
            }

            BusinessResult businessResultOther = null;
            if (!fertiPlotOtherToCalc.IsNullOrEmpty())
            {
                // The extra plots are sent in blocks of PlotCountByBlock so each service call
                // stays bounded in size.
                foreach (FertiPlotCollection otherFertiPlotBlock in new CommonRule().GetListOfEntitiesByBlock<FertiPlot, FertiPlotCollection>(fertiPlotOtherToCalc, module.FertiFormSettings.PlotCountByBlock))
                {
                    // businessResultOther is given back by the service for each block, and each
                    // block's value is merged right after its call.
                    var fertiPlotOtherUpdated = module.InstanceOf<IFertiService>().CalcAndSave(otherFertiPlotBlock, ServiceLevel.Element, out businessResultOther);
                    businessResult.Merge(businessResultOther);
                    // Updated plots returned by the service replace the module's copies so the
                    // list reflects the recalculation.
                    module.UpdateFertiPlots(fertiPlotOtherUpdated, ServiceLevel.Element);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Compute fertiplots actions of grouped module view
        /// </summary>
        /// <param name="module">module</param>
        private static BusinessResult ComputeGroupedFertiPlotsActions(InputFertiModule module)
        {
            BusinessResult businessResult = new BusinessResult();
            // Block size comes from the form settings, as in ComputeGroupedFertiPlots.
            int plotCountByBlock = module.FertiFormSettings.PlotCountByBlock;

            BusinessResult resultUpdateActions = null;
            foreach (FertiPlotCollection fertiPlotBlock in new CommonRule().GetListOfEntitiesByBlock<FertiPlot, FertiPlotCollection>(module.GroupedFertiPlots, plotCountByBlock))
            {
                // Passes no plot collection, only the block of plots, and marks their actions as
                // computed; each block's result is merged right after its call.
                ServiceProviderHelper<IFertiService>.Instance.UpdateFertilizingActions((PlotCollection)null, fertiPlotBlock, ActionStatuses.Computed, out resultUpdateActions);
                businessResult.Merge(resultUpdateActions);
            }

            return businessResult;
        }

        /// <summary>
        /// Get a GroupedInputFertiForm with current element  and current plot to innit
        /// </summary>
        /// <param name="module">module</param>
        /// <param name="fertiPlots">fertiPlots</param>
        /// <returns>a GroupedInputFertiForm with current element to innit</returns>
        private static GroupedInputFertiForm GetGroupedForm(InputFertiModule module, FertiPlotCollection fertiPlots)
        {
            // The grouped form opens on the current tab, except that the organic products tab is
            // swapped by GetCurrentGroupTabControlIndex.
            GroupedInputFertiForm groupedFertiForm = new GroupedInputFertiForm(fertiPlots, module.CurrentAdvice, module.BusinessFilterModule, module.PlotUnit)
            {
                Module = { CurrentTabControlIndex = GetCurrentGroupTabControlIndex(module.CurrentTabControlIndex) }
            };

            // Notifies the opening before the form's module receives the current element,
            // description and harvest year.
            module.OnOpenedGroupedInputDialogBox();
            //RG-1358
            groupedFertiForm.Module.CurrentFertiElement = module.CurrentFertiElement;
            // Each step is null-conditional, so no current item leaves the description null.
            groupedFertiForm.Module._methodDataIdentifier.CurrentFertiPlotDescription = module.CurrentItems?.CurrentItem?.Entity?.FertiPlotDescription;
            groupedFertiForm.Module.CurrentHarvestYear = module.CurrentHarvestYear;
            return groupedFertiForm;
        }

        /// <summary>
        /// return a valid tab index for the grouped form
        /// in some case avec change the tab to organic product, this is not authorized for the group form
        /// so we change to the other index 
        /// </summary>
        /// <param name="currentTabControlIndex">current tab index</param>
        /// <returns>a tab index valid for the grouped form</returns>
        internal static int GetCurrentGroupTabControlIndex(int currentTabControlIndex)
        {
            // Example: ORGANIC_PRODUCTS maps to ELEMENTARY_UNITS; every other index is returned
            // unchanged.
            int currentTabControlIndexFinal = currentTabControlIndex;
            if (currentTabControlIndex == (int)PVFertilizing.InputFertiStepIndex.ORGANIC_PRODUCTS)
            {
                currentTabControlIndexFinal = (int)PVFertilizing.InputFertiStepIndex.ELEMENTARY_UNITS;
            }
            return currentTabControlIndexFinal;
        }

        /// <summary>
        /// Clears GBRETSecondaryCropPulseCropRateId on each grouped plot unless its main plot has a
        /// crop whose botanical species code is in the list below. A plot that passes every check
        /// keeps its value.
        /// </summary>
        private static void ResetGBRETSecondaryCropPulseCropRateId(IEnumerable<FertiPlot> groupedFertiPlots, ListView<InputFerti.FertiPlotView> allPlotViews)
        {
            if (groupedFertiPlots.IsNullOrEmpty())
            {
                return;
            }

            foreach (var fp in groupedFertiPlots)
            {
                // The plot's view is matched by Id in the full list; without a view the id is
                // cleared.
                var currentPlotView = allPlotViews.FirstOrDefault(item => item.Id == fp.Id);
                if (currentPlotView == null)
                {
                    fp.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId = null;
                    continue;
                }
                // The main plot is the view whose PlotId equals this plot's MainPlotId; no main
                // plot or no crop on it clears the id.
                var mainPlotView = allPlotViews.FirstOrDefault(item => item.PlotId == currentPlotView.FertiPlotDescription.MainPlotId);
                if (mainPlotView == null || GuidHelper.IsNullOrEmpty(mainPlotView.FertiPlotDescription.CropId))
                {
                    fp.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId = null;
                    continue;
                }
                // The crop must be known and carry a botanical species, otherwise the id is
                // cleared.
                LookupCrop lookupCrop = mainPlotView.FertiPlotDescription.LookupCropDataProvider.GetEntity(mainPlotView.FertiPlotDescription.CropId.Value);
                if (lookupCrop == null || GuidHelper.IsNullOrEmpty(lookupCrop.FertiBotanicalSpeciesId))
                {
                    fp.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId = null;
                    continue;
                }
                LookupFertiBotanicalSpecies botanicalSpecies = mainPlotView.FertiPlotDescription.LookupFertiBotanicalSpeciesDataProvider.GetEntity(lookupCrop.FertiBotanicalSpeciesId.Value);
                // Only these two species codes allow the id to stay; any other or an unknown
                // species clears it.
                List<string> pulseList = new List<string> { "MAISF", "MAISG" };
                if (botanicalSpecies == null || pulseList.Contains(botanicalSpecies.Code) == false)
                {
                    fp.FertiPlotDescription.GBRETSecondaryCropPulseCropRateId = null;
                    continue;
                }
            }
        }

        /// <summary>
        /// Get ...Information Command
        /// </summary>
        public ViewCommand GetPreviousMineralizedNitrogenInfoCommand
        {
            get
            {
                return GetValue(GetPreviousMineralizedNitrogenInfoCommandProperty);
            }
        }

        /// <summary>
        /// Get ...Information Property
        /// </summary>
        private static void GetPreviousMineralizedNitrogenInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The message key depends on whether the current item's IsIrrigatedPreviousRightType
            // is ReadWrite; a current item must exist.
            string properties = e.EntityView.CurrentItems.CurrentItem.FertiPlotDescription.IsIrrigatedPreviousRightType == RightType.ReadWrite ? "Core.Fertilizing.InputFertiForm.PreviousMineralizedNitrogenOccitanieInfo" :
                                                                                                                "Core.Fertilizing.InputFertiForm.PreviousMineralizedNitrogenInfo";
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString(properties), MessageBoxButton.OK);
        }



        /// <summary>
        /// DisplayFertiCeilingInfoCommand Command
        /// </summary>
        public ViewCommand DisplayFertiCeilingInfoCommand
        {
            get
            {
                return GetValue(DisplayFertiCeilingInfoCommandProperty);
            }
        }

        /// <summary>
        /// DisplayFertiCeilingInfoCommand Execute  Property
        /// </summary>
        private static void DisplayFertiCeilingInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // Opens the ceiling summary dialog for the current item's plot only, with initialized
            // action status and a Cancel button.
            UIFormProxy<Lanlavik.PV.Core.Fertilizing.FertiCeiling.InputFertiCeilingSummaryFormProxy>.Instance.ShowDialog(true,
                new FertiCeilingParameters()
                {
                    PlotIds = new HashSet<Guid>() { e.EntityView.CurrentItems.CurrentItem.FertiPlotDescription.PlotId }
                ,
                    ActionStatus = ActionStatuses.Initialized
                },
                DialogHostButton.Cancel);
        }


        #endregion

    }
}
