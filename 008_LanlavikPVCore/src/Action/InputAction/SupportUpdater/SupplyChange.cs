/*
 * Keeps an action's supply rows in step with a change to its plots (supports). For each supply
 * product it adds, re-keys or removes the per-support rows, then recomputes quantities, intake
 * doses, persistence and post-treatment totals. The caller sets Action and IsQuantityKept, then
 * calls UpdateSupplyData. That method returns at once when the action has no supply list, and
 * otherwise runs additions, then id updates, then deletions. Supply rows with an empty product id
 * are skipped, and every other product id must be a key of the action's detailed-flag dictionary.
 */
using Lanlavik.Data;
using Lanlavik.Windows.Data;

using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action.PostTreatment;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Parcels.Plot;

using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

namespace Lanlavik.PV.Core.Action.InputAction.SupportUpdater
{
    #region Class

    /// <summary>
    /// Interpreter le changement d'action supply (lié à supportUpdateClaas).
    /// </summary>
    internal class SupplyChange
    {
        #region Instance properties

        /// <summary>
        /// Must be set before UpdateSupplyData, because the private properties below read through
        /// it on every access.
        /// </summary>
        public ActionView Action { get; set; }

        private ActionDescriptionView ActionDescription
        {
            get { return Action.ActionDescription; }
        }

        private ListView<ActionSupplyView> ActionSupplies
        {
            get { return Action.ActionSupplies; }
        }

        private ListView<ActionPlotView> ActionPlots
        {
            get { return Action.ActionPlots; }
        }

        private Dictionary<Guid, bool> ActionProdFactIsDetailedList
        {
            get { return Action.ActionProdFactIsDetailedList; }
        }

        /// <summary>
        /// When true, added support rows get a quantity of zero. When false, an added row gets a
        /// share of the supply total in proportion to its plot's worked surface. The flag is also
        /// passed to every quantity recompute in this class.
        /// </summary>
        public bool IsQuantityKept { get; set; }

        #endregion

        #region Instance service methods

        public void UpdateSupplyData(List<Guid> addedSupportIds, Dictionary<Guid, Guid> updatedSupportIds, List<Guid> deletedSupportIds, LookupPlotDataProvider lookupPlotDataProviderDescription)
        {
            if (ActionSupplies == null)
                return;

            // Added runs first, so Updated and Deleted work on lists that already hold the new
            // rows. Deleted runs last and may clear every supply when no plot remains.
            Added(addedSupportIds, lookupPlotDataProviderDescription);
            Updated(updatedSupportIds);
            Deleted(deletedSupportIds);
        }

        #region Deleted

        private void Deleted(List<Guid> deletedSupportIds)
        {
            if (deletedSupportIds == null || !deletedSupportIds.Any())
                return;

            // With no plot left, every supply is dropped and the description's farm group is reset
            // to Guid.Empty, opening an edit on the description first if none is open.
            if (ActionPlots.Count == 0)
            {
                ActionSupplies.Clear();

                if (!ActionDescription.IsEditing)
                    ActionDescription.BeginEdit();

                ActionDescription.FarmGroupId = Guid.Empty;
            }
            else
            {
                IEnumerable<FertiElements> fertiElements = FertilizingHelper.GetAllFertiElements();

                foreach (ActionSupplyView actionSupply in ActionSupplies)
                {
                    if (GuidHelper.IsNullOrEmpty(actionSupply.ProdFactId))
                        continue;
                    // Throws KeyNotFoundException if the product id is not a key of the
                    // detailed-flag dictionary.
                    bool isDetailed = ActionProdFactIsDetailedList[actionSupply.ProdFactId];
                    if (actionSupply.ActionSupportProdFacts != null && actionSupply.ActionSupportProdFacts.Count > 0)
                    {
                        foreach (var deletedSupportId in deletedSupportIds)
                        {
                            // At most one row is removed per deleted id: the first one carrying
                            // that support id.
                            var deletedActionSupportSupply = actionSupply.ActionSupportProdFacts.FirstOrDefault(actionSupportProdFact => actionSupportProdFact.SupportId == deletedSupportId);

                            actionSupply.ActionSupportProdFacts.Remove(deletedActionSupportSupply);
                        }

                        // Quantities are recomputed over the remaining rows before the intake
                        // doses, which are refreshed for every fertilizing element.
                        actionSupply.UpdateActionSupportProdFactQuantity(IsQuantityKept, isDetailed);
                        // du fait de l'impact dynamique sur les DoseApport du read only message calculé a partir des deleted suppport :
                        foreach (FertiElements fertiElement in fertiElements)
                        {
                            actionSupply.UpdateActionIntakeDose(fertiElement);
                        }

                        if (actionSupply.IsPostTreatment)
                        {
                            // The three post-treatment totals are recomputed while quantities are
                            // locked, in this order: post-treatment quantity, action quantity by
                            // sum, then post-treatment dose.
                            actionSupply.LockQuantities();
                            ActionPostTreatmentUIRule.UpdateTotalPostTreatmentQuantity(actionSupply);
                            ActionPostTreatmentUIRule.UpdateTotalActionQuantityBySum(actionSupply);
                            ActionPostTreatmentUIRule.UpdateTotalPostTreatmentDose(actionSupply);
                            actionSupply.UnlockQuantities();
                        }
                       

                        actionSupply.ActionSupportProdFacts.ForceEndEditOnAdding();
                    }
                }
            }
        }

