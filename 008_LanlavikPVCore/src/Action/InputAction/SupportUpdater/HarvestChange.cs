/*
 * Keeps an action's harvest links to fields in step after fields are added, renamed or removed,
 * optionally rescaling quantities. UpdateHarvestData reads harvests, plots and the description
 * through the ActionView set in Action, then runs Added, Updated and Deleted in that order, and
 * each skips a null or empty list. IsQuantityKept decides the quantities. When it is false,
 * renamed links are scaled by the update's Ratio and new links get a share computed from the
 * existing yield per area; when it is true, renamed links keep their quantity and new links start
 * at 0. Each new link is created with a single harvest movement holding its quantity.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Action.HarvestMovement.InputHarvestMovement;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action.InputAction.SupportUpdater
{
    /// <summary>
    /// Tools for the an update of the harvests after surface changes
    /// </summary>
    internal class HarvestChange
    {
        /// <summary>
        /// Action View (where we update harvests).
        /// </summary>
        public ActionView Action { get; set; }

        /// <summary>
        /// State "quantities kept" (if true we don't convert the quantity by plot ratio but we give the same quantity for every plot).
        /// </summary>
        public bool IsQuantityKept { get; set; }

        /// <summary>
        /// Read through Action on each access, so Action must be set before UpdateHarvestData is
        /// called.
        /// </summary>
        private ActionDescriptionView ActionDescription
        {
            get { return Action.ActionDescription; }
        }

        private ListView<ActionHarvestView> ActionHarvests
        {
            get { return Action.ActionHarvests; }
        }

        private ListView<ActionPlotView> ActionPlots
        {
            get { return Action.ActionPlots; }
        }

        public void UpdateHarvestData(List<Guid> addedSupportIds, List<SupportUpdate> updates, List<Guid> deletedSupportIds)
        {
            // Nothing happens while the action has no harvest list.
            if (ActionHarvests == null)
            {
                return;
            }

            Added(addedSupportIds);
            Updated(updates);
            Deleted(deletedSupportIds);
        }

        private void Deleted(List<Guid> deletedSupportIds)
        {
            if (deletedSupportIds == null || !deletedSupportIds.Any())
            {
                return;
            }

            // With no plot left, every harvest is removed and the farm group is reset to
            // Guid.Empty, opening an edit on the description if needed; per-link removal is then
            // skipped.
            if (ActionPlots.Count == 0)
            {
                ActionHarvests.Clear();
                if (!ActionDescription.IsEditing)
                {
                    ActionDescription.BeginEdit();
                }
                ActionDescription.FarmGroupId = Guid.Empty;
                return;
            }

            foreach (var harvest in ActionHarvests)
            {
                // Only harvests with a resource and at least one link are touched; unlike
                // equipment, no quantity is recalculated here.
                if (!harvest.ProdFactId.IsNullOrEmpty() && harvest.ActionSupportProdFacts != null && harvest.ActionSupportProdFacts.Any())
                {
                    foreach (var deletedSupportId in deletedSupportIds)
                    {
                        // At most one link per deleted id is removed; with no match,
                        // FirstOrDefault yields null and Remove receives it.
                        harvest.ActionSupportProdFacts.Remove(harvest.ActionSupportProdFacts.FirstOrDefault(actionSupportProdFact => actionSupportProdFact.SupportId == deletedSupportId));
                    }

                    harvest.ActionSupportProdFacts.ForceEndEditOnAdding();
                    if (harvest.IsDetailed)
                    {
                        ActionHarvestView.ActionSupportProdFactsProperty.RaiseProperty(harvest);
                    }
                }
            }
        }

        private void Updated(List<SupportUpdate> updates)
        {
            if (updates == null || !updates.Any())
            {
                return;
            }

            // ToDictionary keys the updates by old field id and throws ArgumentException if two
            // updates share the same old id.
            Dictionary<Guid, SupportUpdate> updateList = updates.ToDictionary(i => i.OldSupportId);

            foreach (var harvest in ActionHarvests)
            {
                if (!harvest.ProdFactId.IsNullOrEmpty() && harvest.ActionSupportProdFacts != null)
                {
                    foreach (var actionSupportProdFact in harvest.ActionSupportProdFacts)
                    {
                        if (updateList.ContainsKey(actionSupportProdFact.SupportId))
                        {
                            var update = updateList[actionSupportProdFact.SupportId];

                            // On garde les même quantités sur toutes les parcelles 
                            if (!IsQuantityKept)
                            {
                                // A quantity of 40 with a Ratio of 0.5 becomes 20; the quantity is
                                // scaled before the link moves to the new id.
                                actionSupportProdFact.Quantity = actionSupportProdFact.Quantity * update.Ratio;
                            }
                            actionSupportProdFact.UpdateSupportId(update.NewSuppportId);
                        }
                    }
                }
            }
        }

        private void Added(List<Guid> addedSupportIds)
        {
            if (addedSupportIds == null || !addedSupportIds.Any())
            {
                return;
            }

            // With exactly one plot and an operation chosen, existing harvests are cleared and the
            // list is refreshed before any links are added.
            if (ActionPlots != null
                && ActionPlots.Count == 1
                && ActionDescription != null
                && ActionDescription.OperationId != Guid.Empty
                && ActionHarvests.Any())
            {
                ActionHarvests.Clear();
                ActionHarvests.Refresh();
            }

            foreach (var harvest in ActionHarvests)
            {
                if (!harvest.ProdFactId.IsNullOrEmpty())
                {
                    // A harvest with no link collection gets an empty one so the set difference
                    // below can run.
                    if (harvest.ActionSupportProdFacts == null)
                    {
                        ActionHarvestView.ActionSupportProdFactsProperty.CreateViewFromEntity(harvest, new ActionSupportProdFactCollection<ActionSupportHarvest>());
                    }

                    List<Guid> newSupportIds = addedSupportIds.Except(harvest.ActionSupportProdFacts.Select(item => item.SupportId)).ToList();

                    foreach (Guid addedSupportId in newSupportIds)
                    {
                        // Area of the plot holding the added field; FirstOrDefault gives 0 when no
                        // plot has that field id, and a plot with no worked surface makes .Value
                        // throw.
                        decimal previousPlotTotalArea = (ActionPlots.Where(plot => plot.SupportId == addedSupportId).Select(plot => plot.WorkedSurface.Value).FirstOrDefault());
                        decimal previousPlotTotalQuantity = 0;

                        // Sums every movement of every link this harvest already has, including
                        // links added earlier in this loop, so a second new field in the same call
                        // sees the first one's quantity.
                        previousPlotTotalQuantity = harvest.ActionSupportProdFacts.SelectMany(item => item.HarvestMovements).Sum(move => move.Quantity.Value);

                        // Stays 0 when IsQuantityKept is set.
                        decimal quantity = 0;

                        if (!IsQuantityKept && Action.Surface - previousPlotTotalArea != 0)
                        {
                            // Applies the existing yield per area to the new field. For example,
                            // 100 t over a total of 30 ha with a 10 ha new field gives 100 / (30 -
                            // 10) × 10 = 50 t. When the new field is the whole surface, the
                            // quantity stays 0.
                            quantity = (previousPlotTotalQuantity / (Action.Surface - previousPlotTotalArea)) * previousPlotTotalArea;
                        }

                        // Each new link gets one movement with a fresh id, carrying the action,
                        // the harvest resource, the field and the harvest unit.
                        HarvestMovementCollection movements = new HarvestMovementCollection();
                        var movement = new Lanlavik.PV.Common.Action.HarvestMovement
                        {
                            ActionId = Action.Id,
                            HarvestId = harvest.ProdFactId,
                            Quantity = quantity,
                            SupportId = addedSupportId,
                            UnitId = harvest.UnitId,
                            Id = Guid.NewGuid()
                        };
                        movements.Add(movement);

                        // The link is marked Added and shares the harvest's resource and unit.
                        harvest.ActionSupportProdFacts.AddEntity(new ActionSupportHarvest()
                        {
                            ProdFactId = harvest.ProdFactId,
                            SupportId = addedSupportId,
                            UnitId = harvest.UnitId,
                            HarvestMovements = movements
                        }, Lanlavik.Data.ListViewAddState.Added);
                    }
                }
            }
        }
    }
}
