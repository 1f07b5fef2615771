/*
 * After a save in multi-user mode, these methods bring the per-support rows of an intervention's
 * equipments, third parties, harvests and supplies back in line with its current plots.
 * UpdateProdFactsInMultiUsers builds the support id list to compare against. For each info-level
 * flag that is set, it calls a typed helper, which casts the untyped collection and checks its
 * first item's support ids against that list. When they differ, the helper rebuilds every item's
 * rows from action.ActionPlots and has ActionRule recompute their quantities from the old totals.
 * A shared ref bool reports whether any collection was rewritten; the rest of the file covers unit
 * conversion, dose-field right types and the supply delete handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;

using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;

using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule : PVModule<Lanlavik.PV.Common.Action.Action, Lanlavik.PV.Core.Action.InputAction.ActionView>,ICropProvider
    {
        #region methodes


        #region Mise à jour des rapports d'intervention après sauvegarde en mode multi-users

        /// <summary>
        /// Returns true only when a helper rebuilt its collection, because each helper sets result
        /// to true in its rebuild branch and never back to false.
        /// </summary>
        private bool UpdateProdFactsInMultiUsers(ActionInfoLevels actionInfoLevels, Lanlavik.PV.Core.Action.InputAction.ActionView actionView,
            object actionProdFacts, List<Guid> supportIdsBeforeDelete)
        {
            var result = false;

            var action = actionView.Entity;
            List<Guid> actionSupportIds;
            // A caller-supplied non-empty list takes precedence over the ids read from the view.
            if (EnumerableHelper.IsNotNullOrEmpty(supportIdsBeforeDelete))
            {
                actionSupportIds = supportIdsBeforeDelete;
            }
            else
            {
                // Plots flagged IsAdding are left out, so only supports of plots not currently
                // being added take part in the comparison.
                actionSupportIds = actionView.ActionPlots.Where(item => !item.IsAdding).Select(item => item.SupportId).ToList();
            }

            // Each flag is tested on its own with a bitwise mask, and each matching helper casts
            // actionProdFacts to its own collection type.
            if ((actionInfoLevels & ActionInfoLevels.Equipments) == ActionInfoLevels.Equipments)
            {
                UpdateActionEquipmentsInMultiUsers(actionProdFacts, ref result, action, actionSupportIds);
            }

            if ((actionInfoLevels & ActionInfoLevels.Thirds) == ActionInfoLevels.Thirds)
            {
                UpdateActionThirdsInMultiUsers(actionProdFacts, ref result, action, actionSupportIds);
            }

            if ((actionInfoLevels & ActionInfoLevels.Harvests) == ActionInfoLevels.Harvests)
            {
                UpdateActionHarvestsInMultiUsers(actionProdFacts, ref result, action, actionSupportIds);
            }

            if ((actionInfoLevels & ActionInfoLevels.Supplies) == ActionInfoLevels.Supplies)
            {
                UpdateActionSuppliesInMultiUser(actionProdFacts, ref result, action, actionSupportIds);
            }
            return result;
        }


        /// <summary>
        /// An empty collection returns at once and leaves result untouched. Only the first item's
        /// rows are compared, on the assumption that every item carries the same supports.
        /// </summary>
        private static void UpdateActionSuppliesInMultiUser(object actionProdFacts, ref bool result, Lanlavik.PV.Common.Action.Action action, List<Guid> actionSupportIds)
        {
            var actionProdFactCollection = (ActionSupplyCollection)actionProdFacts;

            var firstActionProdFact = actionProdFactCollection.FirstOrDefault();
            if (firstActionProdFact == null)
            {
                return;
            }

            var actionProdFactActionSupportIds =
                firstActionProdFact.ActionSupportProdFacts.Select(item => item.SupportId).ToList();

            // The count check comes first, and then both lists are sorted before SequenceEqual, so
            // order does not matter but duplicates do. For example, ids [B,A] against rows [A,B]
            // match and nothing is rebuilt, while [A,B] against [A,C] triggers the rebuild.
            if (actionSupportIds.Count != firstActionProdFact.ActionSupportProdFacts.Count ||
                !actionSupportIds.OrderBy(i => i).SequenceEqual(actionProdFactActionSupportIds.OrderBy(t => t)))
            {
                //ne mettre à jour lecollection de produit que dans ce cas
                var unitSurface = action.ActionPlots.Sum(item => item.WorkedSurface);
                // unitSurface, summed just above over every plot's WorkedSurface, and each item's
                // old total are the inputs ActionRule uses to refill the zeroed rows.
                decimal oldQuantity;
                var actionRule = new ActionRule();

                foreach (var actionProdFact in actionProdFactCollection)
                {
                    // The old total has to be read before the rows are replaced on the next lines.
                    // For example, rows of 10 and 5 give oldQuantity 15, which is then passed to
                    // UpdateActionSupportProdFactsQuantity.
                    oldQuantity = actionProdFact.ActionSupportProdFacts.Sum(item => item.Quantity);

                    //supprimer les supports non existants dans l'intervention
                    actionProdFact.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportSupply>();
                    // Each plot gets one new row with zero quantity, so supports missing from the
                    // intervention disappear and new ones appear.
                    foreach (ActionPlot actionPlot in action.ActionPlots)
                    {
                        // Unlike the equipment and third-party rebuilds, supplies skip plots whose
                        // SupportId is null or empty, so no row is created for them.
                        if (!actionPlot.SupportId.IsNullOrEmpty())
                        {
                            actionProdFact.ActionSupportProdFacts.Add(new ActionSupportSupply
                            {
                                ProdFactId = actionProdFact.ProdFactId,
                                Quantity = 0M,
                                SupportId = actionPlot.SupportId
                            });
                        }
                    }

                    //recalculer les quantités des produits pour les parcelles existantes + nouvelles parcelles ajoutées                
                    actionRule.UpdateActionSupportProdFactsQuantity(action, actionProdFact.ActionSupportProdFacts, unitSurface, oldQuantity);
                }

                // The collection was changed in place and is now assigned back onto the action
                // entity.
                action.ActionSupplies = actionProdFactCollection;

                result = true;
            }
        }

        /// <summary>
        /// Follows the same pattern as the supplies update, with the same first-item comparison and
        /// early return on an empty collection.
        /// </summary>
        private static void UpdateActionHarvestsInMultiUsers(object actionProdFacts, ref bool result, Lanlavik.PV.Common.Action.Action action, List<Guid> actionSupportIds)
        {
            var actionProdFactCollection = (ActionHarvestCollection)actionProdFacts;

            var firstActionProdFact = actionProdFactCollection.FirstOrDefault();
            if (firstActionProdFact == null)
            {
                return;
            }

            var actionProdFactActionSupportIds =
                firstActionProdFact.ActionSupportProdFacts.Select(item => item.SupportId).ToList();

            if (actionSupportIds.Count != firstActionProdFact.ActionSupportProdFacts.Count ||
                !actionSupportIds.OrderBy(i => i).SequenceEqual(actionProdFactActionSupportIds.OrderBy(t => t)))
            {
                //ne mettre à jour lecollection de produit que dans ce cas
                var unitSurface = action.ActionPlots.Sum(item => item.WorkedSurface);
                decimal oldQuantity;
                var actionRule = new ActionRule();

                foreach (var actionProdFact in actionProdFactCollection)
                {
                    oldQuantity = actionProdFact.ActionSupportProdFacts.Sum(item => item.Quantity);

                    //supprimer les supports non existants dans l'intervention
                    actionProdFact.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportHarvest>();
                    // Harvest rows come from ActionRule.CreateActionSupportHarvest rather than a
                    // bare initializer, and this loop keeps no SupportId filter.
                    foreach (ActionPlot actionPlot in action.ActionPlots)
                    {
                        actionProdFact.ActionSupportProdFacts.Add(ActionRule.CreateActionSupportHarvest(action, actionPlot, actionProdFact));
                    }

                    //recalculer les quantités des produits pour les parcelles existantes + nouvelles parcelles ajoutées                
                    actionRule.UpdateActionSupportProdFactsQuantity(action, actionProdFact.ActionSupportProdFacts, unitSurface, oldQuantity);
                }

                // Assignment and result flag happen only in the rebuild branch.
                action.ActionHarvests = actionProdFactCollection;

                result = true;
            }
        }

        /// <summary>
        /// Third parties hold two per-support amounts, so both totals are captured and both are
        /// recomputed.
        /// </summary>
        private static void UpdateActionThirdsInMultiUsers(object actionProdFacts, ref bool result, Lanlavik.PV.Common.Action.Action action, List<Guid> actionSupportIds)
        {
            var actionProdFactCollection = (ActionThirdCollection)actionProdFacts;

            var firstActionProdFact = actionProdFactCollection.FirstOrDefault();
            if (firstActionProdFact == null)
            {
                return;
            }

            var actionProdFactActionSupportIds =
                firstActionProdFact.ActionSupportProdFacts.Select(item => item.SupportId).ToList();

            if (actionSupportIds.Count != firstActionProdFact.ActionSupportProdFacts.Count ||
                !actionSupportIds.OrderBy(i => i).SequenceEqual(actionProdFactActionSupportIds.OrderBy(t => t)))
            {
                //ne mettre à jour lecollection de produit que dans ce cas
                var unitSurface = action.ActionPlots.Sum(item => item.WorkedSurface);
                decimal oldQuantity, oldPieceWorkQuantity;
                var actionRule = new ActionRule();

                foreach (var actionProdFact in actionProdFactCollection)
                {
                    oldQuantity = actionProdFact.ActionSupportProdFacts.Sum(item => item.Quantity);
                    // PieceWorkQuantity is summed separately from Quantity before the rows are
                    // discarded, so it can be recomputed on its own.
                    oldPieceWorkQuantity = actionProdFact.ActionSupportProdFacts.Sum(item => item.PieceWorkQuantity);

                    //supprimer les supports non existants dans l'intervention
                    actionProdFact.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportThird>();
                    foreach (ActionPlot actionPlot in action.ActionPlots)
                    {
                        actionProdFact.ActionSupportProdFacts.Add(new ActionSupportThird
                            {
                                ProdFactId = actionProdFact.ProdFactId,
                                Quantity = 0M,
                                SupportId = actionPlot.SupportId,
                                PieceWorkQuantity = 0M
                            });
                    }

                    //recalculer les quantités des produits pour les parcelles existantes + nouvelles parcelles ajoutées                
                    actionRule.UpdateActionSupportProdFactsQuantity(action, actionProdFact.ActionSupportProdFacts, unitSurface, oldQuantity);
                    // This second pass recomputes piece-work amounts on the same new rows from
                    // their own old total.
                    actionRule.UpdateActionSupportThirdsPieceWorkQuantity(action, actionProdFact.ActionSupportProdFacts, unitSurface, oldPieceWorkQuantity);
                }

                action.ActionThirds = actionProdFactCollection;

                result = true;
            }
        }

        /// <summary>
        /// Equipments use the same pattern as supplies but keep no SupportId filter, so every plot
        /// yields a row.
        /// </summary>
        private static void UpdateActionEquipmentsInMultiUsers(object actionProdFacts, ref bool result, Lanlavik.PV.Common.Action.Action action, List<Guid> actionSupportIds)
        {
            var actionProdFactCollection = (ActionEquipmentCollection)actionProdFacts;

            var firstActionProdFact = actionProdFactCollection.FirstOrDefault();
            if (firstActionProdFact == null)
            {
                return;
            }

            var actionProdFactActionSupportIds =
                firstActionProdFact.ActionSupportProdFacts.Select(item => item.SupportId).ToList();

            if (actionSupportIds.Count != firstActionProdFact.ActionSupportProdFacts.Count ||
                !actionSupportIds.OrderBy(i => i).SequenceEqual(actionProdFactActionSupportIds.OrderBy(t => t)))
            {
                //ne mettre à jour lecollection de produit que dans ce cas
                var unitSurface = action.ActionPlots.Sum(item => item.WorkedSurface);
                decimal oldQuantity;
                var actionRule = new ActionRule();

                foreach (var actionProdFact in actionProdFactCollection)
                {
                    oldQuantity = actionProdFact.ActionSupportProdFacts.Sum(item => item.Quantity);

                    //supprimer les supports non existants dans l'intervention
                    actionProdFact.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportEquipment>();
                    foreach (ActionPlot actionPlot in action.ActionPlots)
                    {
                        actionProdFact.ActionSupportProdFacts.Add(new ActionSupportEquipment
                        {
                            ProdFactId = actionProdFact.ProdFactId,
                            Quantity = 0M,
                            SupportId = actionPlot.SupportId
                        });
                    }

                    //recalculer les quantités des produits pour les parcelles existantes + nouvelles parcelles ajoutées                
                    actionRule.UpdateActionSupportProdFactsQuantity(action, actionProdFact.ActionSupportProdFacts, unitSurface, oldQuantity);
                }

                action.ActionEquipments = actionProdFactCollection;

                result = true;
            }
        }

        #endregion

        /// <summary>
        /// Exposes the module's PlotUnit value as is.
        /// </summary>
        public LookupUnit GetLookupPlotUnit()
        {
            return PlotUnit;
        }

        /// <summary>
        /// Multiplies by the unit's Conversion factor. For example, 2 with a factor of 1000 gives
        /// 2000, and an unknown unit id yields 0.
        /// </summary>
        private decimal ConvertToReferenceUnit(decimal quantityToConvert, Guid actualUnitId)
        {
            var referenceUnit = LookupUnitDataProviderApplicationDescription.GetEntity(actualUnitId);
            if (referenceUnit != null)
            {
                return quantityToConvert * referenceUnit.Conversion;
            }
            return 0.0M;
        }

        /// <summary>
        /// This is the inverse of ConvertToReferenceUnit. For example, 2000 with a factor of 1000
        /// gives 2; an unknown unit or a zero factor returns 0 instead of dividing by zero.
        /// </summary>
        private decimal ConvertFromReferenceUnit(decimal quantityToConvert, Guid convertUnitId)
        {
            var convertedUnit = LookupUnitDataProviderApplicationDescription.GetEntity(convertUnitId);
            if (convertedUnit != null && convertedUnit.Conversion != 0.0M)
            {
                return quantityToConvert / convertedUnit.Conversion;
            }
            return 0.0M;
        }

        /// <summary>
        /// Decides whether the after-intake dose and coefficient fields are active for the current
        /// action, judged from the fertilizing data of its plots.
        /// </summary>
        private RightType HasAfterIntakeDoseAndCoeffRight()
        {
            if (CurrentItems == null || CurrentItems.CurrentItem == null || CurrentItems.CurrentItem.ActionPlots == null)
            {
                return RightType.None;
            }

            // Only plot links whose ActionId equals the current item's Id are kept, and the
            // HashSet removes repeated plot ids before loading.
            HashSet<Guid> plotIds = new HashSet<Guid>(CurrentItems.CurrentItem.ActionPlots.Where(item =>
                item.ActionId == CurrentItems.CurrentItem.Id).Select(item => item.PlotId));
            if (plotIds.Any())
            {
                // Plots are loaded with fertilizing details for the harvest year of the default
                // filter settings, and the business result is checked before the list is used.
                var plots = LookupPlotDataProviderDescription.GetEntities(new LookupPlotFilter
                {
                    IdsToLoad = plotIds,
                    LoadingLevel = LoadingLevel.WithDetails,
                    PlotInfoLevels = PlotInfoLevels.Fertilizing,
                    HarvestYearIds = new List<Guid> { ActionFilter.DefaultFilterSettings.HarvestYearId }
                }, out var result);
                CheckBusinessResult(result);
                if (plots.Any())
                {
                    foreach (LookupPlot plot in plots)
                    {
                        // Any single plot with a ferti method under FertiElements.None is enough
                        // to return Active.
                        if (FertiMethodRule.HasFertiMethod(plot, FertiElements.None))
                        {
                            return RightType.Active;
                        }
                    }

                    // The function-right fallback is only reached when at least one plot loaded,
                    // so an action with no loadable plots always returns None.
                    var fertiFunc = FunctionManager.Instance.GetFunction("125");
                    if (fertiFunc is not null && fertiFunc.RightType != RightType.None)
                    {
                        return RightType.Active;
                    }
                }
            }

            return RightType.None;
        }
        
        private RightType ActionIntakeDoseRightTypeMethod()
        {
            // An advised action is activated before any null checks, so it never reaches the
            // operation test.
            if (IsCurrentActionAdvised)
            {
                return RightType.Active;
            }
            
            // Without a current item or an operation id, the intake dose stays inactive.
            if (CurrentItems == null || CurrentItems.CurrentItem == null || CurrentItems.CurrentItem.ActionDescription.OperationId.IsNullOrEmpty())
            {
                return RightType.None;
            }

            // Otherwise the right follows whether the current action shows a fertilizer quantity.
            if (CurrentItems.CurrentItem.IsFertilizerQuantityVisible())
            {
                return RightType.Active;
            }

            return RightType.None;
        }

        #region Events

        public event EventHandler ParcelTabItemEvent;

        /// <summary>
        /// The null check makes raising with no subscribers a no-op.
        /// </summary>
        public void RaiseParcelTabItemEvent(EventArgs parcelTabItemEventArgs)
        {
            if (ParcelTabItemEvent != null)
            {
                ParcelTabItemEvent.Invoke(this, parcelTabItemEventArgs);
            }
        }

        /// <summary>
        /// The dose and burying-delay refresh runs before the removed ids are recorded.
        /// </summary>
        private void ActionSuppliesProperty_DeleteItems(object sender, DeleteItemsEventArgs<Lanlavik.PV.Core.Action.InputAction.ActionSupplyView> e)
        {
            RefreshActionSuppliesDoseAfterIntake();
            UpdateBurryingModeDelays();

            // This is a deferred query over e.DeleteItems, enumerated once by UnionWith and again
            // by FirstOrDefault below.
            var removedSupplyIds = e.DeleteItems.Select(item => item.ProdFactId);
            // _oldSupplyIds keeps growing across deletions, and UnionWith ignores ids it already
            // holds.
            _oldSupplyIds.UnionWith(removedSupplyIds);

            // Only the first removed id is checked. If it is empty, UpdateActionIsBellatroPreco is
            // skipped even when other removed ids are set.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionSupplies != null &&
                !removedSupplyIds.FirstOrDefault().IsNullOrEmpty())
            {
                UpdateActionIsBellatroPreco();
            }
        }
        #endregion

        #endregion

    }
}
