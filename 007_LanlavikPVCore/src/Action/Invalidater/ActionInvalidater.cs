using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Economic.Invalidater;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using ActionSupply = Lanlavik.PV.Common.Action.ActionSupply;

namespace Lanlavik.PV.Core.Action.Invalidater
{
    /// <summary>
    /// Gère l'invalidation des actions suivant différents cas possibles 
    /// </summary>
    public class ActionInvalidater
    {
        //Eléments généraux
        private BusinessResult _businessResult;
        /// <summary>
        /// Connection shared with the two invalidaters and with the action and farm loads; this
        /// class never opens or disposes it itself.
        /// </summary>
        private Connect _connect;
        
        /// <summary>
        /// Plot ids added to the action since its stored version; emptied for each action so that
        /// one action's plot changes never trigger supply invalidation for another.
        /// </summary>
        private HashSet<System.Guid> _addedPlotIdsInCurrentAction;        
        private HashSet<System.Guid> _deletedPlotIdsInCurrentAction;        

        private ActionStockInvalidater _stockInvalidater;
        private ActionSupplyPriceInvalidater _priceInvalidater;

        /// <summary>
        /// Both flags are set in the constructor and never changed, so every HasFlag test below
        /// currently holds.
        /// </summary>
        private InvalidaterEconomicKinds _invalidaterKinds;
        
        //Infos récupérées à partir des actions
        private ActionInvalidationInformations _infos;  //Actions actuelles
        /// <summary>
        /// Values read from the stored version; only MovementDate is used, to take the earlier of
        /// the two dates.
        /// </summary>
        private ActionInvalidationInformations _oldInfos;   //Actions stockées dans la BDD

        /// <summary>
        /// Obtient ou définit les <see cref="Common.Action.Action"/> chargées déjà effectué
        /// </summary>
        public ActionCollection LoadedActions { get; set; }


        /// <summary>
        /// Constructeur pour vérifier les invalidations dans l'ecran des actions
        /// </summary>
        /// <param name="businessResult">Informations de l'exécution</param>
        public ActionInvalidater(BusinessResult businessResult, Connect connect)
        {
            this._businessResult = businessResult;
            this._connect = connect;
            // Prices and stock are always invalidated together; removing a flag here silences the
            // matching invalidater everywhere in this class.
            this._invalidaterKinds = InvalidaterEconomicKinds.Stock | InvalidaterEconomicKinds.Prices;
            this._deletedPlotIdsInCurrentAction = new HashSet<System.Guid>();
            this._addedPlotIdsInCurrentAction = new HashSet<System.Guid>();
            this._stockInvalidater = new ActionStockInvalidater(this._businessResult, connect);
            _priceInvalidater = new ActionSupplyPriceInvalidater(this._businessResult, connect);

            this._infos = new ActionInvalidationInformations();
            this._oldInfos = new ActionInvalidationInformations();

        }

        /// <summary>
        /// Remet les variables à blanc
        /// </summary>
        private void EraseValues()
        {
            // Fresh sets rather than Clear(), so a set already handed to an invalidater is never
            // emptied under it.
            this._deletedPlotIdsInCurrentAction = new HashSet<System.Guid>();
            this._addedPlotIdsInCurrentAction = new HashSet<System.Guid>();                        
            this._infos = new ActionInvalidationInformations();
            this._oldInfos = new ActionInvalidationInformations();
        }

        /// <summary>
        /// Méthode utilisée lors d'un ajout, on sait que les actions à invalider sont les mêmes que les 
        /// arguments donnés en paramètre
        /// </summary>
        /// <param name="actions">Actions soumises lors de l'ajout d'une action</param>
        public void AddExecute(ActionCollection actions)            
        {
            // Reset so that plot or supply ids left over from a previous call do not leak into
            // this add.
            EraseValues();
            InvalidateActions(actions);
        }

        /// <summary>
        /// Méthode utilisée lors d'une suppression, on recharge les actions pour voir rappels d'huile
        /// </summary>
        /// <param name="actionIds">IDs des actions soumises à la suppression</param>
        public void DeleteExecute(List<System.Guid> actionIds)
        {
            EraseValues();

            // Once an earlier step has failed, nothing more is loaded or invalidated.
            if (actionIds == null || !this._businessResult.IsSuccess)
                return;

            // Only validated actions are reloaded, since only they have moved stock or prices;
            // suggestions being deleted cause no invalidation.
            ActionCollection loadedActionsForDelete = this.LoadActions(actionIds, ActionStatuses.Validated);

            if (!this._businessResult.IsSuccess)
                return;

            this.InvalidateActions(loadedActionsForDelete);
        }
        

