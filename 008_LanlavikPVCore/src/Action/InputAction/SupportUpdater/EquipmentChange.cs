/*
 * Keeps an action's equipment links to fields in step after fields are added, renamed or removed.
 * UpdateEquipmentData is the entry point: it reads the equipment list, plots, description and
 * per-resource detailed flags through the ActionView set in Action. It then runs Added, Updated
 * and Deleted in that order, and each does nothing for a null or empty list. Added may first fill
 * the equipment list from the chosen operation when the first field arrives, then gives each
 * equipment one link per new field. Updated moves links from old to new field ids, and Deleted
 * drops links, or all equipment when no plot is left.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action.InputAction.SupportUpdater
{
    /// <summary>
    /// Tools for the an update of the equipments after surface changes
    /// </summary>
    internal class EquipmentChange
    {
        /// <summary>
        /// Action View (where we update equipments).
        /// </summary>
        public ActionView Action { get; set; }

        /// <summary>
        /// These properties read through Action on every access and hold no state of their own, so
        /// Action must be set before any method runs.
        /// </summary>
        private ActionDescriptionView ActionDescription
        {
            get { return Action.ActionDescription; }
        }
        private ListView<ActionEquipmentView> ActionEquipments
        {
            get { return Action.ActionEquipments; }
        }
        private ListView<ActionPlotView> ActionPlots
        {
            get { return Action.ActionPlots; }
        }
        /// <summary>
        /// Maps an equipment resource id to its detailed flag; Added, Updated and Deleted read it
        /// with the dictionary indexer, which throws KeyNotFoundException for a resource that has
        /// no entry.
        /// </summary>
        private Dictionary<Guid, bool> ActionProdFactIsDetailedList
        {
            get { return Action.ActionProdFactIsDetailedList; }
        }

        /// <summary>
        /// updatedSupportIds maps each old field id to its replacement. While the action has no
        /// equipment list nothing is done, not even the first-field equipment load.
        /// </summary>
        public void UpdateEquipmentData(List<Guid> addedSupportIds, Dictionary<Guid, Guid> updatedSupportIds, List<Guid> deletedSupportIds)
        {
            if (ActionEquipments == null)
            {
                return;
            }

            Added(addedSupportIds);
            Updated(updatedSupportIds);
            Deleted(deletedSupportIds);
        }

        private void Added(List<Guid> addedSupportIds)
        {
            if (addedSupportIds == null || !addedSupportIds.Any())
            {
                return;
            }

            // Runs before the loop so that equipment loaded from the operation also receives links
            // for the added fields.
            FirstSupportAdded();

            foreach (var equipment in ActionEquipments)
            {
                if (equipment.ProdFactId.IsNullOrEmpty())
                {
                    continue;
                }

                bool isDetailed = ActionProdFactIsDetailedList[equipment.ProdFactId];

                // An equipment with no link collection gets an empty one, so the set difference
                // below has something to compare against.
                if (equipment.ActionSupportProdFacts == null)
                {
                    ActionEquipmentView.ActionSupportProdFactsProperty.CreateViewFromEntity(equipment, new ActionSupportProdFactCollection<ActionSupportEquipment>());
                }

                // Except is a set difference that also drops duplicates: added {A, B, B} against
                // existing links {B} leaves {A}.
                List<Guid> newSupportIds = addedSupportIds.Except(equipment.ActionSupportProdFacts.Select(x => x.SupportId)).ToList();

                if (newSupportIds.Count == 0)
                {
                    // This skips only this equipment, which already has every field; later
                    // equipment is still updated.
                    continue;
                }

                foreach (var newSupportId in newSupportIds)
                {
                    equipment.ActionSupportProdFacts.AddEntity(new ActionSupportEquipment()
                    {
                        ProdFactId = equipment.ProdFactId,
                        SupportId = newSupportId
                    }, Lanlavik.Data.ListViewAddState.Added);
                }

                // Quantities are recalculated only for equipment that gained at least one link.
                equipment.UpdateActionSupportProdFactQuantity(true, isDetailed);
            }
        }

        /// <summary>
        /// Pre-fills equipment from the operation only when there is exactly one plot, an operation
        /// is chosen, the action has no equipment yet and it is not advised.
        /// </summary>
        private void FirstSupportAdded()
        {
            if (ActionPlots != null
                && ActionPlots.Count == 1
                && ActionDescription != null
                && ActionDescription.OperationId != Guid.Empty
                && ActionEquipments.Count == 0
                && !Action.IsAdvised)
            {
                var operation = Action.LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);

                if (operation != null && operation.OperationEquipments != null && operation.OperationEquipments.Count > 0)
                {
                    // The HashSet removes repeated equipment ids of the operation before they
                    // become the filter's id set.
                    var operationEquipments = new HashSet<Guid>(operation.OperationEquipments.Select(oe => oe.Id));

                    List<LookupEquipment> equipments = new List<LookupEquipment>();
                    if (operationEquipments.Count > 0)
                    {
                        // Loads the equipment at Info level, limited to the description's farm
                        // group; CheckBusinessResult handles the returned result before any
                        // equipment is added.
                        equipments = Action.LookupEquipmentDataProviderDescription.GetEntities(new LookupEquipmentFilter()
                        {
                            IdsToLoad = operationEquipments,
                            LoadingLevel = Common.LoadingLevel.Info,
                            FarmGroupIds = new List<Guid> { ActionDescription.FarmGroupId }
                        }, out Data.BusinessResult result)
                            .ToList();

                        Action.CheckBusinessResult(result);
                    }

                    foreach (LookupEquipment equipment in equipments)
                    {
                        int newEquipmentIndex = ActionEquipments.AddEntity(new ActionEquipment
                        {
                            ProdFactId = equipment.Id,
                            ActionId = ActionPlots[0].ActionId
                        });

                        // The code treats -1 as no entry added, and skips copying the duration for
                        // it.
                        if (newEquipmentIndex != -1)
                        {
                            // The operation duration becomes the equipment's total quantity, so a
                            // duration of 2.5 gives 2.5; the set is wrapped in BeginEdit and
                            // EndEdit on the item at that index.
                            if (ActionDescription.Duration.HasValue)
                            {
                                ActionEquipments[newEquipmentIndex].BeginEdit();
                                ActionEquipments[newEquipmentIndex].TotalActionQuantity = (decimal)ActionDescription.Duration.Value;
                                ActionEquipments[newEquipmentIndex].EndEdit();
                            }
                        }
                    }

                    // Runs once after all equipment is added, before Added reads the detailed flag
                    // of each equipment.
                    Action.SaveActionProdFactsIsDetailedValues();
                }
            }
        }

        private void Updated(Dictionary<Guid, Guid> updatedSupportIds)
        {
            if (updatedSupportIds == null || !updatedSupportIds.Any())
            {
                return;
            }

            foreach (var equipment in ActionEquipments)
            {
                if (equipment.ProdFactId.IsNullOrEmpty())
                {
                    // This skips only equipment without a resource; later equipment still gets
                    // its new field ids.
                    continue;
                }

                // Every equipment with a resource gets its quantities recalculated, even when none
                // of its links matched a changed id.
                bool isDetailed = ActionProdFactIsDetailedList[equipment.ProdFactId];

                if (equipment.ActionSupportProdFacts != null)
                {
                    foreach (var actionSupportProdFact in equipment.ActionSupportProdFacts)
                    {
                        // A link whose field id is a key of the map moves to the mapped new id;
                        // other links stay as they are.
                        if (updatedSupportIds.ContainsKey(actionSupportProdFact.SupportId))
                        {
                            actionSupportProdFact.UpdateSupportId(updatedSupportIds[actionSupportProdFact.SupportId]);
                        }
                    }
                }

                equipment.UpdateActionSupportProdFactQuantity(true, isDetailed);
            }
        }

        private void Deleted(List<Guid> deletedSupportIds)
        {
            if (deletedSupportIds == null || !deletedSupportIds.Any())
            {
                return;
            }

            // With no plot left, all equipment is removed and the farm group is reset to
            // Guid.Empty, opening an edit on the description if none is open; the per-link removal
            // below is skipped.
            if (ActionPlots.Count == 0)
            {
                ActionEquipments.Clear();
                if (!ActionDescription.IsEditing)
                {
                    ActionDescription.BeginEdit();
                }
                ActionDescription.FarmGroupId = Guid.Empty;
                return;
            }

            foreach (var equipment in ActionEquipments)
            {
                if (equipment.ProdFactId.IsNullOrEmpty())
                {
                    // As in Updated, this skips only this equipment.
                    continue;
                }

                bool isDetailed = ActionProdFactIsDetailedList[equipment.ProdFactId];

                // Equipment with no links is skipped entirely, including the quantity
                // recalculation.
                if (equipment.ActionSupportProdFacts != null && equipment.ActionSupportProdFacts.Any())
                {
                    foreach (Guid deletedSupportId in deletedSupportIds)
                    {
                        // Only the first link matching each deleted id is removed; when none
                        // matches, FirstOrDefault yields null and that is what Remove receives.
                        equipment.ActionSupportProdFacts.Remove(equipment.ActionSupportProdFacts.FirstOrDefault(actionSupportProdFact => actionSupportProdFact.SupportId == deletedSupportId));
                    }

                    // After removal, quantities are recalculated and pending adds on the link list
                    // are ended, and for detailed equipment a change on ActionSupportProdFacts is
                    // raised.
                    equipment.UpdateActionSupportProdFactQuantity(true, isDetailed);
                    equipment.ActionSupportProdFacts.ForceEndEditOnAdding();

                    if (equipment.IsDetailed)
                    {
                        ActionEquipmentView.ActionSupportProdFactsProperty.RaiseProperty(equipment);
                    }
                }
            }
        }
    }
}
