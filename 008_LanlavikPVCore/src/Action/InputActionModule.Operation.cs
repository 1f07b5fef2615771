/*
 * Reacts to a change of an action's operation by bringing the current action's dependent data into
 * line with the newly chosen operation. OperationIdPropertyChanged looks up the new and old
 * operations and, only when the new one is found, runs the Manage* helpers in turn on
 * CurrentItems.CurrentItem and the changed description view. Surface-kind and production-fact
 * messages gather in one BusinessResult, which gates the fertilisation ceiling recalculation.
 * Whether or not the operation resolved, it then erases piece-work quantities, asks for a cost
 * refresh and clears good practices, drying and flooding dates, supply details and phenological
 * stages. Most helpers call BeginEdit on a view before assigning to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Action.PostTreatment;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Action
{
    /// <content>
    /// Contains <see cref="InputActionModule"/> code.
    /// </content>
    public partial class InputActionModule
    {
        /// <summary>
        /// Operation ID has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OperationIdPropertyChanged(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, Guid> e)
        {
            // Both the new and the previous operation ids are resolved here, because several
            // helpers compare old and new settings.
            var operation = LookupOperationDataProviderDescription.GetEntity(e.CurrentValue);
            var oldOperation = LookupOperationDataProviderDescription.GetEntity(e.OldValue);

            if (operation != null)
            {
                ManageFertiDataOnOperationChanged(e, operation);

                // Harvest clean-up needs a previous operation to compare against, so it is skipped
                // on the first choice of an operation.
                if (oldOperation != null && CurrentItems.CurrentItem != null)
                {
                    DeleteHarvestsOnOperationChanged(operation, oldOperation);
                }

                if (operation.SupportKindId != CurrentItems.CurrentItem.ActionDescription.SupportKindId)
                {
                    CurrentItems.CurrentItem.ActionDescription.SupportKindId = operation.SupportKindId;
                }

                ManageSowingDensityAndRatioOnOperationChanged(e, operation, oldOperation);

                ManageDrenchVolumeOnOperationChanged(e, operation, oldOperation);

                ManageTargetIdOnOperationChanged(operation, oldOperation);

                BusinessResult result = new BusinessResult();

                // Surface-kind messages are merged first, so the production-fact initialisation
                // below adds to the same result.
                result.Merge(ManageSurfaceKindsOnOperationChanged(operation));

                InitOperationProdFacts(e.EntityView.GetActionView(), e.CurrentValue, result);

                // The fertilisation ceiling cells are only recalculated when the merged result
                // passes CheckBusinessResult.
                if (CheckBusinessResult(result))
                {
                    CalcFertiCeilingCellRightType();
                }

                var currentActionView = e.EntityView.GetActionView();

                if (currentActionView != null)
                {
                    ActionPostTreatmentUIRule.OperationIdChanged(currentActionView, oldOperation, operation);
                }
            }

            // The steps from here run even when the new operation could not be resolved, for
            // example when the id was cleared.
            ErasePieceWorkQuantity();

            OnNeedActionCostsRefreshed();

            var actionView = e.EntityView.GetActionView();

            ClearGoodPractice(actionView);
            ClearDryngDateAndFloodingDate(actionView);

            // The flag is true only when both operations exist and share the same NationalId; in
            // that case ClearSupplySiexInfos keeps the treatment origin and date.
            bool isNationalIdDifferent = false;
            if (oldOperation != null && operation != null)
            {
                isNationalIdDifferent = operation.NationalId == oldOperation.NationalId;
            }

            ClearSupplySiexInfos(actionView, isNationalIdDifferent);
            ClearPhenologicalStageId(actionView, oldOperation, operation);

            // Completion of a new action runs only when an operation is picked for the first time
            // while the current item is being added.
            if (oldOperation == null && operation != null && CurrentItems.CurrentItem.IsAdding)
            {
                CompleteRealized.CompleteCurrentAddingAction();
            }
        }

        /// <summary>
        /// Stages are cleared only when moving away from a Realization kind: the old operation was
        /// Realization and the new one is missing or of another kind. Moving from Realization to
        /// Realization keeps them.
        /// </summary>
        private static void ClearPhenologicalStageId(ActionView currentActionView, LookupOperation oldOperation, LookupOperation operation)
        {
            // The Realization kind's data value is a string, so it is parsed to compare with the
            // integer OperationKindId.
            var intkind = int.Parse(EnumHelper.GetDataValue(OperationKinds.Realization));
            if (oldOperation != null && oldOperation.OperationKindId == intkind && (operation == null || operation.OperationKindId != intkind))
            {
                foreach (ActionPlotView actionPlotView in currentActionView.ActionPlots)
                {
                    actionPlotView.PhenologicalStageId = null;
                }
            }
        }

        /// <summary>
        /// Each supply is put into edit mode and its application method, R10Waste, sludge flag,
        /// producer and effluent treatment are reset on every operation change.
        /// </summary>
        private static void ClearSupplySiexInfos(ActionView currentActionView, bool isNationalIdDifferent)
        {
            if (currentActionView?.ActionSupplies != null)
            {
                foreach (ActionSupplyView actionSupplyView in currentActionView.ActionSupplies)
                {
                    actionSupplyView.BeginEdit();
                    actionSupplyView.FertilizerApplicationMethodId = null;
                    actionSupplyView.R10Waste = null;
                    actionSupplyView.SludgeApplication = false;
                    actionSupplyView.ProducerId = null;
                    actionSupplyView.EffluentTreatmentId = null;

                    // Treatment origin and date survive only when the flag passed by the caller is
                    // true.
                    if (isNationalIdDifferent == false)
                    {
                        actionSupplyView.TreatmentOriginId = null;
                        actionSupplyView.TreatmentDate = null;
                    }
                }
            }
        }

        /// <summary>
        /// Both dates are cleared whenever a CuadernoAction is present, even if they are already
        /// null.
        /// </summary>
        private static void ClearDryngDateAndFloodingDate(ActionView actionView)
        {
            if (actionView != null && actionView.CuadernoAction != null)
            {
                actionView.CuadernoAction.BeginEdit();
                actionView.CuadernoAction.DryingDate = null;
                actionView.CuadernoAction.FloodingDate = null;
            }
        }

        private static void ClearGoodPractice(ActionView actionView)
        {
            // Edit mode is started only when there really are good practices to remove, so an
            // empty list causes no edit.
            if (actionView != null
                && actionView.CuadernoAction != null
                && actionView.CuadernoAction.GoodPracticeIds != null
                && actionView.CuadernoAction.GoodPracticeIds.Any())
            {
                actionView.CuadernoAction.BeginEdit();
                actionView.CuadernoAction.GoodPracticeIds = null;
            }
        }

        /// <summary>
        /// Works out a surface kind for each plot of the current action and assigns it. An
        /// operation-level SurfaceKindId wins; otherwise the plot's own surface kind is used, but
        /// only if it is of kind Unknow. Load messages are returned for the caller to merge.
        /// </summary>
        private BusinessResult ManageSurfaceKindsOnOperationChanged(LookupOperation lookupOperation)
        {
            BusinessResult result = new BusinessResult();

            var plotRange = new HashSet<EntityKey>();
            BusinessResult operationResultLoaded;
            LookupPlotSurfaceKind lookupPlotSurfaceKind;

            var listToKeep = new List<LookupPlotSurfaceKind>();

            var actionView = CurrentItems.CurrentItem;

            // This is a deferred query, so it is enumerated again in the assignment loop below;
            // plots without a PlotId are skipped in both places.
            var plots = actionView.ActionPlots.Where(item => !item.PlotId.IsNullOrEmpty());

            foreach (var plot in plots)
            {
                if (!lookupOperation.SurfaceKindId.IsNullOrEmpty())
                {
                    // When the operation fixes a surface kind, no data is read for the plot, and
                    // the same Id is paired with each plot.
                    listToKeep.Add(new LookupPlotSurfaceKind { Id = lookupOperation.SurfaceKindId, PlotId = plot.PlotId });
                }
                else
                {
                    var operationResult = LookupPlotSurfaceKindDataProviderContextDescription.GetEntities(new LookupPlotSurfaceKindFilter
                    {
                        SurfaceKinds = Common.Parcels.Plot.SurfaceKinds.Unknow,
                        PlotIds = new HashSet<Guid> { plot.PlotId },
                        LoadingLevel = LoadingLevel.Standard
                    }, out operationResultLoaded);

                    result.Merge(operationResultLoaded);

                    // Only the first returned surface kind is considered, and it is kept only if
                    // its kind is still Unknow.
                    lookupPlotSurfaceKind = operationResult.FirstOrDefault();
                    if (lookupPlotSurfaceKind != null && lookupPlotSurfaceKind.SurfaceKind == Common.Parcels.Plot.SurfaceKinds.Unknow)
                    {
                        listToKeep.Add(new LookupPlotSurfaceKind { Id = lookupPlotSurfaceKind.Id, PlotId = plot.PlotId });
                    }
                }
            }

            if (listToKeep.Any())
            {
                foreach (var lookupPlotSurfaceKindItem in listToKeep)
                {
                    // Keys are built from the Id and PlotId pairs collected above; the HashSet
                    // drops duplicate keys.
                    plotRange.Add(EntityKey.Create(lookupPlotSurfaceKindItem));
                }

                var filter = new LookupPlotSurfaceKindFilter
                {
                    IdsToLoad = plotRange,
                    LoadingLevel = LoadingLevel.Identity
                };

                // Plot settings add their managed-property criteria to the filter before loading.
                PlotRule.InitSurfaceKindFilterManagedProperty(filter, PlotSettings);

                // Only the load's messages are used here. The values assigned to the plots come
                // from listToKeep.
                InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription).GetEntities(
                    filter,
                    out operationResultLoaded);

                result.Merge(operationResultLoaded);
                CheckBusinessResult(result);

                foreach (ActionPlotView actionPlotView in plots)
                {
                    // Find takes the first entry for the plot; plots with no entry keep their
                    // current surface kind.
                    lookupPlotSurfaceKind = listToKeep.Find(item => item.PlotId == actionPlotView.PlotId);
                    if (lookupPlotSurfaceKind != null)
                    {
                        actionPlotView.BeginEdit();
                        actionPlotView.SurfaceKindId = lookupPlotSurfaceKind.Id;
                        actionPlotView.PlotSurfaceId = EntityKey.Create(lookupPlotSurfaceKind);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the new operation's default drench volume per hectare when it has one and the
        /// current value is 0, or there is no old operation or old default, or the current value
        /// still equals the old default. For example, old default 200, current 200 and new default
        /// 300 gives 300, while a current value of 250 is kept.
        /// </summary>
        private static void ManageDrenchVolumeOnOperationChanged(UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, Guid> e, LookupOperation lookupOperation, LookupOperation lookupOldOperation)
        {
            if ((e.EntityView.DrenchVolumeByHa == 0m
                || lookupOldOperation == null || !lookupOldOperation.DrenchVolume.HasValue
                || e.EntityView.DrenchVolumeByHa == lookupOldOperation.DrenchVolume.Value)
                && lookupOperation.DrenchVolume.HasValue)
            {
                // Outside edit mode the value is written without starting an edit; inside edit
                // mode the normal setter is used.
                if (e.EntityView.IsEditing == false)
                {
                    e.EntityView.SetValueWithoutEdit(ActionDescriptionView.DrenchVolumeByHaProperty, lookupOperation.DrenchVolume.Value);
                }
                else
                {
                    e.EntityView.DrenchVolumeByHa = lookupOperation.DrenchVolume.Value;
                }

                // This marks that the total drench volume must be recalculated from the new
                // per-hectare value.
                e.EntityView.NeedCalculateDrenchVolume = true;
            }
            else if (lookupOperation.DisplayDrenchVolume == 0)
            {
                e.EntityView.DrenchVolume = 0m;
            }
        }

        /// <summary>
        /// Refreshes sowing density and ratio displays on the supplies when the density unit may
        /// have changed. It is skipped only when a previous operation id exists, the new unit has
        /// no id, and a previous unit was loaded with that same id.
        /// </summary>
        private void ManageSowingDensityAndRatioOnOperationChanged(UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, Guid> e, LookupOperation lookupOperation, LookupOperation lookupOldOperation)
        {
            LookupUnit lookupUnit = LookupUnitDataProviderApplicationDescription.GetEntity(lookupOperation.PMGandDensityUnitId);

            LookupUnit lookupUnitOld = null;
            if (GuidHelper.IsNullOrEmpty(e.OldValue) == false && lookupOldOperation != null)
            {
                lookupUnitOld = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(lookupOldOperation.PMGandDensityUnitId);
            }

            if (GuidHelper.IsNullOrEmpty(e.OldValue)
                || GuidHelper.IsNullOrEmpty(lookupUnit?.Id) == false
                || lookupUnitOld == null
                || lookupUnitOld.Id != lookupUnit?.Id)
            {
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionSupplies != null)
                {
                    foreach (ActionSupplyView actionSupply in CurrentItems.CurrentItem.ActionSupplies)
                    {
                        // Property change notifications are raised without changing the stored
                        // value, so bound totals are recomputed with the new unit.
                        ActionSupplyView.TotalActionSowingDensityProperty.RaiseProperty(actionSupply);
                        if (actionSupply.ActionSupportProdFacts != null)
                        {
                            foreach (ActionSupportSupplyView actionSupportSupply in actionSupply.ActionSupportProdFacts)
                            {
                                ActionSupportSupplyView.SowingDensityProperty.RaiseProperty(actionSupportSupply);
                                // Each support supply recomputes its ratio after its sowing
                                // density notification.
                                actionSupportSupply.UpdateRatio();
                            }
                        }
                    }
                }
            }
        }

        private void ManageTargetIdOnOperationChanged(LookupOperation lookupOperation, LookupOperation lookupOldOperation)
        {
            // Without supplies or a previous operation there is no target to clear.
            if (CurrentItems.CurrentItem?.ActionSupplies == null || lookupOldOperation == null)
            {
                return;
            }

            // Targets are cleared only when the target field goes from shown (DisplayTarget 1) to
            // any other value; supplies with no target are left out of edit mode.
            if (lookupOldOperation.DisplayTarget == 1
                && lookupOperation.DisplayTarget != 1)
            {
                foreach (var actionSupply in CurrentItems.CurrentItem.ActionSupplies)
                {
                    if (actionSupply.TargetId != null)
                    {
                        actionSupply.BeginEdit();
                        actionSupply.TargetId = null;
                    }
                }
            }
        }

        /// <summary>
        /// Fertilisation and APD operations restore AdviceId from the stored entity; any other kind
        /// clears it from the view. The kind enums are compared through their string values
        /// converted to int with the invariant culture.
        /// </summary>
        private static void ManageFertiDataOnOperationChanged(UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, Guid> e, LookupOperation lookupOperation)
        {
            if (lookupOperation.OperationKindId != Convert.ToInt32(OperationKinds.Fertilisation.StringValueOf(), System.Globalization.CultureInfo.InvariantCulture)
                    && lookupOperation.OperationKindId != Convert.ToInt32(OperationKinds.APD.StringValueOf(), System.Globalization.CultureInfo.InvariantCulture))
            {
                if (!e.EntityView.AdviceId.IsNullOrEmpty())
                {
                    e.EntityView.BeginEdit();
                    e.EntityView.AdviceId = null;
                }
            }
            else
            {
                if (!e.EntityView.Entity.AdviceId.IsNullOrEmpty())
                {
                    e.EntityView.BeginEdit();
                    e.EntityView.AdviceId = e.EntityView.Entity.AdviceId;
                }
            }
        }

        private void DeleteHarvestsOnOperationChanged(LookupOperation lookupOperation, LookupOperation lookupOldOperation)
        {
            // The support kind is always copied here; the caller copies it again only if it still
            // differs.
            CurrentItems.CurrentItem.ActionDescription.SupportKindId = lookupOperation.SupportKindId;
            // Harvests are removed only when the harvest section goes from visible (1) to hidden
            // (0).
            if (lookupOldOperation.IsHarvestVisible == 1 && lookupOperation.IsHarvestVisible == 0)
            {
                if (CurrentItems.CurrentItem.ActionHarvests == null)
                {
                    // A missing collection is first seeded, without starting an edit, with one
                    // empty harvest, so BeginEdit and Clear below have a collection to act on.
                    CurrentItems.CurrentItem.SetValueWithoutEdit(ActionView.ActionHarvestsProperty, new ActionHarvestCollection { new ActionHarvest() });
                }

                CurrentItems.CurrentItem.ActionHarvests.BeginEdit();
                CurrentItems.CurrentItem.ActionHarvests.Clear();
            }
        }

        private void ErasePieceWorkQuantity()
        {
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionThirds != null)
            {
                foreach (var item in CurrentItems.CurrentItem.ActionThirds)
                {
                    item.ErasePieceWorkQuantity();
                }
            }
        }

        /// <summary>
        /// Passing null means every plot of the current action is recalculated.
        /// </summary>
        private void CalcFertiCeilingCellRightType()
        {
            CalcFertiCeilingCellRightType(null);
        }

        /// <summary>
        /// Resolves the operation kind of the current action and passes it to each selected plot's
        /// ceiling cell calculation. plotIds limits the plots; null selects all. With no operation
        /// id, or no operation found, the default OperationKinds value is passed.
        /// </summary>
        private void CalcFertiCeilingCellRightType(List<Guid> plotIds)
        {
            if (CurrentItems == null || CurrentItems.CurrentItem == null)
            {
                return;
            }

            OperationKinds operationKinds = default(OperationKinds);

            if (!CurrentItems.CurrentItem.ActionDescription.OperationId.IsNullOrEmpty())
            {
                var operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);

                // When the operation is not found by the first lookup, it is loaded by id with
                // kind, fertilisation and phyto-control information.
                if (operation == null)
                {
                    var filter = new LookupOperationFilter
                    {
                        IdsToLoad = new HashSet<Guid> { CurrentItems.CurrentItem.ActionDescription.OperationId },
                        DataKinds = DataKinds.Standard,
                        LoadingLevel = LoadingLevel.Identity,
                        OperationInfoLevels = OperationInfoLevels.OperationKind | OperationInfoLevels.Fertilization | OperationInfoLevels.PhytoControl
                    };

                    var operationLookupResult = LookupOperationDataProviderDescription.GetEntities(filter, out BusinessResult operationResult);

                    // The loaded operation is used only if the load succeeded and returned exactly
                    // one operation.
                    if (CheckBusinessResult(operationResult) && operationLookupResult.IsNullOrEmpty() == false && operationLookupResult.Count() == 1)
                    {
                        operation = operationLookupResult.First();
                    }
                }

                if (operation != null)
                {
                    // The integer kind id is turned into its invariant string form and mapped back
                    // to the OperationKinds value.
                    operationKinds = EnumHelper.GetValueOfEnum<OperationKinds>(operation.OperationKindId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            if (CurrentItems.CurrentItem.ActionPlots != null)
            {
                foreach (var actionPlot in CurrentItems.CurrentItem.ActionPlots)
                {
                    if (plotIds == null || plotIds.Contains(actionPlot.PlotId))
                    {
                        actionPlot.CalcFertiCeilingCellRightType(operationKinds);
                    }
                }
            }
        }
    }
}