        /// <summary>
        /// Méthode utilisée lors d'une mise à jour.
        /// Il faut comparer les actions dont certaines choses qui n'apparaissent plus dans les nouvelles 
        /// </summary>
        /// <param name="actions">Actions soumise à l'opération de mise à jour</param>
        public void UpdateExecute(ActionCollection actions)        
        {
            // Collects actions not yet in the database; they are invalidated in full, like an add.
            ActionCollection actionsToInvalidate = new ActionCollection();

            if (actions == null || !this._businessResult.IsSuccess)         
                return;
            
            //On enlève les actions suggérées de la liste, pas besoin de voir si elles ont changées pour 
            //les invalider
            actions = new ActionCollection(actions.Where(x => x.ActionDescription.ActionStatusId != (int)ActionStatuses.Suggestion));

            //Y a t'il des actions à charger ?        
            if (!actions.Any()) 
                return;

            //On récupère les actions existantes afin de comparer
            ActionCollection existingActions = LoadActions(actions.Select(item => item.Id).ToList(), 
                                                           ActionStatuses.None);

            //Des actions ont-elles été chargées ? On ne sait jamais, les actions chargées ne peuvent pas être nulles ou vides càd si on en a soumis
            if (!this._businessResult.IsSuccess)
                return;

            if (EnumerableHelper.IsNullOrEmpty(existingActions))
            {
                // None are stored yet, so all submitted actions are new and invalidated in full.
                this.InvalidateActions(actions);
                return;
            }

            // ToDictionary throws if the load ever returns the same id twice.
            Dictionary<System.Guid, Common.Action.Action> dicOldActionsById = existingActions.ToDictionary(item => item.Id);
            
            foreach (Common.Action.Action currentActionItem in actions)
            {
                // Each action is compared on its own, so the collected ids are rebuilt for every
                // action.
                EraseValues();
                
                //Comme dictionnaire on rappatrie l'ancienne action ayant l'id de l'action actuelle que 
                //l'on comparera
                dicOldActionsById.TryGetValue(currentActionItem.Id, out Common.Action.Action oldActionItem);
                // HarvestYearId comes from the new version only; a change of harvest year is not
                // looked at here.
                this._infos.HarvestYearId = InvalidaterHelper.GetHarvestYearId(currentActionItem);
                this._infos.MovementDate = InvalidaterHelper.GetEndingDate(currentActionItem);
                
                //Càs 1 : C'est une nouvelle action donc elle n'est pas sauvegardée dans la BD => On 
                //la rajoute, au milieu des autres actions à invalider
                if (oldActionItem == null) 
                {
                    // A new action has nothing to compare with, so all its plots and supplies are
                    // invalidated.
                    actionsToInvalidate.Add(currentActionItem);
                }
                else 
                {
                    // Kept so that the invalidation starts from the earlier of the old and the new
                    // ending dates.
                    this._oldInfos.MovementDate = InvalidaterHelper.GetEndingDate(oldActionItem);
                    
                    //Càs 2 :On compare : elles étaient existantes ?
                    if (!this.ComputeStatusChange(currentActionItem, oldActionItem))
                    {
                        //Càs 3 : si c'est une action validée
                        if (currentActionItem.ActionDescription.ActionStatusId == (int)ActionStatuses.Validated)
                        {
                            //Càs 3.1 : Actions validées pour plus de 1 parcelle, les parcelles ont changé
                            this.ComputeAddDeletePlots(currentActionItem, oldActionItem);

                            //Càs 3.2 : gérer parcelles ajoutées dans le cas oû on a des fournitures
                            this.ComputeAddedPlots(currentActionItem, oldActionItem);

                            //Càs 3.3 : gérer parcelles supprimées dans le cas oû on a des fournitures
                            this.ComputeDeletePlots(oldActionItem);

                            //Càs 3.4 : les fournitures ont été changées (ajoutées ou supprimées), mais 
                            //pas les parcelles...
                            this.ComputeAddDeleteSupplies(currentActionItem, oldActionItem);

                            //Càs 3.5 : les quantités ont changées
                            this.ComputeQuantityChange(currentActionItem, oldActionItem);
                        }

                    }

                    // The price and stock invalidaters run even when no change case matched; with
                    // no supply or farm ids collected, they simply return.
                    if (this._invalidaterKinds.HasFlag(InvalidaterEconomicKinds.Prices) || this._invalidaterKinds.HasFlag((InvalidaterEconomicKinds.Stock)))
                    {
                        //Càs 4 => la date a changé
                        this.ComputeDateChange(currentActionItem, oldActionItem);

                        // Farms are derived only after every case has added its plots, so plots
                        // added by the date check are covered too.
                        this._infos.FarmIdsToInvalidate.UnionWith(this.GetFarmIds(this._infos.PlotIdsToInvalidate));
                        
                        // If the date moved back, the new one is used; if it moved forward, the
                        // old one is. For example, an old 10 March and a new 2 March give 2 March,
                        // so movements from that day on are recomputed.
                        this._infos.MovementDate = this._infos.MovementDate.IsLessThan(this._oldInfos.MovementDate) ? this._infos.MovementDate : this._oldInfos.MovementDate;

                        //On a une date à passer dans l'invalidateur

                        if (this._invalidaterKinds.HasFlag(InvalidaterEconomicKinds.Prices))
                        {
                            this._priceInvalidater.Execute(this._infos);

                        }

                        if (this._invalidaterKinds.HasFlag(InvalidaterEconomicKinds.Stock))
                        {
                            this._stockInvalidater.Execute(this._infos);
                        }
                    }

                    // Stops at the first failure; actions later in the loop are neither compared
                    // nor invalidated.
                    if (!this._businessResult.IsSuccess)
                        return;
                }

                // actionsToInvalidate grows as the loop goes and is never emptied, so a new action
                // already in it is invalidated again for each later action.
                if (actionsToInvalidate.Any())
                {

                    // InvalidateActions calls EraseValues for each action, so this must run after
                    // the compared action's invalidation, which it does.
                    this.InvalidateActions(actionsToInvalidate);
                }
            }
        }

