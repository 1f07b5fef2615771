/*
 * Keeps the plot grid in step with its actions after actions are deleted, edited or loaded.
 * Deleting actions runs a fixed sequence: stock and action-detail updates, clearing pest
 * diagnoses, a targeted reload of the affected plots, an optional diagnosis rerun, a save of the
 * executed default and a cost recomputation. ReloadProperties narrows the requested info levels
 * with a fixed mask and with function rights. It then loads only the given plots and copies their
 * values into the existing PlotView rows, handing the crop and action parts to two helpers.
 * InitActionSynthesis fetches only the detail collections an ActionView still lacks, then gathers
 * the ids they reference to initialise lookups. LoadActionDataInternal loads actions for a set of
 * plots and files deep copies of them under each plot id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Action.ActionModalHelper;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        /// <summary>
        /// Works on actions already removed from the view, so it only updates what depends on them;
        /// costs are recomputed last, after plots and diagnosis have been refreshed.
        /// </summary>
        private void DeleteVisualActions(ReadOnlyCollection<ActionView> deletedItems)
        {
            UpdateStockUIHelper.DeletedActions(deletedItems.Select(a => a.Entity).ToList(), ((IObjectProviderOwner)this).Context);
            new ActionSupportUIHelper().UpdateActionDetail(deletedItems, CurrentItems);
            // Flattens every ActionPlot of every deleted action into plot ids; a plot shared by
            // two deleted actions appears twice, which does not matter for the Contains test
            // below.
            List<Guid> actionplotIds = deletedItems.SelectMany(i => (IEnumerable<Common.Action.ActionPlot>)i.Entity.ActionPlots, (i, j) => j.PlotId).ToList();
            // ToList takes a snapshot of the matching rows before the loop writes Diagnosis on
            // them.
            foreach (PlotView item in CurrentItems.Where(x => actionplotIds.Contains(x.Id)).ToList())
            {
                // A pest diagnosis is cleared only when the plot's Actions collection is loaded
                // and now empty; a null collection is skipped, so an unloaded plot keeps its
                // diagnosis.
                if (item.Actions != null && item.Actions.Count == 0 && CurrentDiagnosisCategory == DiagnosisCategory.PestDiagnostic)
                {
                    item.Diagnosis = null;
                }
            }
            // The HashSet removes duplicate plot ids so each plot is requested once; only
            // CropInfos is asked for, and ReloadProperties widens it with PlotDescription.
            ReloadProperties(new HashSet<Guid>(deletedItems.SelectMany(x => (IEnumerable<ActionPlotView>)x.ActionPlots).Select(x => x.PlotId)), PlotInfoLevels.CropInfos);

            // Diagnosis is rerun only when the diagnosis column is editable and the category is
            // pest or structure; other categories keep their current results.
            if (DisplayDiagnosisColumn == RightType.Edit &&
                (CurrentDiagnosisCategory == DiagnosisCategory.PestDiagnostic ||
                 CurrentDiagnosisCategory == DiagnosisCategory.StructureDiagnostic))
            {
                RunDiagnosis(diagnosisContext: DiagnosisContext.PlotCrop);
            }

            Manager.SaveExecutedDefault(this);
            ComputeActionCosts();
        }

        public Lanlavik.Windows.DialogResult ActionModalExecute(ActionModes actionMode, ActionModalHelper<InputPlotModule, Common.Parcels.Plot.Plot, PlotView> actionModalHelper, OperationKinds operationKinds, Common.Action.Action duplicatedAction = null)
        {
            // The modal parameter is built and stored on the helper before Execute runs;
            // post-treatment is called whatever dialog result comes back, and that result is then
            // returned.
            actionModalHelper.ActionModalParameter = PrepareActionModal(actionMode, operationKinds, duplicatedAction);
            DialogResult dialogResult;
            InputActionModule inputActionModule = actionModalHelper.Execute(this, out dialogResult);
            PostTreatementActionModal(actionMode, inputActionModule, actionModalHelper, dialogResult);
            return dialogResult;
        }

        private void ReloadProperties(HashSet<Guid> plotIds, PlotInfoLevels infoLevels)
        {
            // The mask keeps only the five levels this method knows how to copy; for example,
            // CropInfos combined with any other level reduces to CropInfos alone.
            const PlotInfoLevels infoLevelFilter = PlotInfoLevels.CropInfos | PlotInfoLevels.PlotActionInfos | PlotInfoLevels.PlotRotation | PlotInfoLevels.TracabilityClose | PlotInfoLevels.CropCycle;
            infoLevels &= infoLevelFilter;

            // Each right check removes one level when the function's right is None, so a level
            // without its right is not requested from the service.
            if (FunctionManager.Instance.GetFunction("316").RightType == RightType.None)
                infoLevels &= ~(PlotInfoLevels.TracabilityClose);
            if (FunctionManager.Instance.GetFunction("326").RightType == RightType.None)
                infoLevels &= ~(PlotInfoLevels.CropRotation);
            if (FunctionManager.Instance.GetFunction("305").RightType == RightType.None)
                infoLevels &= ~(PlotInfoLevels.CropCycle);
            // CropInfos also needs PlotDescription. It is added after the rights checks, so no
            // check can remove it: CropInfos in gives CropInfos plus PlotDescription out.
            if ((infoLevels & PlotInfoLevels.CropInfos) != 0)
            {
                infoLevels |= PlotInfoLevels.PlotDescription;
            }

            // Returns without a service call when the levels reduce to Base or no plot id was
            // given.
            if (infoLevels == PlotInfoLevels.Base || plotIds.Count == 0)
                return;
            
            var filter = new PlotFilter()
            {
                LoadingLevel = LoadingLevel.Light,
                Ids = plotIds
            };

            // Loads at Light level, restricted to the requested ids; the out value is discarded.
            Lanlavik.Data.BusinessResult<PlotCollection> businessResult1 = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(filter, infoLevels, out var _);
            // The result is checked before Value is read, so a failed load does not reach the
            // dictionary step.
            CheckBusinessResult(businessResult1);
            // ToDictionary throws if the service returns the same plot id twice.
            var dictionary = businessResult1.Value.ToDictionary(i => i.Id);
            // Every current row is visited, but only rows found in the loaded set are changed; all
            // other rows keep their values.
            foreach (PlotView item in CurrentItems)
            {
                Common.Parcels.Plot.Plot src;
                if (dictionary.TryGetValue(item.Id, out src))
                {
                    ReloadCropInfoProperties(infoLevels, item, src);
                    if ((infoLevels & PlotInfoLevels.TracabilityClose) != 0)
                        item.SetPropertiesWithoutEdit(src.TracabilityClose);
                    if ((infoLevels & PlotInfoLevels.CropCycle) != 0)
                        item.SetPropertiesWithoutEdit(src.CropCycle);
                    // The PlotRotation level refreshes the six nutrient result objects of the plot
                    // description in place rather than replacing PlotDescription.
                    if ((infoLevels & PlotInfoLevels.PlotRotation) != 0)
                    {
                        item.PlotDescription.PlotNResult.SetPropertiesWithoutEdit(src.PlotDescription.PlotNResult);
                        item.PlotDescription.PlotPResult.SetPropertiesWithoutEdit(src.PlotDescription.PlotPResult);
                        item.PlotDescription.PlotKResult.SetPropertiesWithoutEdit(src.PlotDescription.PlotKResult);
                        item.PlotDescription.PlotMGResult.SetPropertiesWithoutEdit(src.PlotDescription.PlotMGResult);
                        item.PlotDescription.PlotCaOResult.SetPropertiesWithoutEdit(src.PlotDescription.PlotCaOResult);
                        item.PlotDescription.PlotSResult.SetPropertiesWithoutEdit(src.PlotDescription.PlotSResult);
                    }
                    ReloadActionInfoProperties(infoLevels, item, src);
                }
            }
        }

        private void ReloadCropInfoProperties(PlotInfoLevels infoLevels, PlotView item, Common.Parcels.Plot.Plot src)
        {
            // Does nothing unless CropInfos survived the filtering in ReloadProperties.
            if ((infoLevels & PlotInfoLevels.CropInfos) != 0)
            {
                item.PlotDescription.SetValueWithoutEdit(PlotDescriptionView.ImageIdProperty, src.PlotDescription.ImageId);
                // The crop lookup is requested only when the reloaded crop id is set and differs
                // from the row's current one, and this happens before the crop values are copied.
                if (src.PlotCrop.CropId != null && item.PlotCrop.CropId != src.PlotCrop.CropId)
                {
                    LookupCropDataProvider.GetEntities(new LookupCropFilter()
                                                            {
                                                                LoadingLevel = LoadingLevel.Light,
                                                                DataKinds = DataKinds.Global,
                                                                CropInfoLevels = LookupCropInfoLevels.Base,
                                                                IdsToLoad = new HashSet<Guid> { src.PlotCrop.CropId.Value }
                                                            });
                }
                item.PlotCrop.SetPropertiesWithoutEdit(src.PlotCrop);
            }
        }

        private void ReloadActionInfoProperties(PlotInfoLevels infoLevels, PlotView item, Common.Parcels.Plot.Plot src)
        {
            // Tests against Base here, while ReloadProperties tests the other levels against zero.
            if ((infoLevels & PlotInfoLevels.PlotActionInfos) != PlotInfoLevels.Base)
            {
                // si la collection des actions est null c'est que les actions n'ont pas encore été chargé, on les charge donc
                // pour refléter la mise à jour
                if (item.Actions == null)
                {
                    // Uses its own BusinessResult for this one plot and checks it at once, so a
                    // load failure surfaces before any action is touched.
                    BusinessResult businessResult = new BusinessResult();
                    LoadActionData(new HashSet<Guid>() { item.Id }, businessResult, true);
                    CheckBusinessResult(businessResult);
                }
                // Tested again because the load above may still leave Actions null.
                if (item.Actions != null)
                {
                    foreach (ActionView action in item.Actions)
                    {
                        // Actions are matched by id; an action missing from the reloaded plot is
                        // left as it is. Only the three phyto-diagnosis exclusion fields are
                        // copied.
                        Common.Action.Action action1 = src.Actions.FirstOrDefault(a => a.Id.Equals(action.Id));
                        if (action1 != null)
                        {
                            action.ActionDescription.SetValueWithoutEdit(ActionDescriptionView.IsDiagPhytoExcludedProperty, action1.ActionDescription.IsDiagPhytoExcluded);
                            action.ActionDescription.SetValueWithoutEdit(ActionDescriptionView.DiagPhytoExcludedDateProperty, action1.ActionDescription.DiagPhytoExcludedDate);
                            action.ActionDescription.SetValueWithoutEdit(ActionDescriptionView.DiagPhytoExcludedUserIdProperty, action1.ActionDescription.DiagPhytoExcludedUserId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calcul les infoLevel à recharger après modification d'une action
        /// </summary>
        /// <param name="actionView"></param>
        /// <returns></returns>
        private ActionInfoLevels CalculateActionInfoLevelForProdFact(ActionView actionView)
        {
            // Starts from Base and adds a flag for each detail collection that is still null; for
            // example, loaded equipments with null thirds and weather give Third plus Weather.
            ActionInfoLevels actionInfoLevels = ActionInfoLevels.Base;
            if (actionView.ActionEquipments == null)
                actionInfoLevels = actionInfoLevels | ActionInfoLevels.Equipment;
            if (actionView.ActionThirds == null)
                actionInfoLevels = actionInfoLevels | ActionInfoLevels.Third;
            if (actionView.ActionSupplies == null)
                actionInfoLevels = actionInfoLevels | ActionInfoLevels.Supply;
            // Harvest is requested only when the operation lookup exists and its IsHarvestVisible
            // is 1; an unknown operation or any other value leaves harvests unloaded.
            if (actionView.ActionHarvests == null)
            {
                Common.List.Operation.LookupOperation ope = LookupOperationDataProvider.GetEntity(actionView.ActionDescription.OperationId);
                if (ope != null && ope.IsHarvestVisible == 1)
                {
                    actionInfoLevels = actionInfoLevels | ActionInfoLevels.Harvest;
                }
            }
            if (actionView.ActionWeather == null)
                actionInfoLevels = actionInfoLevels | ActionInfoLevels.Weather;
            return actionInfoLevels;
        }

        /// <summary>
        /// Initialisation des prodfacts pour une action
        /// </summary>
        /// <param name="actionView"></param>
        public void InitActionSynthesis(ActionView actionView)
        {
            ActionInfoLevels actionInfoLevels = CalculateActionInfoLevelForProdFact(actionView);
            HashSet<Guid> plotIds = null;
            HashSet<Guid> supplyTypeIds = null;
            HashSet<Guid> equipmentTypeIds = null;
            HashSet<Guid> thirdTypeIds = null;
            HashSet<Guid> harvestTypeIds = null;
            // When every collection is already present nothing is loaded, and the lookups below
            // are not initialised either.
            if (actionInfoLevels != ActionInfoLevels.Base)
            {
                Lanlavik.Data.BusinessResult businessResult;
                // Loads only this action at Minimal level with just the missing collections.
                ActionCollection actionCollection = ServiceProviderHelper<Core.Action.IInputActionService>.Instance.LoadActions(new List<Guid> { actionView.Id }, Common.LoadingLevel.Minimal, actionInfoLevels, null, out businessResult);
                if (!businessResult.HasViolations())
                {
                    // First assumes the service returned the action whenever there are no
                    // violations; an empty collection would throw here.
                    var action = actionCollection.First();
                    // Each flagged collection replaces the entity's collection and raises its own
                    // property change, so bindings see the new list.
                    if ((actionInfoLevels & ActionInfoLevels.Supply) == ActionInfoLevels.Supply)
                    {
                        actionView.Entity.ActionSupplies = action.ActionSupplies;
                        ActionView.ActionSuppliesProperty.RaiseProperty(actionView);
                    }
                    if ((actionInfoLevels & ActionInfoLevels.Equipment) == ActionInfoLevels.Equipment)
                    {
                        actionView.Entity.ActionEquipments = action.ActionEquipments;
                        ActionView.ActionEquipmentsProperty.RaiseProperty(actionView);
                    }
                    if ((actionInfoLevels & ActionInfoLevels.Third) == ActionInfoLevels.Third)
                    {
                        actionView.Entity.ActionThirds = action.ActionThirds;
                        ActionView.ActionThirdsProperty.RaiseProperty(actionView);
                    }
                    if ((actionInfoLevels & ActionInfoLevels.Harvest) == ActionInfoLevels.Harvest)
                    {
                        actionView.Entity.ActionHarvests = action.ActionHarvests;
                        ActionView.ActionHarvestsProperty.RaiseProperty(actionView);
                    }
                    if (actionInfoLevels.HasFlag(ActionInfoLevels.Weather))
                    {
                        actionView.Entity.ActionWeather = action.ActionWeather;
                        ActionView.ActionWeatherProperty.RaiseProperty(actionView);
                    }
                    // Ids are gathered from all collections, including ones that were loaded
                    // before this call. A set stays null when its collection is null or empty, and
                    // null entries and empty ids are skipped.
                    if (actionView.ActionPlots != null && actionView.ActionPlots.Any())
                    {
                        plotIds = new HashSet<Guid>();
                        foreach (var ap in actionView.ActionPlots)
                        {
                            if (ap != null && !ap.PlotId.IsNullOrEmpty())
                            {
                                plotIds.Add(ap.PlotId);
                            }
                        }
                    }

                    if (actionView.ActionSupplies != null && actionView.ActionSupplies.Any())
                    {
                        supplyTypeIds = new HashSet<Guid>();
                        foreach (var ap in actionView.ActionSupplies)
                        {
                            if (ap != null && ap.ProdFactId != Guid.Empty)
                            {
                                supplyTypeIds.Add(ap.ProdFactId);
                            }
                        }
                    }

                    if (actionView.ActionEquipments != null && actionView.ActionEquipments.Any())
                    {
                        equipmentTypeIds = new HashSet<Guid>();
                        foreach (var ap in actionView.ActionEquipments)
                        {
                            if (ap != null && ap.ProdFactId != Guid.Empty)
                            {
                                equipmentTypeIds.Add(ap.ProdFactId);
                            }
                        }
                    }

                    if (actionView.ActionThirds != null && actionView.ActionThirds.Any())
                    {
                        thirdTypeIds = new HashSet<Guid>();
                        foreach (var ap in actionView.ActionThirds)
                        {
                            if (ap != null && ap.ProdFactId != Guid.Empty)
                            {
                                thirdTypeIds.Add(ap.ProdFactId);
                            }
                        }
                    }
                    if (actionView.ActionHarvests != null && actionView.ActionHarvests.Any())
                    {
                        harvestTypeIds = new HashSet<Guid>();
                        foreach (var ah in actionView.ActionHarvests)
                        {
                            if (ah != null && !ah.ProdFactId.IsNullOrEmpty())
                            {
                                harvestTypeIds.Add(ah.ProdFactId);
                            }
                        }
                    }

                    // Lookups are initialised for the current harvest year at PlotRotation level,
                    // and any violations go into the same BusinessResult as the load.
                    ActionSupportUIHelper.InitializeActionLookups<Common.Parcels.Plot.Plot, PlotView, InputPlotModule>(
                        null, plotIds, equipmentTypeIds, thirdTypeIds, supplyTypeIds, harvestTypeIds,
                        CurrentHarvestYearId, PlotInfoLevels.PlotRotation, this, businessResult);
                    // Raises every property change after the lookups exist, so computed displays
                    // can resolve the new ids.
                    ActionView.ActionViewInstance.RaisePropertiesChanged(actionView);
                }
                // Violations from the load or from lookup initialisation are thrown here; on a
                // failed load the collections above are left untouched.
                if (businessResult.HasViolations())
                {
                    ThrowBusinessResult(businessResult);
                }
            }
        }

        /// <summary>
        /// Fills the caller's dictionary and returns the merged result, so the caller must check it
        /// before relying on the dictionary.
        /// </summary>
        private BusinessResult LoadActionDataInternal(HashSet<Guid> plotIds, Dictionary<Guid, ActionCollection> plotIdsAndActions)
        {
            // RespectThreshold is false and the statuses come from the current action filter
            // settings; diagnosis info is requested with the plots.
            var plotFilter = new PlotFilter
                             {
                                 Ids = plotIds,
                                 RespectThreshold = false,
                                 ActionStatuses = ActionFilterSettings.ActionStatuses,
                                 LoadingLevel = LoadingLevel.Light,
                                 WithDiagnosisInfo = true
                             };
            var businessResult = new BusinessResult();
            var actionFilter = ActionHelper.GetActionFilter(plotFilter, plotIds.ToList());
            // A user without rights on all actions only gets actions for the current third user
            // id.
            if (!InputActionModule.GetHasRightOnAllActions())
            {
                actionFilter.ThirdIds = new List<Guid>() { PVContextManager.GetCurrentThirdUserId() };
            }
            // Actions are loaded in parallel under the ActionPlot threshold concept, and the
            // loader result is merged into the local result.
            var asyncBusinessResult = LoaderManager.Load(LoadingType.Parallel, ThresholdConcept.ActionPlot, actionFilter, ServiceProviderHelper<IInputActionService>.Instance);
            businessResult.Merge(asyncBusinessResult);
            if (businessResult.IsSuccess && asyncBusinessResult.Value != null)
            {
                // Every requested plot gets an entry even when it has no actions; existing entries
                // are kept and appended to, not replaced.
                foreach (var plotId in plotIds)
                {
                    if (!plotIdsAndActions.ContainsKey(plotId))
                        plotIdsAndActions.Add(plotId, new ActionCollection());
                }

                foreach (Common.Action.Action action in asyncBusinessResult.Value)
                {
                    // An action linked to several requested plots is deep-copied into each plot's
                    // collection: action A on plots P1 and P2 gives one copy under P1 and another
                    // under P2.
                    foreach (Common.Action.ActionPlot actionPlot in action.ActionPlots)
                    {
                        if (plotIds.Contains(actionPlot.PlotId))
                            plotIdsAndActions[actionPlot.PlotId].Add(action.DeepCopy());
                    }
                }
            }

            // On failure the dictionary is left unchanged and the returned result carries the
            // violations.
            return businessResult;
        }
    }
}
