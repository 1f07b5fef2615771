/*
 * Handles the fertilizing input module's retake of previous intakes, block-wise action
 * recalculation, refresh of results for selected rows, two information dialogs and the pasture
 * (grassland yield) calculator. PostRetakePreviousIntake loads the chosen actions and their
 * operations, ties them to the current plots and advice as advised copies, rescales supply
 * quantities to the new worked surfaces and moves the dates forward one year. The pasture
 * calculator command builds feed totals from the current items and raises an event so a handler
 * can show the calculator form. It then writes the returned average yield as the objective yield
 * of one plot or of every allowed plot, and saves the settings if the update choice changed. The
 * lookup data providers are filled by batch GetEntities calls before the per-entity GetEntity and
 * KeyToEntity reads, so the loading call must come first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Engine.Diagnosis;


#pragma warning disable CS1591

namespace Lanlavik.PV.Core.Fertilizing
{

    public partial class InputFertiModule: PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {

        /// <summary>
        /// Posts the retake previous intake.
        /// </summary>
        /// <param name="inputFertiModule">The Ferti form</param>
        /// <param name="fertiPlots">The ferti plots.</param>
        /// <param name="selectedSupportId"></param>
        /// <param name="selectedActions">The selected actions.</param>
        /// <returns>
        /// A business result containing ActionCollection.
        /// </returns>
        internal static BusinessResult<ActionCollection> PostRetakePreviousIntake(InputFertiModule inputFertiModule, FertiPlotCollection fertiPlots, Guid selectedSupportId, ActionCollection selectedActions)
        {
            // Collects the status of every service call in order; its Value is replaced first by
            // the loaded actions and then by their converted copies.
            BusinessResult<ActionCollection> postRetakePreviousIntakesBusinessResult = new BusinessResult<ActionCollection>();
            BusinessResult selectedActionsBusinessResult;
            // Reloads the selected actions by id at full loading and info level with an empty
            // filter; the load status comes back through the out parameter.
            postRetakePreviousIntakesBusinessResult.Value = ((IObjectProvider)inputFertiModule).InstanceOf<IInputActionService>().LoadActions(new List<Guid>(selectedActions.Select(x => x.Id)),
                                                                                                                                   LoadingLevel.ReadAll,
                                                                                                                                   ActionInfoLevels.All,
                                                                                                                                   new ActionFilter(),
                                                                                                                                   out selectedActionsBusinessResult);

            // Merging before the success check makes a failed load end the method at once,
            // returning whatever was loaded.
            postRetakePreviousIntakesBusinessResult.Merge(selectedActionsBusinessResult);
            if (!postRetakePreviousIntakesBusinessResult.IsSuccess)
            {
                return postRetakePreviousIntakesBusinessResult;
            }

            // A single batch query over the distinct operation ids (the HashSet removes repeats)
            // fills the operation provider for the per-action KeyToEntity reads in the loop below.
            LookupOperationFilter lookupOperationFilter = new LookupOperationFilter
            {
                IdsToLoad = new HashSet<Guid>(selectedActions.Select(a => a.ActionDescription.OperationId)),
                DataKinds = DataKinds.Technical,
                LoadingLevel = LoadingLevel.ReadAll,
                OperationInfoLevels = OperationInfoLevels.CropGroup
            };
            var operationReturn = inputFertiModule.LookupOperationDataProvider.GetEntities(lookupOperationFilter);
            postRetakePreviousIntakesBusinessResult.Merge(operationReturn);
            if (!postRetakePreviousIntakesBusinessResult.IsSuccess)
            {
                return postRetakePreviousIntakesBusinessResult;
            }

            // Maps each action id to the plot support ids of all given ferti plots, so every
            // action gets the same support set; Dictionary.Add throws if an action id appears
            // twice.
            Dictionary<Guid, HashSet<Guid>> retakedPlotIdsByActionId = new Dictionary<Guid, HashSet<Guid>>();
            foreach (Common.Action.Action actionToCopy in postRetakePreviousIntakesBusinessResult.Value)
            {
                var operation = inputFertiModule.LookupOperationDataProvider.KeyToEntity(actionToCopy.ActionDescription.OperationId);
                inputFertiModule.AddSupportOnFertiAction(actionToCopy, fertiPlots, selectedSupportId, operation);
                retakedPlotIdsByActionId.Add(actionToCopy.Id, new HashSet<Guid>(fertiPlots.Select(x => x.FertiPlotDescription.PlotSupportId)));
            }
            // The loaded actions are converted into advised copies for the current advice. The map
            // gives the selected actions and their supports, and no supply filter is given on
            // purpose (every supply is kept).
            postRetakePreviousIntakesBusinessResult.Value = ActionHelper.ConvertActionsToAdvizedActions(postRetakePreviousIntakesBusinessResult.Value, inputFertiModule.CurrentAdvice,
                                                                                                        suppliesIdsToKeep: null, selectedActionsAndSupportsIds: retakedPlotIdsByActionId,
                                                                                                        actionDomainSettings: inputFertiModule.ActionSettings.ActionDomainSettings,
                                                                                                        retakeActionData: RetakeActionData.FertiBlock);
            // Worked surfaces are reset to the current plot surface, and supply quantities on that
            // plot's support are scaled in proportion to the change in surface.
            foreach (Common.Action.Action actionToUpdate in postRetakePreviousIntakesBusinessResult.Value)
            {
                foreach (ActionPlot actionPlot in actionToUpdate.ActionPlots)
                {
                    decimal currentWorkedSurface = actionPlot.WorkedSurface;
                    // Prefers the surface stored for the plot and surface kind; otherwise uses the
                    // ferti plot's surface, and First throws when no ferti plot has that PlotId.
                    var newIWorkedSurface = inputFertiModule.LookupPlotSurfaceKindDataProvider.GetEntity(EntityKey.Create(new LookupPlotSurfaceKind { Id = actionPlot.SurfaceKindId, PlotId = actionPlot.PlotId }))?.Surface ??
                                             fertiPlots.First(fp => fp.FertiPlotDescription.PlotId == actionPlot.PlotId).FertiPlotDescription.Surface.Value;
                    actionPlot.WorkedSurface = newIWorkedSurface;
                    // Quantities are left untouched when the surface did not change.
                    if (currentWorkedSurface != actionPlot.WorkedSurface)
                    {
                        if (actionToUpdate.ActionSupplies.IsNullOrEmpty())
                        {
                            // Skips only the rescaling; the new worked surface has already been
                            // set.
                            continue;
                        }
                        // Flattens the per-support entries of every supply so each one can be
                        // matched to this plot's support.
                        IEnumerable<ActionSupportSupply> actionSupportSupplies = actionToUpdate.ActionSupplies.SelectMany(asu => asu.ActionSupportProdFacts);
                        if (actionSupportSupplies.IsNullOrEmpty())
                        {
                            continue;
                        }
                        foreach (var actionSupportSupply in actionSupportSupplies)
                        {
                            if (actionSupportSupply.SupportId == actionPlot.SupportId)
                            {
                                var quantity = actionSupportSupply.Quantity;
                                // Keeps the dose per unit of surface. For example, 120 over 4
                                // becomes 120 / 4 * 5 = 150 when the surface grows to 5.
                                actionSupportSupply.Quantity = quantity / currentWorkedSurface * newIWorkedSurface;
                            }
                        }
                    }
                }
            }
            // Applied after rescaling, to the converted copies only.
            ActionHelper.AddOneYearToDates(postRetakePreviousIntakesBusinessResult.Value);
            return postRetakePreviousIntakesBusinessResult;
        }

        /// <summary>
        /// Updates the fertilizing actions by block.
        /// </summary>
        /// <param name="inputFertiModule">The Ferti form</param>
        /// <param name="actions">The actions.</param>
        /// <param name="fertiPlots">The current Ferti plots</param>
        /// <returns>A business result</returns>
        private static BusinessResult<FertiPlotCollection> UpdateFertilizingActionsByBlock(InputFertiModule inputFertiModule, ActionCollection actions, FertiPlotCollection fertiPlots)
        {
            // Starting with an empty collection lets each block append its plots. On an early
            // return the caller still gets the plots from the blocks already processed.
            BusinessResult<FertiPlotCollection> updateFertilizingActionByBlockBusinessResult = new BusinessResult<FertiPlotCollection>();
            updateFertilizingActionByBlockBusinessResult.Value = new FertiPlotCollection();
            // Splits the actions into blocks sized by FertiFormSettings.ActionCountByBlock, and
            // each block is sent in its own service call with the full ferti plot list.
            foreach (ActionCollection actionsByBlock in new CommonRule().GetListOfEntitiesByBlock<Common.Action.Action, ActionCollection>(actions, inputFertiModule.FertiFormSettings.ActionCountByBlock))
            {
                BusinessResult<FertiPlotCollection> fertiPlotsBusinessResult = ((IObjectProvider)inputFertiModule).InstanceOf<IFertiService>().UpdateFertilizingActions(actionsByBlock,
                                                                                                                                                null, fertiPlots,
                                                                                                                                                ActionModes.FertiPlotRecalculation);
                // A block's plots are gathered before its status is merged, so they are kept even
                // if that block reports an error.
                if (fertiPlotsBusinessResult.Value != null)
                {
                    updateFertilizingActionByBlockBusinessResult.Value.AddRange(fertiPlotsBusinessResult.Value);
                }

                updateFertilizingActionByBlockBusinessResult.Merge(fertiPlotsBusinessResult);
                // Stops at the first block for which CheckBusinessResult returns false, and later
                // blocks are not sent.
                if (!inputFertiModule.CheckBusinessResult(updateFertilizingActionByBlockBusinessResult))
                {
                    return updateFertilizingActionByBlockBusinessResult;
                }
            }
            return updateFertilizingActionByBlockBusinessResult;
        }

        /// <summary>
        /// Refreshes the action display.
        /// </summary>
        /// <param name="inputFertiModule">The Ferti form</param>
        /// <param name="fertiPlots">The updated Ferti plots</param>
        private static void RefreshActionsDisplay(InputFertiModule inputFertiModule, FertiPlotCollection fertiPlots)
        {
            if (fertiPlots.Count > 0)
            {
                foreach (FertiPlot fertiPlot in fertiPlots)
                {
                    // Only plots shown among the selected rows are refreshed, matched by id
                    // through GuidHelper.IsEqual.
                    FertiPlotView fertiPlotView = inputFertiModule.CurrentItems.SelectedItems.FirstOrDefault(x => Lanlavik.GuidHelper.IsEqual(x.Id, fertiPlot.Id));
                    if (fertiPlotView == null)
                    {
                        continue;
                    }
                    // Clears the cached actions without starting an edit, before
                    // UpdateFertiPlotResultViews copies the new results into the view.
                    fertiPlotView.SetValueWithoutEdit(FertiPlotView.ActionsProperty, null);
                    UpdateFertiPlotResultViews(fertiPlot, fertiPlotView);
                }
            }
        }

        /// <summary>
        /// Gets the livestock unit information command
        /// </summary>
        public ViewCommand GetLivestockUnitInformationCommand
        {
            get { return GetValue(GetLivestockUnitInformationCommandProperty); }
        }

        /// <summary>
        /// Gets the livestock unit command information
        /// </summary>
        private static void GetLivestockUnitInformationCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // Shows the localized text with only an OK button. Neither the sender nor the event
            // data is used.
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.LivestockUnitInformation"), System.Windows.MessageBoxButton.OK);
        }

        /// <summary>
        /// Gets the meadow days farming mode information command
        /// </summary>
        public ViewCommand GetMeadowDaysFarmingModeInformationCommand
        {
            get { return GetValue(GetMeadowDaysFarmingModeInformationCommandProperty); }
        }

        /// <summary>
        /// Gets the meadow day information command
        /// </summary>
        private static void GetMeadowDaysFarmingModeInformationCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // Same pattern as the livestock unit message, with a different resource key.
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.MeadowDaysFarmingModeInformation"), System.Windows.MessageBoxButton.OK);
        }


        [DependOn(nameof(AdviceRightType))]
        public RightType PastureCalculatorRightType
        {
            // The checks run in order and the first one that fails gives Forbidden: function "130"
            // must be Allowed, FranceSpecificRightType must not be Forbidden, and the solution
            // must include fertilizing.
            get
            {
                if (FunctionManager.Instance.GetFunction("130").RightType != RightType.Allowed)
                {
                    return RightType.Forbidden;
                }
                if (FranceSpecificRightType == RightType.Forbidden)
                {
                    return RightType.Forbidden;
                }
                if (!FunctionManagerClientHelper.SolutionContainsActivityKinds(ActivityKinds.Fertilizing))
                {
                    return RightType.Forbidden;
                }
                // Allowed only when the current advice has IsClosed equal to 0. A closed advice
                // gives ReadOnly, and so does a missing one, because null is not equal to 0.
                return CurrentAdvice?.IsClosed == 0 ? RightType.Allowed : RightType.ReadOnly;
            }
        }

        /// <summary>
        /// Occurs when [Need to display gras yield calculator form].
        /// </summary>
        public event EventHandler<FertiAdviceEventArgs> NeedDisplayFertiGrassLandYieldCalculator;

        public ViewCommand LoadPastureCalculatorCommand
        {
            get
            {
                return GetValue(LoadPastureCalculatorCommandProperty);
            }
        }

       /// <summary>
        /// Loads the pasture calculator command property execute.
        /// </summary>
        /// <param name="sender">The message sender.</param>
        /// <param name="e">The <see cref="ViewCommandExecutedEventArgs{T}"/> instance containing the event data.</param>
        private static void LoadPastureCalculatorCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The form is shown only by a handler of NeedDisplayFertiGrassLandYieldCalculator, so
            // without a subscriber the command does nothing.
            InputFertiModule currentModule = e.EntityView;
            if (currentModule == null || currentModule.NeedDisplayFertiGrassLandYieldCalculator == null)
            {
                return;
            }
            // Parameters are always built from all current items, whatever range is requested.
            FertiAdviceEventArgs argument = currentModule.InitializeArgumentGrasslandYieldCalculator(currentModule.GetGrasslandYieldParameters(currentModule.CurrentItems));
            // The command parameter must be a boxed PastureCalculatorRange, otherwise the cast
            // throws.
            PastureCalculatorRange range = (PastureCalculatorRange)e.Parameter;

            argument.FertiPlotsToUpdateRange = range;

            // Kept before the form is shown, so a change made in the form can be detected when
            // deciding whether to save.
            var currentUpdateAverageYieldSetting = argument.Settings.UpdateAverageYield;

            // Display pasture calculator form
            currentModule.NeedDisplayFertiGrassLandYieldCalculator(sender, argument);
            // When the handler leaves Settings null, no yield is written and nothing is saved.
            if (argument.Settings == null)
            {
                return;
            }

            // Update Ferti plots yields
            if (argument.Settings.UpdateAverageYield == true)
            {
                // Yields are written only when the form asked for an update and returned an
                // average yield.
                if (argument.PastureAverageYield.HasValue == true)
                {
                    if (range == PastureCalculatorRange.CurrentFertiPlot)
                    {
                        // In this branch only the current row is changed.
                        currentModule.CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();
                        // A missing yield unit is taken from the crop, read from the cache that
                        // LoadCropCache filled. The plot must have a CropId.
                        if (currentModule.CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId.HasValue == false)
                        {
                            currentModule.CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId =
                                currentModule.LookupCropDataProvider.GetEntity(currentModule.CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value).YieldUnitId;
                        }
                        // The average yield is converted into the plot's own yield unit before it
                        // is stored.
                        currentModule.CurrentItems.CurrentItem.FertiPlotDescription.ObjectiveYield =
                            currentModule.ConvertComputedObjectYieldToUnitFolder((decimal)argument.PastureAverageYield,
                                                                                  currentModule.CurrentItems.CurrentItem);
                    }
                    else if (range == PastureCalculatorRange.AllAdviceFertiPlots)
                    {
                        // Any shown diagnosis column is cleared before the bulk change.
                        if (currentModule.CurrentDiagnosis != DiagnosisKind.None)
                        {
                            currentModule.ClearDiagnosisColumn();
                        }
                        FertiPlotView previousCurrentItemView = currentModule.CurrentItems.CurrentItem;
                        // Only plots whose own pasture calculator right is Allowed are updated.
                        // The query is lazy, so Count and the foreach each run it again.
                        var ftlpvsToUpdate = currentModule.CurrentItems.Where(fpv => fpv.FertiPlotDescription.PastureCalculatorRightType == RightType.Allowed);
                        Wait wait = new Wait();
                        try
                        {
                            // The number of plots is passed as the progress total, with one
                            // ProgressOne call per plot.
                            wait.Start(WaitDialogMode.Indeterminate, WaitOptions.None, ftlpvsToUpdate.Count(), "", "");
                            foreach (var fpvToUpdate in ftlpvsToUpdate)
                            {
                                // Each plot becomes the current item while it is edited. The row
                                // that was current before is restored after the loop.
                                currentModule.CurrentItems.MoveCurrentTo(fpvToUpdate);
                                wait.Status = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiGrassLandYieldCalculatorForm.YieldUpdatingWaitStatus", fpvToUpdate.FertiPlotDescription.Name);

                                fpvToUpdate.FertiPlotDescription.BeginEdit();
                                if (fpvToUpdate.FertiPlotDescription.YieldUnitId.HasValue == false)
                                {
                                    fpvToUpdate.FertiPlotDescription.YieldUnitId =
                                        currentModule.LookupCropDataProvider.GetEntity(fpvToUpdate.FertiPlotDescription.CropId.Value).YieldUnitId;
                                }
                                fpvToUpdate.FertiPlotDescription.ObjectiveYield =
                                    currentModule.ConvertComputedObjectYieldToUnitFolder((decimal)argument.PastureAverageYield, fpvToUpdate);

                                wait.ProgressOne();
                            }
                            currentModule.CurrentItems.MoveCurrentTo(previousCurrentItemView);
                        }
                        finally
                        {
                            // Closes the wait dialog even when an update throws; in that case the
                            // previous current item is not restored.
                            wait.Stop();
                        }
                    }
                }

            }

            // Save grasslandYieldCalculator parameters
            if (currentUpdateAverageYieldSetting != argument.Settings.UpdateAverageYield)
            { // Save settings
                // Only a change to UpdateAverageYield triggers a save. Other settings changed in
                // the form are saved along with it, but never on their own.
                SaveGrasslandYiedCalculatorSettings(argument.Settings, e);
            }
        }

        private static void SaveGrasslandYiedCalculatorSettings(GrasslandYieldCalculatorSettings settings, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // Stores the settings at user level and reports the result. The local SettingsManager
            // copy is updated whatever that result is.
            e.EntityView.CheckBusinessResult(ServiceProviderHelper<Core.Settings.ISettingsService>.Instance.SaveGrasslandYieldCalculatorSettings(settings, PVContextLevel.User));
            SettingsManager.UpdateSettings(settings);
        }

        /// <summary>
        /// Loads data in cache
        /// </summary>
        /// <param name="fertiPlots">The retrieved ferti plots</param>
        private void LoadCropCache(IEnumerable<FertiPlotView> fertiPlots)
        {
            // Collects the distinct crop ids; plots without a crop add nothing.
            HashSet<Guid> cropIdsToLoad = new HashSet<Guid>(fertiPlots.Where(item => item.FertiPlotDescription.CropId.HasValue).Select(item => item.FertiPlotDescription.CropId.Value));
            // Requests yield unit and feed balance data, which the objective yield fill-in and the
            // feed totals read later.
            var cropsResult = LookupCropDataProvider.GetEntities(new LookupCropFilter
            {
                IdsToLoad = cropIdsToLoad,
                LoadingLevel = LoadingLevel.ReadAll,
                DataKinds = DataKinds.Technical,
                CropInfoLevels = LookupCropInfoLevels.YieldUnit | LookupCropInfoLevels.FeedBalanceCategory
            });
            // A failed crop load stops here, before any ferti crop is requested.
            if (!CheckBusinessResult(cropsResult))
            {
                return;
            }

            // Loads the ferti crops referenced by the loaded crops, so GetEntity can later read
            // each crop's feed balance category and coefficient.
            var fertiCropsResult = LookupFertiCropDataProvider.GetEntities(new LookupFertiCropFilter
            {
                IdsToLoad = new HashSet<Guid>(cropsResult.Value.Select(crop => crop.FertiCropId)),
                LoadingLevel = LoadingLevel.ReadAll,
                DataKinds = DataKinds.ReferenceOrRuleTables
            });
            CheckBusinessResult(fertiCropsResult);
        }

        /// <summary>
        /// Gets the grassland yield calculator parameters
        /// </summary>
        /// <param name="fertiPlots">The ferti plots to take into account</param>
        /// <returns>The calculator parameters</returns>
        internal FertiGrasslandYieldParameters GetGrasslandYieldParameters(IEnumerable<FertiPlotView> fertiPlots)
        {
            // Must run first, because the loop reads crops and ferti crops one at a time from the
            // providers' loaded data.
            LoadCropCache(fertiPlots);
            decimal meadowArea = default(decimal), meadowObjectiveQuantity = default(decimal), cornCropArea = default(decimal), cornCropObjectiveQuantity = default(decimal);
            List<OtherFeed> otherFeeds = new List<OtherFeed>();

            foreach (FertiPlotView fpv in fertiPlots.Where(item => item.FertiPlotDescription.CropId.HasValue))
            {
                LookupCrop crop = LookupCropDataProvider.GetEntity(fpv.FertiPlotDescription.CropId.Value);
                LookupFertiCrop fertiCrop = LookupFertiCropDataProvider.GetEntity(crop.FertiCropId);
                // Plots with no ferti crop or with category None add neither area nor quantity.
                if (fertiCrop == null || fertiCrop.FeedBalanceCategory == FeedBalanceCategory.None)
                {
                    continue;
                }
                decimal objectiveQuantity = default(decimal);
                // The quantity stays zero when the yield or the unit is missing, yet the plot's
                // area is still counted below.
                if (fpv.FertiPlotDescription.ObjectiveYield.HasValue && fpv.FertiPlotDescription.YieldUnitId.HasValue)
                {
                    // Surface times yield in the calculation unit. For example, 2 × 5 = 10, or 8
                    // once a coefficient of 0.8 is applied.
                    objectiveQuantity = fpv.FertiPlotDescription.Surface.Value * ConvertUnitFolderObjectYieldToCalculate(fpv.FertiPlotDescription.ObjectiveYield.Value, fpv.FertiPlotDescription.YieldUnitId.Value);
                    if (fertiCrop.FeedBalanceCoefficient.HasValue)
                    {
                        // The feed balance coefficient is applied only when the plot has an N
                        // result.
                        if (fpv?.FertiPlotDescription?.FertiPlotNResult != null)
                        {
                            objectiveQuantity *= fertiCrop.FeedBalanceCoefficient.Value;
                        }
                    }
                }
                switch (fertiCrop.FeedBalanceCategory)
                {
                    case FeedBalanceCategory.Meadow:
                        meadowArea += fpv.FertiPlotDescription.Surface.Value;
                        meadowObjectiveQuantity += objectiveQuantity;
                        break;

                    case FeedBalanceCategory.FeedCorn:
                        cornCropArea += fpv.FertiPlotDescription.Surface.Value;
                        cornCropObjectiveQuantity += objectiveQuantity;
                        break;

                    case FeedBalanceCategory.Other:
                        // Other feeds are grouped by crop name into a running surface-weighted
                        // average.
                        OtherFeed otherFeed = otherFeeds.Find(ot => ot.CropName == fpv.FertiPlotDescription.CropName);
                        if (otherFeed == null)
                        {
                            otherFeed = new OtherFeed { CropName = fpv.FertiPlotDescription.CropName, Surface = decimal.Zero, AverageYield = decimal.Zero };
                            otherFeeds.Add(otherFeed);
                        }
                        // Turns the current average back into a total quantity. For example, 5 × 2
                        // = 10; adding 3 of surface with quantity 12 gives (10 + 12) / 5 = 4.4.
                        decimal sum = otherFeed.AverageYield * otherFeed.Surface;
                        otherFeed.Surface += fpv.FertiPlotDescription.Surface.Value;

                        // With a zero total surface the average is left unchanged, which avoids
                        // dividing by zero.
                        if (otherFeed.Surface != decimal.Zero)
                        {
                            otherFeed.AverageYield = (sum + objectiveQuantity) / otherFeed.Surface;
                        }
                        break;
                }

            }
            // Meadow and feed corn are returned as raw area and quantity totals, while other feeds
            // carry averages.
            return new FertiGrasslandYieldParameters { FeedCornArea = cornCropArea, FeedCornObjectiveQuantity = cornCropObjectiveQuantity, MeadowArea = meadowArea, MeadowObjectiveQuantity = meadowObjectiveQuantity, OtherFeeds = otherFeeds };
        }
    }
}