        /// <summary>
        /// Gère les cas des parcelles ajoutées ou supprimées dans les cas des fournitures
        /// </summary>
        /// <param name="currentAction"></param>
        /// <param name="oldAction"></param>
        private void ComputeAddDeletePlots(Common.Action.Action currentAction, Common.Action.Action oldAction)
        {
            // Compares plot ids by set difference; a plot that is only moved within the action is
            // no change.
            IEnumerable<System.Guid> currentActionIds = InvalidaterHelper.GetPlotIds(currentAction);
            IEnumerable<System.Guid> oldActionIds = InvalidaterHelper.GetPlotIds(oldAction);
            
            //Au moins 1 valide 
            if (!currentActionIds.IsNullOrEmpty() && !oldActionIds.IsNullOrEmpty())
            {
	            //Càs 3.1.1 : On ajoute la(es) parcelle(s), on on vérifie les valeurs de réference
	            HashSet<System.Guid> plotIdsAdded = new HashSet<System.Guid>();
	            // Example: old {A,B} and current {B,C} give added {C} and deleted {A}.
	            plotIdsAdded.UnionWith(currentActionIds.Except(oldActionIds));
	            
	            //S'il y a des parcelles ajoutées 
	            if (plotIdsAdded.Any())
	            {
		            this._addedPlotIdsInCurrentAction.UnionWith(plotIdsAdded);
		            // Plots are recorded here; supplies follow in ComputeAddedPlots and
		            // ComputeDeletePlots, which rely on these sets, so those calls must come after
		            // this one.
		            this._infos.PlotIdsToInvalidate.UnionWith(this._addedPlotIdsInCurrentAction);
	            }
            
	            //Càs 3.1.2 : On supprime / les parcelles, on on vérifie les valeurs de réference
	            HashSet<System.Guid> plotIdsDeleted = new HashSet<System.Guid>();
	            plotIdsDeleted.UnionWith(oldActionIds.Except(currentActionIds));
	            
	            //S'il y a des parcelles supprimées
	            if (plotIdsDeleted.Any())
	            {
		            this._deletedPlotIdsInCurrentAction.UnionWith(plotIdsDeleted);
		            this._infos.PlotIdsToInvalidate.UnionWith(this._deletedPlotIdsInCurrentAction);
	            }
            }
        }

