/*
 * Keeps an action's third-party rows (services and manpower) in step with a change to its plots.
 * It adds, re-keys or removes each third's per-support rows and recomputes their quantities with
 * the keep-quantity flag always set. The caller sets Action and calls UpdateThirdData. That method
 * first snapshots each third's total piece-work quantity, and whether its work quantity was
 * detailed under the surfaces before the change. It then runs additions, id updates and deletions
 * in that order, and finally re-spreads the saved piece-work total of each third that was not
 * detailed.
 */
using Lanlavik.Data;
using Lanlavik.Windows.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Third;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action.InputAction.SupportUpdater
{
    #region Class

    /// <summary>
    /// Interpreter le changement d'action third (lié à supportUpdateClaas).
    /// </summary>
    internal class ThirdChange
    {
        #region Instance properties

        /// <summary>
        /// Must be set before UpdateThirdData, because the private properties read through it on
        /// each access.
        /// </summary>
        public ActionView Action { get; set; }

        #endregion Instance properties

        #region Instance properties

        private ActionDescriptionView ActionDescription
        {
            get { return Action.ActionDescription; }
        }

        private ListView<ActionThirdView> ActionThirds
        {
            get { return Action.ActionThirds; }
        }

        private ListView<ActionPlotView> ActionPlots
        {
            get { return Action.ActionPlots; }
        }

        private Dictionary<Guid, bool> ActionProdFactIsDetailedList
        {
            get { return Action.ActionProdFactIsDetailedList; }
        }

        #endregion

        #region Instance service methods

        public void UpdateThirdData(List<Guid> addedSupportIds, List<SupportUpdate> updates, List<ActionPlotView> deletedSupports)
        {
            if (ActionThirds == null)
                return;
            // Snapshot taken before any change, so the old total can be re-spread at the end.
            Dictionary<ActionThirdView, decimal> actionThirdTotalPieceWorkQuantity =  ActionThirds.ToDictionary(item => item, item => item.TotalPieceWorkQuantity);

            // Also computed before the changes, because it needs the surfaces as they were.
            var isWorkQuantityDetailedDictionary = InitIsDetailedDic(deletedSupports, updates);

            Added(addedSupportIds);
            Updated(updates);
            
            // Deleted works on support ids only. The worked surfaces of deleted plots are used
            // only by InitIsDetailedDic.
            if (deletedSupports != null)
                Deleted(deletedSupports.Select(item => item.SupportId).ToList());

            foreach (ActionThirdView actionThird in ActionThirds)
            {
                // Thirds created during this call, such as those from FirstSupportAdded, were not
                // present when the dictionaries were built and are skipped. Detailed thirds keep
                // the quantities just recomputed.
                if(isWorkQuantityDetailedDictionary.ContainsKey(actionThird) && !isWorkQuantityDetailedDictionary[actionThird])
                {
                    Dictionary<Guid, decimal> dicSurface = new Dictionary<Guid, decimal>();
                    foreach(ActionPlotView actionPlot in Action.ActionPlots)
                    {
                        // Built from the plots as they are after all changes. A plot without a
                        // worked surface counts as 0, and two plots with the same support id would
                        // make Add throw.
                        dicSurface.Add(actionPlot.SupportId,actionPlot.WorkedSurface.HasValue ? actionPlot.WorkedSurface.Value : 0);
                    }
                    if(actionThirdTotalPieceWorkQuantity.ContainsKey(actionThird))
                        actionThird.InitTotalPieceWorkQuantity(actionThirdTotalPieceWorkQuantity[actionThird],dicSurface);
                }
            }
        }

        /// <summary>
        /// Rebuilds the support surfaces as they were before the change and asks each third whether
        /// its work quantity was detailed against them. For example, plots A (4) and B (6) remain,
        /// C (3) was deleted, and A went from 2 to 4 under the same id; the map is then A=2, B=6,
        /// C=3.
        /// </summary>
        private Dictionary<ActionThirdView, bool> InitIsDetailedDic(List<ActionPlotView> deletedSupports, List<SupportUpdate> updates)
        {
            //init du dictionnaire de surface selon les supports restant
            Dictionary<Guid, decimal> dicSurface = new Dictionary<Guid, decimal>();
            foreach (ActionPlotView actionPlot in Action.ActionPlots)
            {
                dicSurface.Add(actionPlot.SupportId, actionPlot.WorkedSurface.HasValue ? actionPlot.WorkedSurface.Value : 0);
            }

            //ajout des supports supprimés
            if (deletedSupports != null)
            {
                foreach (ActionPlotView deletedSupport in deletedSupports)
                {
                    // A deleted support still present in ActionPlots would already be a key and
                    // make Add throw.
                    dicSurface.Add(deletedSupport.SupportId, deletedSupport.WorkedSurface.HasValue ? deletedSupport.WorkedSurface.Value : 0);
                }
            }

            if (updates != null)
            {

                // Only updates that keep their id restore the old surface. An update to a new id
                // leaves the map as built from the plots.
                foreach (SupportUpdate item in updates.Where(item => item.OldSupportId == item.NewSuppportId))
                {
                    // update sans changement de surface
                    dicSurface[item.OldSupportId] = item.OldSurface.HasValue
                                                    ? item.OldSurface.Value
                                                    : 0;

                }
            }

            //initialisation du dictionnaire pour savoir si la quantité est détaillé pour chaque prestation
            return ActionThirds.ToDictionary(item => item, item => item.ComputeIsWorkQuantityDetailed(dicSurface));
        }

        #region Deleted

        private void Deleted(List<Guid> deletedSupportIds)
        {
            if (deletedSupportIds == null || !deletedSupportIds.Any())
                return;

            // With no plot left, every third is dropped and the description's farm group is reset
            // to Guid.Empty, after opening an edit on the description if none is open.
            if (ActionPlots.Count == 0)
            {
                ActionThirds.Clear();

                if (!ActionDescription.IsEditing)
                    ActionDescription.BeginEdit();

                ActionDescription.FarmGroupId = Guid.Empty;
            }
            else
            {
                foreach (ActionThirdView actionThird in ActionThirds)
                {
                    if (GuidHelper.IsNullOrEmpty(actionThird.ProdFactId))
                        continue;
                    // Throws KeyNotFoundException if the product id is not a key of the
                    // detailed-flag dictionary.
                    bool isDetailed = ActionProdFactIsDetailedList[actionThird.ProdFactId];
                    if (actionThird.ActionSupportProdFacts != null && actionThird.ActionSupportProdFacts.Any())
                    {
                        
                        foreach (var deletedSupportId in deletedSupportIds)
                        {
                            var deletedActionSupportThird = actionThird.ActionSupportProdFacts.FirstOrDefault(actionSupportProdFact => actionSupportProdFact.SupportId == deletedSupportId);

                            actionThird.ActionSupportProdFacts.Remove(deletedActionSupportThird);

                        }

                        // Thirds always recompute with the keep-quantity flag set to true, here
                        // and in Updated and Added.
                        actionThird.UpdateActionSupportProdFactQuantity(true,isDetailed);
                        
                        // Pending row edits are closed before the property notification below is
                        // raised.
                        actionThird.ActionSupportProdFacts.ForceEndEditOnAdding();

                        // Si le calcul source détaillé est déclenché ,on actualise la source de données
                        if (actionThird.IsDetailed)
                        {
                            ActionThirdView.ActionSupportProdFactsProperty.RaiseProperty(actionThird);
                        }
                    }
                }
            }
        }

        #endregion

        #region Updated

        /// <summary>
        /// Gère les mises à jour des supports dans le prestations selon les changements de supports (avec id différents) 
        /// </summary>
        /// <param name="updates">Liste des ids de supports avec changements d'ids et autres (ex : changement surface) </param>
        private void Updated(List<SupportUpdate> updates)
        {

            // Maps each old support id to its new one. Two updates with the same old id make Add
            // throw, and the surfaces carried by SupportUpdate play no part here.
            Dictionary<Guid, Guid> updatedSupportIds = new Dictionary<Guid, Guid>();
            if (updates != null)
            {
                foreach (var item in updates)
                {
                    updatedSupportIds.Add(item.OldSupportId, item.NewSuppportId);
                }
            }

            // A null or empty list returns before any third is touched.
            if (!updatedSupportIds.Any())
                return;



            foreach (ActionThirdView actionThird in ActionThirds)
            {

                if (GuidHelper.IsNullOrEmpty(actionThird.ProdFactId))
                    continue;

                bool isDetailed = ActionProdFactIsDetailedList[actionThird.ProdFactId];
                if (actionThird.ActionSupportProdFacts != null)
                {
                    foreach (ActionSupportThirdView actionSupportProdFact in actionThird.ActionSupportProdFacts)
                    {
                        if (!updatedSupportIds.ContainsKey(actionSupportProdFact.SupportId))
                            continue;
                        // Rows whose support id is not an old id in the map are left as they are.
                        actionSupportProdFact.UpdateSupportId(updatedSupportIds[actionSupportProdFact.SupportId]);
                    }
                }

                // Every third with a product id is recomputed and its edit ended, even when none
                // of its rows was re-keyed or it has no support rows.
                actionThird.UpdateActionSupportProdFactQuantity(true,isDetailed);

                actionThird.EndEdit();
            }

        }

        #endregion

        #region Added

        /// <summary>
        /// Déclenche le calcul des quantités dans le cas où :
        /// Il n'y a pas de parcelle et que l'on ajoute au moins une parcelle (quoi qu'il en soit, que des quantités soient saisies ou non)
        /// dans les prestations (ou main d'œuvre) qui sont déterminées par l'opération type liée à l'intervention.
        /// </summary>
        /// <param name="addedSupportIds">Liste des ids de supports ajoutés</param>
        private void Added(List<Guid> addedSupportIds)
        {
            if (addedSupportIds == null || !addedSupportIds.Any())
                return;
            // Runs before the loop, so any thirds it creates also get a row for each added support
            // below.
            FirstSupportAdded();

            foreach (ActionThirdView actionThird in ActionThirds)
            {
                if (GuidHelper.IsNullOrEmpty(actionThird.ProdFactId))
                    continue;
                // Read after FirstSupportAdded may have called
                // SaveActionProdFactsIsDetailedValues. Throws KeyNotFoundException if the product
                // id is not a key.
                bool isDetailed = ActionProdFactIsDetailedList[actionThird.ProdFactId];
                // A third without support rows gets an empty collection first.
                if (actionThird.ActionSupportProdFacts == null)
                    ActionThirdView.ActionSupportProdFactsProperty.CreateViewFromEntity(actionThird, new ActionSupportProdFactCollection<ActionSupportThird>());

                List<Guid> addedSupportIdToAdd = addedSupportIds.Except(actionThird.ActionSupportProdFacts.Select(item => item.SupportId)).ToList();
                // A service that already has every added support is skipped.
                if (addedSupportIdToAdd.Count == 0)
                    continue;

                // Only added ids not already present on the service get a row.
                foreach (Guid addedSupportId in addedSupportIdToAdd)
                {
                    //Pas besoin de recalculer l'aggrégation => à l'enregistrement côté serveur récalcul des aggrégations pour l'ensemble des parcelles
                    actionThird.ActionSupportProdFacts.AddEntity(new ActionSupportThird { ProdFactId = actionThird.ProdFactId, SupportId = addedSupportId }, ListViewAddState.Adding);

                }

                //Mise à jour des quantités de la prestation
                actionThird.UpdateActionSupportProdFactQuantity(true,isDetailed);

            }

        }

        /// <summary>
        /// Ajout des prestations sur support lors de l'ajout du premier support sur le l'action
        /// </summary>
        private void FirstSupportAdded()
        {
            // Acts only when the plot just added is the action's single plot, the description
            // names an operation, the action has no thirds yet, and it is not advised.
            if (ActionPlots != null && (ActionPlots.Count == 1) && (ActionDescription != null)
                && (ActionDescription.OperationId != Guid.Empty) && (this.ActionThirds.Count == 0) && Action.IsAdvised == false)
            {
                LookupOperation lookupOperation = Action.LookupOperationDataProviderDescription.GetEntity(ActionDescription.OperationId);
                if (lookupOperation != null && lookupOperation.OperationThirds != null && lookupOperation.OperationThirds.Count > 0)
                {
                    // The operation's third ids become the ids to load. The lookup is narrowed to
                    // manpower and service categories, farm-group loading level, non-farmer mode
                    // and the description's farm group.
                    HashSet<Guid> operationThirdIds = new HashSet<Guid>(lookupOperation.OperationThirds.Select(ot => ot.Id));
                    List<LookupThird> lookupThirds = new List<LookupThird>();
                    if (operationThirdIds.Any())
                    {
                        LookupThirdFilter filter = new LookupThirdFilter
                                                       {
                                                           IdsToLoad = operationThirdIds,
                                                           ThirdCategories = ThirdCategories.None | ThirdCategories.ManPower |
                                                                             ThirdCategories.Service,
                                                           LoadingLevel = LoadingLevel.FarmGroup,
                                                           FarmerMode = false,
                                                           FarmGroupIds =
                                                               new List<Guid>
                                                                   {
                                                                       ActionDescription.FarmGroupId
                                                                   }
                                                       };

                        BusinessResult lookupBusinessResult;
                        lookupThirds =
                            Action.LookupThirdDataProviderDescription.GetEntities(filter, out lookupBusinessResult).
                                ToList();
                        // The lookup's business result goes through the action's check before any
                        // third is created.
                        Action.CheckBusinessResult(lookupBusinessResult);
                    }

                    foreach (LookupThird lookupThird in lookupThirds)
                    {
                        // Each loaded third becomes an action third on the action id of the only
                        // plot. An index of -1 from AddEntity means nothing more is done for that
                        // third.
                        int index = ActionThirds.AddEntity(new ActionThird { ProdFactId = lookupThird.Id, ActionId = ActionPlots[0].ActionId});
                        if (index != -1)
                        {
                            if (ActionDescription.Duration.HasValue)
                            {
                                //on fait le calcul de la durée si elle est renseignée sur les MO.
                                ActionThirds[index].BeginEdit();
                                // When the description has a duration, it becomes the new third's
                                // total action quantity, set inside the third's own edit.
                                ActionThirds[index].TotalActionQuantity = (decimal)ActionDescription.Duration.Value;
                                ActionThirds[index].EndEdit();
                            }

                        }

                    }
                }
                // Called whenever the outer conditions hold, even if the operation had no thirds
                // or none were loaded.
                Action.SaveActionProdFactsIsDetailedValues();
            }

        }



        #endregion
        #endregion
    }
    #endregion Class
}