        #endregion

        #region Updated

        private void Updated(Dictionary<Guid, Guid> updatedSupportIds)
        {
            if (updatedSupportIds == null || !updatedSupportIds.Any())
                return;

            foreach (ActionSupplyView actionSupply in ActionSupplies)
            {
                if (GuidHelper.IsNullOrEmpty(actionSupply.ProdFactId))
                    continue;
                bool isDetailed = ActionProdFactIsDetailedList[actionSupply.ProdFactId];
                //Update des ActionSupportProdFact (et de AutocomputedQuantity qui est calculé par MillésSync)
                if (actionSupply.ActionSupportProdFacts != null)
                {
                    // The global persistence and whether its cell shows bold are captured before
                    // the loop, because each re-keyed row has its persistence reset.
                    var saveGlobalPersistence = actionSupply.GlobalPersistence;
                    bool isBoldPersistenceFontWeight = actionSupply.PersistenceFontWeight == FontWeights.Bold;
                    foreach (var actionSupportProdFact in actionSupply.ActionSupportProdFacts)
                    {
                        if (!updatedSupportIds.ContainsKey(actionSupportProdFact.SupportId))
                            continue;
                        // A row whose support id is not a key of the map keeps its id and
                        // persistence. A matched row takes the new id: with {A→C}, a row on A
                        // moves to C.
                        actionSupportProdFact.UpdateSupportId(updatedSupportIds[actionSupportProdFact.SupportId]);
                        actionSupportProdFact.ResetPersistence();
                    }

                    // The saved global persistence is written back only when it had a value and
                    // was not shown bold. An edit is opened on the supply first if none is open.
                    if (saveGlobalPersistence.HasValue && !isBoldPersistenceFontWeight)
                    {
                        if (!actionSupply.IsEditing)
                            actionSupply.BeginEdit();
                        actionSupply.GlobalPersistence = saveGlobalPersistence.Value; // => update DebutDichargementEffectif
                    }

                }

                //Recalcul de la quantité totale et des autres valeurs en fonction des valeurs ci dessus

                if (!actionSupply.IsPostTreatment)
                {
                    // isDetailed is used only on this non-post-treatment branch.
                    actionSupply.UpdateActionSupportProdFactQuantity(IsQuantityKept, isDetailed);
                }

                // updatedSupportIds.Where(s => s.Key != s.Value).Select(p => p.Value) => on enleve les update de plot changé en meme temps que la surface grace à Mileos 
                else
                {
                    // Only pairs whose id really changed are kept, and their new ids are passed
                    // on: with {A→A, B→C} the list is [C].
                    IEnumerable<Guid> updatedSupportIdsToTryUpdateQtePostTreat = updatedSupportIds.Where(s => s.Key != s.Value).Select(p => p.Value);
                    actionSupply.InitializePostTreatmentQuantities(updatedSupportIdsToTryUpdateQtePostTreat);
                }
            }

        }

        #endregion

        #region Added