        /// <summary>
        /// Calcule le cas dans lequel la date de chargement a changé
        /// </summary>
        /// <param name="currentAction">Action actuellement soumise</param>
        /// <param name="oldAction">Action stockée dans la BDD, identifée par rapport à ses SearchWords</param>
        private void ComputeDateChange(Common.Action.Action currentAction, Common.Action.Action oldAction)
        {
            // Si la date avait changé
            if (!oldAction.ActionDescription.EndingDate.IsEqualTo(currentAction.ActionDescription.EndingDate))
            {
	            //On ajoute les parcelles actuelles et anciennes    
	            this._infos.PlotIdsToInvalidate.UnionWith(InvalidaterHelper.GetPlotIds(oldAction));
	            // Both plot sets are needed, because movements on the old date and on the new date
	            // both become stale.
	            this._infos.PlotIdsToInvalidate.UnionWith(InvalidaterHelper.GetPlotIds(currentAction));
	                        
                //On ajoute les fournitures qui existaient avant pour les invalider, idem pour la nouvelle
                this._infos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(oldAction));
	            // The stored action is read without a null check while the current one is checked;
	            // GetSupplyIds is therefore relied on to handle the stored action.
	            if (currentAction.ActionSupplies != null)
	            {
		            this._infos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(currentAction));
	            }
	            
            }
        }

        /// <summary>
        /// Gère l'ajout d'une parcelle lors d'une action de fournitures
        /// </summary>
        /// <param name="currentAction">Action actuellement soumise</param>
        /// <param name="oldAction">Action stockée dans la BDD, identifée par rapport à ses SearchWords</param>
        private void ComputeAddedPlots(Common.Action.Action currentAction, Common.Action.Action oldAction)
        {
            // Acts only if ComputeAddDeletePlots has already recorded added plots for this action.
            if (!this._addedPlotIdsInCurrentAction.IsNullOrEmpty())
            {
                // La liste des fournitures validées, si les plots existent dans la un onglet de fourni mettait change...
                if (currentAction.ActionSupplies != null)
                {
                    this._infos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(currentAction));
                }
                else
                {
                    // Falls back on the stored supplies when the submitted action comes without
                    // its supply list.
                    if (oldAction.ActionSupplies != null)
                    {
                        this._infos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(oldAction));
                    }                    
                }
            }
        }

        /// <summary>
        /// Gère la suppression d'une parcelle dans le cas où l'action vienne de l'onglet des fournitures
        /// </summary>
        /// <param name="oldAction">Action stockée dans la BDD, identifée par rapport à ses SearchWords</param>
        private void ComputeDeletePlots(Common.Action.Action oldAction)
        {
            // Deleted plots matter here only when the stored action had supplies to release.
            if (oldAction.ActionSupplies.IsNullOrEmpty())
                return;

            if (!this._deletedPlotIdsInCurrentAction.IsNullOrEmpty())
            {
                this._infos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(oldAction));                
            }
        }


        /// <summary>
        /// Gère l'ajout / la suppression de fournitures dans le cas où les parcelles n'ont pas changées
        /// </summary>
        /// <param name="currentAction">Action actuellement soumise</param>
        /// <param name="oldAction">Action stockée dans la BDD, identifée par rapport à ses SearchWords</param>
        private void ComputeAddDeleteSupplies(Common.Action.Action currentAction, Common.Action.Action oldAction)
        {
            // A null supply list means the supplies were not submitted, not that they were
            // removed; with nothing to compare, the method stops.
            if (currentAction.ActionSupplies == null)
                return;

            IEnumerable<System.Guid> currentActionIds = InvalidaterHelper.GetSupplyIds(currentAction);
            IEnumerable<System.Guid> oldActionIds = InvalidaterHelper.GetSupplyIds(oldAction);
	        
            //Au moins 1 valide 
	        if (currentActionIds.IsNullOrEmpty() && oldActionIds.IsNullOrEmpty()) 
            {
                return;
            }

            HashSet<System.Guid> supplyIdsAdded = new HashSet<System.Guid>();
            supplyIdsAdded.UnionWith(currentActionIds.Except(oldActionIds));

            HashSet<System.Guid> supplyIdsDeleted = new HashSet<System.Guid>();
            supplyIdsDeleted.UnionWith(oldActionIds.Except(currentActionIds));

            if (supplyIdsAdded.Any() || supplyIdsDeleted.Any())
            {
                // Only the current plots are added; a plot that was also removed is handled by the
                // plot cases.
                this._infos.PlotIdsToInvalidate.UnionWith(InvalidaterHelper.GetPlotIds(currentAction));

                //S'il y a des fournitures effectivement ajoutées
                if (supplyIdsAdded.Any())
                {
                    this._infos.SupplyIdsToInvalidate.UnionWith(supplyIdsAdded);
                }

                //S'il y a des fournitures effectivement supprimées
                if (supplyIdsDeleted.Any())
                {
                    this._infos.SupplyIdsToInvalidate.UnionWith(supplyIdsDeleted);
                }
            }	        
        }

        /// <summary>
        /// Gère les quantités/unités qui ont changées 
        /// </summary>
        /// <param name="currentAction">Action actuellement soumise</param>
        /// <param name="oldAction">Action stockée dans la BDD, identifée par rapport à ses SearchWords</param>
        private void ComputeQuantityChange(Common.Action.Action currentAction, Common.Action.Action oldAction)
        {
            // An action without supplies is skipped, even when its third-party or equipment
            // quantities changed.
            if (currentAction.ActionSupplies.IsNullOrEmpty())
                return;
	        
            List<ActionSupportProdFact> allProdFacts = new List<ActionSupportProdFact>();
            List<ActionSupportProdFact> oldAllProdFacts = new List<ActionSupportProdFact>();

            RetrieveSupportProdFacts(currentAction, oldAction, allProdFacts, oldAllProdFacts);

            foreach (ActionSupportProdFact oldProdFact in oldAllProdFacts)
            {
                // Matches lines by product factor and support; a line present on only one side is
                // left to the add/delete cases.
                ActionSupportProdFact updateActionSupportProdFact = allProdFacts.FirstOrDefault(item => item.ProdFactId == oldProdFact.ProdFactId && item.SupportId == oldProdFact.SupportId);
                // The submitted quantity is rounded to 7 decimals before comparing, so extra
                // precision that was not stored does not count as a change. For example,
                // 1.23456789 compares as 1.2345679.
                if (updateActionSupportProdFact != null && decimal.Round(updateActionSupportProdFact.Quantity, 7) != oldProdFact.Quantity)
                {
                    // Find returns null when the support has no plot in the stored action; the
                    // next line would then throw.
                    ActionPlot parcelle = oldAction.ActionPlots.Find(actionplot => actionplot.SupportId == updateActionSupportProdFact.SupportId);
                    this._infos.PlotIdsToInvalidate.Add(parcelle.PlotId);

                    //Seules les fournitures sont ajoutées aux fournitures à invalider
                    if (oldProdFact.GetType() == typeof(ActionSupportSupply))
                    {
                        this._infos.SupplyIdsToInvalidate.Add(updateActionSupportProdFact.ProdFactId);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves both lists empty when any argument is null; callers then see no quantity change.
        /// </summary>
        internal static void RetrieveSupportProdFacts(Common.Action.Action currentAction,
                                                      Common.Action.Action oldAction,
                                                      List<ActionSupportProdFact> allProdFacts,
                                                      List<ActionSupportProdFact> oldAllProdFacts)
        {
            if (currentAction == null || oldAction == null || allProdFacts == null || oldAllProdFacts == null)
            {
                return;
            }

            GetAllSupportProdFacts(currentAction, allProdFacts);
            GetAllSupportProdFacts(oldAction, oldAllProdFacts);
        }

        private static void GetAllSupportProdFacts(Common.Action.Action action, List<ActionSupportProdFact> allProdFacts)
        {
            if (action == null || allProdFacts == null)
            {
                return;
            }

            // A null ActionSupportProdFacts is read as empty, so partly loaded lines do not throw.
            if (action.ActionSupplies != null) allProdFacts.AddRange(action.ActionSupplies.SelectMany(item => item.ActionSupportProdFacts ?? new ActionSupportProdFactCollection<ActionSupportSupply>()));
            if (action.ActionThirds != null) allProdFacts.AddRange(action.ActionThirds.SelectMany(item => item.ActionSupportProdFacts ?? new ActionSupportProdFactCollection<ActionSupportThird>()));
            if (action.ActionEquipments != null) allProdFacts.AddRange(action.ActionEquipments.SelectMany(item => item.ActionSupportProdFacts ?? new ActionSupportProdFactCollection<ActionSupportEquipment>()));
        }

        /// <summary>
        /// Gère le cas où les status ont changées, et retourne si oui ou non elles ont changé car cela peut mouiller la suite
        /// </summary>
        /// <param name="currentAction">Action actuellement soumise</param>
        /// <param name="oldAction">Action stockée dans la BDD, identifée par rapport à ses SearchWords</param>
        /// <returns>True si le status a changé, si false le code continue à calculer les invalidations faire au paravant</returns>
        private bool ComputeStatusChange(Common.Action.Action currentAction, Common.Action.Action oldAction)
        {
            // True tells UpdateExecute to skip the finer cases, since all plots and supplies are
            // already marked.
            bool statusChanged = false;
            //Comparaison Status (option obligatoire)
            if (oldAction.ActionDescription.ActionStatusId != currentAction.ActionDescription.ActionStatusId)
            {
                //Il faut invalider tous les plots et fournitures potentiellement liés à l'action
                //Càs ancien : Il peut y avoir plusieurs fournitures avec le même support
                this._infos.PlotIdsToInvalidate.UnionWith(InvalidaterHelper.GetPlotIds(oldAction));
                this._infos.PlotIdsToInvalidate.UnionWith(InvalidaterHelper.GetPlotIds(currentAction));
                this._infos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(oldAction));
                
                //Càs actuel
                if (currentAction.ActionSupplies != null)
                {
                    this._infos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(currentAction));
                }

                statusChanged = true;
            }

            return statusChanged;
        }
        
        /// <summary>
        /// Calcule les fermes grâce aux paramètres soumis
        /// </summary>
        /// <param name="plotIds">IDs Parcelles utilisées pour calculer les IDs fermes</param>
        /// <returns>Collection des IDs Fermes en rapport</returns>
        private IEnumerable<System.Guid> GetFarmIds(HashSet<System.Guid> plotIds)
        {
            // This early return makes the later empty check unreachable; an empty set never
            // reaches the database.
            if (plotIds.IsNullOrEmpty())
                return Enumerable.Empty<System.Guid>();

            // Plots outside the current domain give no farm; several plots on one farm give one id
            // through DISTINCT.
            string sQL = @"SELECT DISTINCT FarmId FROM PV.Plot
                                WHERE PV.Plot.Id IN (SELECT Id FROM @plotIds) 
                                        AND PV.Plot.DomainId = @DomainId ;";
            
            // Uses a local connection from the shared one and hands it back in finally, even on
            // error.
            Connect localConnect = DalHelper.GetConnectLocal(this._connect);
            HashSet<System.Guid> result = new HashSet<System.Guid>();

            if (plotIds.IsNullOrEmpty())
                return result;
            try
            {
                using (SqlCommand command = localConnect.CreateSqlCommand(sQL))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The table parameter name differs in case from the SQL text; this relies on
                    // the SQL Server default of matching names without case.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(SqlQueryService.GetGuidFromDataReader(reader, "FarmId"));
                        }

                    }
                }                
            }
            catch (SqlException ex)
            {
                // SQL errors are written to the business result rather than thrown, so the farms
                // read before the failure, possibly none, are still returned.
                SqlDataExceptionHandlerActionSupport SqlDataExceptionHandlerActionSupport = new SqlDataExceptionHandlerActionSupport();
                SqlDataExceptionHandlerActionSupport.Analyze(ex, this._businessResult); //Analyse des erreurs et sauvegarde message personnalisé si pas sous transaction
            }
            finally
            {
                DalHelper.DisposeConnectLocal(localConnect, this._connect);
            }
            return result;
        }
        
        /// <summary>
        /// Retourne les actions en fonction des IDs fournies
        /// </summary>
        /// <param name="actionIds">IDs des actions à récupérer dans la BDD</param>
        /// <param name="actionsStatuses">Status des actions à recharger</param>
        /// <returns>Actions chargées soit avec les IDs fournis, soit avec les critères utilisés</returns>
        private ActionCollection LoadActions(List<System.Guid> actionIds, ActionStatuses actionsStatuses)
        {
            BusinessResult<ActionCollection> loadActionResult = new BusinessResult<ActionCollection>();
            ActionFilter loadActionFilter = new ActionFilter();
            // No unit conversion, so the quantities compare in the units they were stored in.
            loadActionFilter.UnitConversionMode = UnitConversionMode.None;
            // The threshold is turned off so that every requested id is loaded and none is cut
            // off.
            loadActionFilter.RespectThreshold = false;
            loadActionFilter.ActionFilterSettings = new ActionFilterSettings();
            loadActionFilter.ActionFilterSettings.ActionStatuses = actionsStatuses;
            LoadingMode loadingMode = LoadingMode.Temp;


            if (actionIds.IsNullOrEmpty())
                return new ActionCollection();

            if (SyncSqlQueryService.CurrentSyncContext != null)
            {
                loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
                // The previous mode is saved before this change so that finally can restore it
                // even if the load throws.
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Temp; //Chargement en sqlite oblivatoire, sinon on a des popup étant donné que les actions n'existent pas sur le serveur central
            }

            // On recharge les mêmes type d'action afin de vérifier si elles ont changées et comparer par la suite les spplies distincte / les parcelles
            try
            {
                ActionDalService loadActionDalService = new ActionDalService 
                                                        {
                                                            LoadedActions = this.LoadedActions
                                                        };
                loadActionResult = loadActionDalService.LoadExistingActions(actionIds, loadActionFilter, this._connect);
                
            }
            finally
            {
                if (SyncSqlQueryService.CurrentSyncContext != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;
                }
            }

            // A load failure shows up in the shared result, which the callers check before going
            // further.
            this._businessResult.Merge(loadActionResult);
            return loadActionResult.Value;
        }

        /// <summary>
        /// Execute l'invalidation (prix et stock)
        /// </summary>
        /// <param name="actions">Actions dont on veut actualiser la valeur économique et le niveau de stock</param>
        private void InvalidateActions(ActionCollection actions)
        {
            if (actions==null || !this._businessResult.IsSuccess)
                return;

            // Only validated actions affect stock and prices; null entries and entries without a
            // description are skipped.
            foreach (Common.Action.Action action in actions.Where(item => item != null && item.ActionDescription != null && item.ActionDescription.ActionStatusId == (int)ActionStatuses.Validated))
            {
                // Each action is invalidated with its own ids and date, never with ids collected
                // for another.
                this.EraseValues();

                this.InitializeActionInvalidationInformations(this._infos, action);
                
                if ((this._invalidaterKinds & InvalidaterEconomicKinds.Prices) == InvalidaterEconomicKinds.Prices)
                {
                    this._priceInvalidater.Execute(this._infos);                    
                }

                if ((this._invalidaterKinds & InvalidaterEconomicKinds.Stock) == InvalidaterEconomicKinds.Stock)
                {
                    this._stockInvalidater.Execute(this._infos);
                }
            }
        }

        /// <summary>
        /// Valorise des informations d'invalidation relatives à une action
        /// </summary>
        /// <param name="actionInformationsToInitialize">Informations actions à initialiser</param>
        /// <param name="action">Action</param>
        private void InitializeActionInvalidationInformations(ActionInvalidationInformations actionInformationsToInitialize, Common.Action.Action action)
        {
            actionInformationsToInitialize.PlotIdsToInvalidate.UnionWith(InvalidaterHelper.GetPlotIds(action));
            actionInformationsToInitialize.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(action));
            // Farms must come after the plots have been added, because they are looked up from
            // them.
            actionInformationsToInitialize.FarmIdsToInvalidate.UnionWith(this.GetFarmIds(actionInformationsToInitialize.PlotIdsToInvalidate));
            actionInformationsToInitialize.HarvestYearId = InvalidaterHelper.GetHarvestYearId(action);
            actionInformationsToInitialize.MovementDate = InvalidaterHelper.GetEndingDate(action);
        }
    }
}
