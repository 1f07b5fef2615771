/*
 * Handles edits made to the action currently open in the module: a supply's product being changed,
 * quantities on thirds, harvest and supply supports, a support's persistence, a plot's growth
 * stage and the action's duration. Every handler works on CurrentItems.CurrentItem and its child
 * collections, and calls BeginEdit on a child view before writing to it. Changes to the supply
 * product, support quantities and growth stage end by recomputing derived data on the action,
 * through RefreshFertiCoefficients or UpdateActionIsBellatroPreco. A duration change ends by
 * raising NeedActionCostsRefreshed later, through the dispatcher.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Action.PostTreatment;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Classe du module de saisie des actions.
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, InputAction.ActionView>, ICropProvider
    {
        #region Event handlers


        [SuppressMessage("Reliability", "CA2000:Supprimer les objets avant de sortir de leur étendue", Justification = "Reviewed. Suppression is OK.")]
        private void ProdFactIdActionSupplyChanged(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, Guid> e)
        {
            // Becomes true only when a current supply was processed below, and later decides
            // whether ferti coefficients are refreshed.
            bool isPostTreatmentUpdated = false;
            // With no current supply, nothing on the supply is rewritten, but the burying delays,
            // the supply lookup invalidation and UpdateActionIsBellatroPreco still run.
            if (CurrentItems.CurrentItem.ActionSupplies != null && CurrentItems.CurrentItem.ActionSupplies.CurrentItem != null)
            {
                // Read before the product switch resets the totals, so the post-treatment
                // quantities can be restored at the end of this block.
                var currentQuantities = ActionPostTreatmentUIRule.GetCurrentPostTreatmentQuantities(CurrentItems.CurrentItem.ActionSupplies.CurrentItem);
                // A newly added supply row first gets one support entry per action plot, so the
                // product id set below reaches every plot.
                if (e.EntityView.IsAdding)
                {
                    AddSupportsToActionSupplyView(e.EntityView);
                    if (e.EntityView.IsPostTreatment)
                    {
                        e.EntityView.InitializePostTreatmentQuantities();
                    }
                }
                else if (e.OldValue != Guid.Empty)
                {
                    // Only a replaced, non-empty product id is recorded; a new row has no previous
                    // product to remember.
                    _oldSupplyIds.Add(e.OldValue);
                }

                if (e.CurrentValue != Guid.Empty)
                {
                    // When the new id is empty, the supports keep their old product id and the
                    // totals are not reset.
                    SetActionSupplyViewPropertiesOnProdFactIdChanged(e.EntityView, e.CurrentValue);
                }

                // The target belonged to the previous product, so it is cleared before the lookup
                // below runs.
                CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupplyTargetId = null;
                // Targets are restricted to the action's crops, the new product and the action's
                // start date; unapproved targets appear only when the user setting equals 1.
                var filter = new LookupActionSupplyTargetFilter()
                {
                    DataKinds = DataKinds.Standard,
                    LoadingLevel = LoadingLevel.External,
                    DisplayUnapprovedTargets = ActionSettings.ActionUserSettings.IsUnlicensedTargetShowed == 1,
                    CropIds = CurrentItems.CurrentItem.ActionCropHarvestIds,
                    PhytoId = CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId,
                    ActionDate = CurrentItems.CurrentItem.ActionDescription.StartingDate
                };

                var targetResult = LookupActionSupplyTargetDataProviderDescription.GetEntities(filter, out BusinessResult targetBusinessResult);
                // Violations are thrown. Exactly one matching target is chosen automatically; zero
                // or several leave the target null for the user to pick.
                if (targetBusinessResult.HasViolations())
                {
                    ThrowBusinessResult(targetBusinessResult);
                }
                else if (targetResult != null && targetResult.Count() == 1)
                {
                    // Edit mode is opened only if it is not already open, so the assignment is
                    // made inside an edit.
                    if (!CurrentItems.CurrentItem.ActionSupplies.CurrentItem.IsEditing)
                    {
                        CurrentItems.CurrentItem.ActionSupplies.CurrentItem.BeginEdit();
                    }

                    CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ActionSupplyTargetId = targetResult.First().ActionSupplyTargetId;
                }

                CurrentItems.CurrentItem.SaveActionProdFactsIsDetailedValues();

                // Only on the first assignment of a product (old id empty, new id set) is the
                // support supply data updated for the support ids of all plots.
                if (e.OldValue == Guid.Empty && !e.CurrentValue.IsNullOrEmpty())
                {
                    CurrentItems.CurrentItem.UpdateActionSupportSupplyData(CurrentItems.CurrentItem.ActionPlots.Select(item => item.SupportId).ToList(), null);
                }

                isPostTreatmentUpdated = true;
                // Restores the quantities captured before the product change.
                ActionPostTreatmentUIRule.ApplyPostTreatmentQuantities(CurrentItems.CurrentItem.ActionSupplies.CurrentItem, currentQuantities);
            }

            UpdateBurryingModeDelays();

            if (isPostTreatmentUpdated)
            {
                // Limited to the newly selected product id.
                CurrentItems.CurrentItem.RefreshFertiCoefficients(ActionModes.NewSupplyById, new List<Guid> { e.CurrentValue });
            }

            // Both cached entities and cached queries of the supply lookup are discarded, so the
            // next read fetches fresh data.
            LookupSupplyDataProviderDescription.Invalidate();
            LookupSupplyDataProviderDescription.InvalidateAllQueries();
            UpdateActionIsBellatroPreco();
        }

        [SuppressMessage("Reliability", "CA2000:Supprimer les objets avant de sortir de leur étendue", Justification = "Reviewed. Suppression is OK.")]
        private void AddSupportsToActionSupplyView(ActionSupplyView asv)
        {
            // Each entry carries only the plot's SupportId; its ProdFactId is filled in later by
            // SetActionSupplyViewPropertiesOnProdFactIdChanged.
            var supports = new ActionSupportProdFactCollection<ActionSupportSupply>();
            foreach (var item in CurrentItems.CurrentItem.ActionPlots)
            {
                supports.Add(new ActionSupportSupply() { SupportId = item.SupportId });
            }

            // Outside an edit the collection is stored without starting one; during an edit, child
            // views are built from the entities within that ongoing edit.
            if (!asv.IsEditing)
            {
                asv.SetValueWithoutEdit(ActionSupplyView.ActionSupportProdFactsProperty, supports);
            }
            else
            {
                ActionSupplyView.ActionSupportProdFactsProperty.CreateViewFromEntity(asv, supports);
            }
        }

        /// <summary>
        /// Propagates the new product id to every support and resets the totals, Pmg, sowing
        /// density and target, since they refer to the previous product.
        /// </summary>
        private static void SetActionSupplyViewPropertiesOnProdFactIdChanged(ActionSupplyView asv, Guid supplyId)
        {
            if (asv.ActionSupportProdFacts != null)
            {
                foreach (var item in asv.ActionSupportProdFacts)
                {
                    item.BeginEdit();
                    item.ProdFactId = supplyId;
                }
            }

            asv.TotalActionRatio = decimal.Zero;
            asv.TotalActionQuantity = decimal.Zero;
            asv.Pmg = null;
            asv.TotalActionSowingDensity = null;

            asv.ActionSupplyTargetId = null;

            // The values above are assigned directly, so change notifications are raised here for
            // the UI.
            ActionSupplyView.ActionProdFactViewInstance.RaisePropertiesChanged(asv);
        }


        /// <summary>
        /// Copies per-support quantities from the single third onto equipment. This happens only
        /// when that third is detailed, its total equals the action duration and its support
        /// quantities add up to that total. For example, with a duration of 8 and the third split 5
        /// on support A and 3 on support B, every detailed equipment whose total is 8 gets A=5 and
        /// B=3.
        /// </summary>
        private void Quantity_ActionSupportThird_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportThird, ActionSupportThirdView, decimal> e)
        {
            if (CurrentItems.CurrentItem.ActionThirds.Count == 1
                && CurrentItems.CurrentItem.ActionThirds.CurrentItem.TotalActionQuantity == CurrentItems.CurrentItem.ActionDescription.Duration
                && CurrentItems.CurrentItem.ActionThirds.CurrentItem.IsDetailed
                && CurrentItems.CurrentItem.ActionThirds.CurrentItem.AreSupportQuantitiesAndTotalActionQuantityEqual())
            {
                // Without equipment there is nothing to align.
                if (CurrentItems.CurrentItem.ActionEquipments.IsNullOrEmpty())
                {
                    return;
                }

                foreach (var actionEquipment in CurrentItems.CurrentItem.ActionEquipments)
                {
                    if (actionEquipment.IsDetailed && actionEquipment.TotalActionQuantity == CurrentItems.CurrentItem.ActionDescription.Duration)
                    {
                        foreach (var actionSupportEquipment in actionEquipment.ActionSupportProdFacts)
                        {
                            foreach (var actionSupportThird in CurrentItems.CurrentItem.ActionThirds[0].ActionSupportProdFacts)
                            {
                                if (actionSupportThird.SupportId == actionSupportEquipment.SupportId)
                                {
                                    actionSupportEquipment.BeginEdit();
                                    actionSupportEquipment.Quantity = actionSupportThird.Quantity;
                                    actionEquipment.BeginEdit();
                                    // Only the first third support with a matching SupportId is
                                    // used for each equipment support.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void Quantity_ActionSupportHarvest_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportHarvest, ActionSupportHarvestView, decimal> e)
        {
            // Ratio is the quantity per worked surface, e.g. 20 on a surface of 4 gives 5; if the
            // plot is missing or its surface is null or zero, the ratio is left unchanged.
            var plot = CurrentItems.CurrentItem.ActionPlots.FirstOrDefault(actionPlotView1 => actionPlotView1.SupportId == e.EntityView.SupportId);
            if (plot != null && plot.WorkedSurface.GetValueOrDefault() > decimal.Zero)
            {
                e.EntityView.Ratio = e.CurrentValue / plot.WorkedSurface.Value;
            }

            UpdateActionIsBellatroPreco();
        }

        private void Quantity_ActionSupportSupply_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal> e)
        {
            // Events can arrive when no action is open; nothing is updated then.
            if (CurrentItems.CurrentItem == null)
            {
                return;
            }

            var currentValue = e.CurrentValue;
            var plot = CurrentItems.CurrentItem.ActionPlots.FirstOrDefault(actionPlotView1 => actionPlotView1.SupportId == e.EntityView.SupportId);

            // The quantity is divided by the product's water conversion factor before it is
            // compared with the converted surface; a quantity of 100 with a factor of 10 on a
            // converted surface of 2 gives a ratio of 5.
            currentValue /= LookupSupplyDataProviderDescription.GetConversionForWaterSupply(e.EntityView.ProdFactId);

            if (plot != null && plot.ConvertedWorkedSurface.GetValueOrDefault() > decimal.Zero)
            {
                e.EntityView.Ratio = currentValue / plot.ConvertedWorkedSurface.Value;
            }

            UpdateActionIsBellatroPreco();
        }

        private void PersistenceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportSupply, ActionSupportSupplyView, int?> e)
        {
            if (CurrentItems.CurrentItem == null)
            {
                return;
            }

            // The first supply with the same product id gets its global persistence notification,
            // so its aggregated value is read again; if none matches, null is passed.
            var actionSupplyView = CurrentItems.CurrentItem.ActionSupplies.FirstOrDefault(item => item.ProdFactId == e.EntityView.ProdFactId);
            ActionSupplyView.GlobalPersistenceProperty.RaiseProperty(actionSupplyView);
        }
        /// <summary>
        /// Spreads the chosen growth stage to every plot of the same crop name that has no stage
        /// yet, and remembers the choice per crop name in CropNameGrowthStageDictionary.
        /// </summary>
        private void GrowthStageIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionPlot, ActionPlotView, Guid?> e)
        {
            // identifier la culture correspondante
            var entityPlot = LookupPlotDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionPlots.CurrentItem.PlotId);
            if (entityPlot != null)
            {
                string cropName = entityPlot.CropName;

                // Appliquer
                foreach (var actionPlotView in CurrentItems.CurrentItem.ActionPlots)
                {
                    // Each plot is looked up again; a plot whose lookup fails is skipped, and a
                    // stage that is already set is never overwritten.
                    entityPlot = LookupPlotDataProviderDescription.GetEntity(actionPlotView.PlotId);
                    if (entityPlot != null && entityPlot.CropName == cropName &&
                        (!actionPlotView.GrowthStageId.HasValue || actionPlotView.GrowthStageId == Guid.Empty))
                    {
                        actionPlotView.BeginEdit();
                        actionPlotView.GrowthStageId = e.CurrentValue;
                    }
                }

                // A null crop name is not stored, since a Dictionary key cannot be null.
                if (cropName != null)
                {
                    if (CropNameGrowthStageDictionary == null)
                        CropNameGrowthStageDictionary = new Dictionary<string, Guid?>();
                    // Removing and then adding replaces the stored stage, and a null stage is
                    // recorded as well.
                    if (CropNameGrowthStageDictionary.ContainsKey(cropName))
                        CropNameGrowthStageDictionary.Remove(cropName);
                    if (e.CurrentValue == null)
                        CropNameGrowthStageDictionary.Add(cropName, null);
                    else CropNameGrowthStageDictionary.Add(cropName, e.CurrentValue.Value);
                }
            }

            // Supplies are loaded first when they have not been loaded yet, so the refresh below
            // has data to work on.
            if (CurrentItems.CurrentItem.ActionSupplies == null)
                ActionSuppliesProperty_LoadingValueOnVisible(this, null);
            // The refresh is limited to the support of the plot that changed.
            CurrentItems.CurrentItem.RefreshFertiCoefficients(ActionModes.NewSupplyById, null, new List<Guid>() { e.EntityView.SupportId }, true);
        }

        private void DurationProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, int?> e)
        {
            // Only a previous duration of exactly 0 seeds the quantities; a null previous value
            // does not match 0.
            if (e.OldValue == 0)
            {
                var businessResult = new BusinessResult();
                // For an existing action, equipment and thirds that are not yet loaded are loaded
                // first, with their flags combined; a new action skips the loading.
                if (!CurrentItems.CurrentItem.IsAdding)
                {
                    var infoLevel = ActionInfoLevels.None;
                    if (CurrentItems.CurrentItem.ActionEquipments == null)
                    {
                        infoLevel = infoLevel | ActionInfoLevels.ActionEquipments;
                    }

                    if (CurrentItems.CurrentItem.ActionThirds == null)
                    {
                        infoLevel = infoLevel | ActionInfoLevels.ActionThirds;
                    }
                    LoadActionDetail(CurrentItems.CurrentItem, infoLevel, null, businessResult);
                }
                SetActionDuration(CurrentItems.CurrentItem.ActionThirds, e.CurrentValue);
                SetActionDuration(CurrentItems.CurrentItem.ActionEquipments, e.CurrentValue);
            }

            // Costs are refreshed on every duration change, not only on the first one.
            OnNeedActionCostsRefreshed();
        }
        public event EventHandler<EventArgs> NeedActionCostsRefreshed;

        /// <summary>
        /// Checks for subscribers, then queues the call on the current thread's dispatcher at
        /// Loaded priority; the null check is repeated because subscribers may leave before the
        /// call runs.
        /// </summary>
        public void OnNeedActionCostsRefreshed()
        {
            if (NeedActionCostsRefreshed != null)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                {
                    NeedActionCostsRefreshed?.Invoke(this, new EventArgs());
                }), DispatcherPriority.Loaded);
            }
        }

        private static void SetActionDuration<TEntity, TEntityView, TSupportEntity, TSupportEntityView>(IEnumerable<ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>> actionProdFactViews,
                                                                                                        int? value)
            where TEntity : ActionProdFact<TSupportEntity>
            where TEntityView : ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>
            where TSupportEntity : ActionSupportProdFact, new()
            where TSupportEntityView : ActionSupportProdFactView<TSupportEntity, TSupportEntityView>
        {
            // Every view is set to the duration only when all totals are zero; if any total is
            // non-zero, the whole collection is left as it is. A null duration becomes 0.
            if (actionProdFactViews != null && actionProdFactViews.Any())
            {
                if (!actionProdFactViews.Any(item => item.TotalActionQuantity != decimal.Zero))
                {
                    foreach (var actionProdFactView in actionProdFactViews)
                    {
                        actionProdFactView.BeginEdit();
                        actionProdFactView.TotalActionQuantity = value ?? 0;
                        // Provoquer la mise à jour de la propriété CostFormulae de l'équipement
                        actionProdFactView.SimulateEditing = !actionProdFactView.SimulateEditing;
                        // Each view's edit is closed right away, so the toggled flag and the new
                        // total are committed together.
                        actionProdFactView.EndEdit();
                    }
                }
            }
        }
        #endregion
    }
}