        private void Added(List<Guid> addedSupportIds, LookupPlotDataProvider lookupPlotDataProviderDescription)
        {
            if (addedSupportIds == null || !addedSupportIds.Any())
                return;

            foreach (ActionSupplyView actionSupply in ActionSupplies)
            {
                if (GuidHelper.IsNullOrEmpty(actionSupply.ProdFactId))
                    continue;
                bool isDetailed = ActionProdFactIsDetailedList[actionSupply.ProdFactId];
                // A supply without support rows gets an empty collection, so rows can be added
                // below.
                if (actionSupply.ActionSupportProdFacts == null)
                    ActionSupplyView.ActionSupportProdFactsProperty.CreateViewFromEntity(actionSupply, new ActionSupportProdFactCollection<ActionSupportSupply>());

                // Except drops ids already present on this supply and also removes duplicates from
                // the added list.
                List<Guid> addedSupportIdToAdd = addedSupportIds.Except(actionSupply.ActionSupportProdFacts.Select(item => item.SupportId)).ToList();

                foreach (Guid addedSupportId in addedSupportIdToAdd)
                {
                    // This is the worked surface of the first plot carrying the added id, or 0
                    // when no plot carries it. A matching plot with no worked surface throws on
                    // Value.
                    decimal? actionPlotWorkedsurface = ActionPlots.Where(plot => plot.SupportId == addedSupportId).Select(plot => plot.WorkedSurface.Value).FirstOrDefault();
                    decimal workingSurfaceTotalRatio = new Decimal();
                    if (!IsQuantityKept && Action.Surface - actionPlotWorkedsurface != 0)
                    {
                        // The new row gets the supply total divided by the action surface minus
                        // the new plot's surface, times the new plot's surface. For example, a
                        // total of 30 on surface 10 with a new plot of 2 gives 30 / (10 − 2) × 2 =
                        // 7.5. When quantities are kept, or the remaining surface is zero, the row
                        // stays at 0.
                        workingSurfaceTotalRatio = (actionSupply.TotalActionQuantity / (Action.Surface - actionPlotWorkedsurface)).Value * (actionPlotWorkedsurface).Value;
                    }
                    //Pas besoin de recalculer l'aggrégation => à l'enregistrement côté serveur récalcul des aggrégations pour l'ensemble des parcelles
                    actionSupply.ActionSupportProdFacts.AddEntity(new ActionSupportSupply
                    {
                        ProdFactId = actionSupply.ProdFactId, SupportId = addedSupportId, Quantity = workingSurfaceTotalRatio, Persistence = ComputePersistence(lookupPlotDataProviderDescription, actionSupply, ActionPlots.First(plot => plot.SupportId == addedSupportId).PlotId)
                    }, ListViewAddState.Adding);

                }

                //Mise à jour des quantités du produit
                if (!actionSupply.IsPostTreatment) //actionSupply.IsPostTreatment=>après le update des afterdose et tatol qté post treat
                {
                    actionSupply.UpdateActionSupportProdFactQuantity(IsQuantityKept, isDetailed);
                }
                // si le produit est une Caution on recalcul les valeurs de LastExecutedForm etLastDayWith0dayTimeLag,
                // si hasCaution passe a false on supprime aussi la persistence
                actionSupply.UpdateHasCaution();

                // Post-treatment supplies initialise quantities for the newly added ids only, and
                // only after UpdateHasCaution has run.
                if (actionSupply.IsPostTreatment)
                {
                    actionSupply.InitializePostTreatmentQuantities(addedSupportIdToAdd);
                }

            }


        }

        #endregion

        /// <summary>
        /// Returns the supply's global persistence for a plot only when the persistence cell right
        /// is UpdateInput, the cell is not bold, and the plot is found and flagged IsMileos. Every
        /// other case, including an unknown plot id, gives null.
        /// </summary>
        private static int? ComputePersistence(LookupPlotDataProvider lookupPlotDataProviderDescription, ActionSupplyView actionSupply, Guid plotId)
        {
            int? persistence = null;
            bool notModifiedRow = actionSupply.PersistenceFontWeight != FontWeights.Bold;
            if (actionSupply.PersistenceCellOverrideRightType == Rights.RightType.UpdateInput && notModifiedRow)
            {
                LookupPlot plot = lookupPlotDataProviderDescription.GetEntity(plotId);
                if (plot != null && plot.IsMileos)
                    persistence = (int?)actionSupply.GlobalPersistence;
            }

            return persistence;
        }
        #endregion
    }
    #endregion Class
}
