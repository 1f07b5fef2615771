using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Generation;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Helpers;
using System;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Core.Action
{
    using Action = Lanlavik.PV.Common.Action.Action;

    /// <summary>
    /// Service de gestion des actions
    /// </summary>
    public class InputActionService : ServiceModel.ServiceBase, IInputActionService
    {
        private IDateTimeHelper _dateTimeHelper;

        /// <summary>
        /// Constructeur
        /// </summary>
        public InputActionService() { }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="dateTimeHelper">DateTime helper</param>
        public InputActionService(IDateTimeHelper dateTimeHelper)
        {
            this._dateTimeHelper = dateTimeHelper;
        }

        /// <summary>
        /// The helper is created on first use when the parameterless constructor was called, so it
        /// is never null once read.
        /// </summary>
        public IDateTimeHelper DateTimeHelper
        {
            get
            {
                if (this._dateTimeHelper == null)
                {
                    this._dateTimeHelper = new DateTimeHelper();
                }
                return this._dateTimeHelper;
            }
        }

        #region IInputActionService Members

        #region CRUD

        /// <summary>
        /// Lance l'enregistrement des actions pour une ou plusieurs parcelles
        /// </summary>
        /// <param name="action">Action à sauvegarder</param>
        /// <param name="diagnoses">Liste des diagnostics souhaités</param>
        /// <param name="businessResult">Résultat du traitement</param>
        /// <param name="actionOrder"></param>
        public void AddAction(Action action, DiagnosisKind diagnoses, out BusinessResult businessResult, out int actionOrder, UnitConversionMode unitConversionMode = UnitConversionMode.None)
        {
            ParameterHelper.CheckNullParameter(action, "action");
            businessResult = new Data.BusinessResult();
            actionOrder = 0;

            ActionCollection actions = new ActionCollection();
            actions.Add(action);
            ActionStatuses actionStatuses;

            FertiService fertiService = new FertiService();
            BusinessResult<List<Guid>> existActionResult = ActionDalService.Exists(actions.Select(item => item.Id), null);
            businessResult.Merge(existActionResult);

            // The action is added only when no action with its id exists yet; an existing id
            // leaves the call with a successful result and actionOrder at zero.
            if (businessResult.IsSuccess && existActionResult.Value.Count == 0)
            {
                // Vérifie la cohérence métier des actions
                ActionRuleService actionRuleService = new ActionRuleService();
                // CheckActions replaces businessResult through its out parameter, so messages from
                // the existence check are kept only if the rule service carries them over.
                actionRuleService.CheckActions(actions, null, out businessResult, false);

                if (!businessResult.HasViolations())
                {
                    BusinessResult valueBR = new BusinessResult();
                    ActionDalService actionDalService = new ActionDalService(this.DateTimeHelper);

                    actionDalService.AddActions(actions,
                        new ActionFilter()
                        {
                            FilterInfoLevels = FilterInfoLevels.RuleCheckedStatus,
                            UnitConversionMode = unitConversionMode
                        },
                        null, valueBR, out actionOrder);

                    businessResult.Merge(valueBR);
                    businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(actions.Select(l => l.Id).ToHashSet()));
                }

                if (!businessResult.HasViolations())
                {
                    actionStatuses = new ActionRule().GetActionStatuses(actions);

                    // Sauvegarde des résultats utilisateurs
                    fertiService.UpdateUserActionPlotResults(action.ActionPlots.Select(item => item.PlotId).ToList(), actionStatuses, businessResult);

                    // The ferti results are recomputed only when the action has reached the
                    // RuleChecked status; other statuses only store the user results.
                    if (businessResult.IsSuccess && actionStatuses.HasFlag(ActionStatuses.RuleChecked))
                    {
                        // This out parameter replaces businessResult, and the diagnosis call below
                        // does the same, so the returned result reflects the last step that ran.
                        fertiService.UpdateFertiActionPlotResults(action.ActionPlots.Select(item => item.PlotId).ToList(), out businessResult);
                    }
                }

                if (!businessResult.HasViolations())
                {
                    //on récupère les unités d'édition de l'utilisateur courant
                    BusinessResult localBR;
                    var currentUnitSettings = new SettingsService().LoadUnit(out localBR);
                    businessResult.Merge(localBR);

                    DiagnosisManagerService diagnosisManagerService = new DiagnosisManagerService();
                    diagnosisManagerService.ActionDiagnosis(DiagnosisContext.Action, diagnoses, new List<Action> { action }, currentUnitSettings, out businessResult);
                }
            }
        }

        /// <summary>
        /// Charge une liste d'actions ainsi que leurs actions liées
        /// </summary>
        /// <param name="actionIds">Liste d'actions</param>
        /// <param name="loadingLevel">Niveau de chargement</param>
        /// <param name="actionInfoLevels">Niveau d'information sur les actions</param>
        /// <param name="actionFilter">Filtres sur les actions</param>
        /// <returns>Liste des actions parcellaires</returns>
        public ActionCollection LoadActions(List<Guid> actionIds, LoadingLevel loadingLevel, ActionInfoLevels actionInfoLevels, ActionFilter actionFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // With IdentificationOnly a null filter is allowed and a default one is built below;
            // every other level requires a filter.
            if (loadingLevel != LoadingLevel.IdentificationOnly)
            {
                ParameterHelper.CheckNullParameter(actionFilter, "actionFilter");
            }
            ParameterHelper.CheckNullParameter(actionInfoLevels, "actionInfoLevels");
            ParameterHelper.CheckNullParameter(loadingLevel, "loadingLevel");

            actionFilter = actionFilter ?? new ActionFilter();

            // For any merge level other than Farm or None, loading is limited to visible actions;
            // the caller's filter object is changed in place.
            if (actionFilter.MergeLevel != MergeLevel.Farm && actionFilter.MergeLevel != MergeLevel.None)
            {
                actionFilter.LoadOnlyVisibleActions = true;
            }

            ActionDalService actionDalService = new ActionDalService();
            return actionDalService.LoadActionsWithDependencies(actionIds, loadingLevel, actionInfoLevels, actionFilter, null, businessResult);
        }

        /// <summary>
        /// Charge uniquement les guid des actions spécifiées des exploitations spécifiées
        /// </summary>
        /// <param name="farmIds">Liste de guid d'exploitations</param>
        /// <param name="harvestYearId">Millésime</param>
        /// <param name="actionStatuses">Statuts des actions</param>
        /// <returns>Liste de guid d'action</returns>
        public BusinessResult<List<Guid>> LoadActionIds(List<Guid> farmIds, Guid harvestYearId, ActionStatuses actionStatuses)
        {
            return ActionDalService.LoadActionIds(farmIds, harvestYearId, actionStatuses, null);
        }

        // ATTENTION CETTE METHODE ACCEPTE DES ACTIONS AVEC ACTIONID NON NULL
        /// <summary>
        /// Méthode permettant la mise à jour des actions 
        /// </summary>
        /// <param name="actions">Actions à mettre à jour</param> 
        /// <param name="actionInfoLevels">Indique le type d'informations supplémentaires devant être renvoyées pour les actions. (le fait de ne pas les sélectionnées ne retournera rien)</param>
        /// <param name="diagnoses">Liste des diagnostiques demandés</param>
        /// <param name="businessResult">Résultat du traitement</param>
        public void UpdateActions(ActionCollection actions, ActionInfoLevels actionInfoLevels, DiagnosisKind diagnoses,
                                 out Dictionary<Guid, Guid> advisedActionsNewIds, out BusinessResult businessResult, UnitConversionMode unitConversionMode = UnitConversionMode.None)
        {
            ParameterHelper.CheckNullParameter(actions, "actions");
            ParameterHelper.CheckNullParameter(actionInfoLevels, "actionInfoLevels");

            int count;
            var actionsToAdd = new ActionCollection();
            var actionsToUpdate = new ActionCollection();
            List<Action> orderedActions = new List<Action>();
            ActionCollection existingActions = null;
            ActionDalService actionDalService = new ActionDalService(this.DateTimeHelper);
            ActionFilter actionFilter;
            BusinessResult valueBR = new BusinessResult();
            BusinessResult canBR;
            FertiService fertiService = new FertiService();

            List<Guid> updatedStandardActionIds = new List<Guid>();
            advisedActionsNewIds = new Dictionary<Guid, Guid>();

            businessResult = new BusinessResult();

            if (actionInfoLevels == ActionInfoLevels.None)
            {
                actionInfoLevels = ActionInfoLevels.PlotRules;
            }
            // The stored versions are loaded before any change so the plots they used can still be
            // refreshed after the update moves or removes them.
            var actionsResult = actionDalService.LoadExistingActions(actions.Select(item => item.Id),
                                                       new ActionFilter() { FilterInfoLevels = FilterInfoLevels.RuleCheckedStatus }, null);

            businessResult.Merge(actionsResult);
            if (businessResult.HasViolations())
            {
                return;
            }
            existingActions = actionsResult.Value;

            // Vérifie la cohérence métier des actions
            ActionRuleService actionRuleService = new ActionRuleService();
            actionRuleService.CheckActions(actions, existingActions, out businessResult, false);

            if (businessResult.HasViolations())
            {
                return;
            }
            foreach (Action action in actions)
            {
                // An invisible action whose status is not RuleChecked is treated as an advised
                // action: it is re-added under a fresh id and made visible instead of being
                // updated in place, so the caller receives the old-to-new id mapping.
                if (action.ActionDescription.IsVisible.HasValue && action.ActionDescription.IsVisible == (short) ActionDescriptionVisibilities.Invisible && action.ActionDescription.ActionStatusId != Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.RuleChecked), System.Globalization.CultureInfo.InvariantCulture))
                {
                    //Il s'agit d'une action conseillée identifiée

                    //On conserve l'id de l'action
                    Guid advisedActionOldId = action.Id;
                    //On renseigne un nouvel identifiant utilisé dans SIEX-BP uniquement
                    Guid newId = Guid.NewGuid();
                    // The action id is replaced before its child collections are walked, so every
                    // child row below must be re-pointed to the same new id or it would still
                    // reference the old action.
                    action.Id = newId;
                    action.ActionDescription.IsVisible = (short)ActionDescriptionVisibilities.Visible;
                    actionsToAdd.Add(action);

                    //suppression dans SIEX car l'action devient visible
                    updatedStandardActionIds.Add(advisedActionOldId);

                    //Construction du Dictionnaire <ANCIENAPIID,NOUVEAUBPID>
                    advisedActionsNewIds.Add(advisedActionOldId, newId);

                    //on met à jour les ids dans les différentes collections
                    if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(action.ActionPlots))
                    {
                        foreach (ActionPlot actionPlot in action.ActionPlots)
                        {
                            actionPlot.ActionId = newId;
                        }
                    }
                    if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(action.ActionEquipments))
                    {
                        foreach (var element in action.ActionEquipments)
                        {
                            element.ActionId = newId;
                        }
                    }
                    if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(action.ActionHarvests))
                    {
                        foreach (var element in action.ActionHarvests)
                        {
                            element.ActionId = newId;
                        }
                    }
                    if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(action.ActionSupplies))
                    {
                        foreach (var element in action.ActionSupplies)
                        {
                            element.ActionId = newId;
                        }
                    }
                    if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(action.ActionThirds))
                    {
                        foreach (var element in action.ActionThirds)
                        {
                            element.ActionId = newId;
                        }
                    }
                    if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(action.ActionDocuments))
                    {
                        foreach (var element in action.ActionDocuments) {
                            element.ActionId = newId;
                        }
                    }
                }
                else
                {
                    actionsToUpdate.Add(action);
                }
            }

            // Advised actions are added before ordinary ones are updated; the two groups never
            // overlap because each action goes to exactly one of them in the loop above.
            if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(actionsToAdd))
            {
                actionDalService.AddActions(actionsToAdd,
                    new ActionFilter()
                    {
                        FilterInfoLevels = FilterInfoLevels.RuleCheckedStatus,
                        UnitConversionMode = unitConversionMode
                    },
                        null, valueBR, out count);
                businessResult.Merge(valueBR);
                businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(actionsToAdd.Select(action => action.Id).ToHashSet()));
                // Only valueBR is tested here, not the content check merged just above, so
                // visibility of the old actions is switched as soon as the insert itself
                // succeeded.
                if (!valueBR.HasViolations())
                {
                    //Mise à jour de la visibilité des actions de fertilisation dans SIEX à non visible
                    ActionDalService.UpdateFertilizingActionVisibility(updatedStandardActionIds, null);
                }
                else
                {
                    // On a failed insert the mapping is emptied so the caller never receives new
                    // ids for rows that were not written.
                    advisedActionsNewIds = new Dictionary<Guid, Guid>();
                }
            }
            if (Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty(actionsToUpdate))
            {
                actionFilter = new ActionFilter() { FilterInfoLevels = FilterInfoLevels.RuleCheckedStatus, UnitConversionMode = unitConversionMode };
                BusinessResult valueBr = new BusinessResult();
                actionDalService.UpdateActions(actionsToUpdate, actionInfoLevels, actionFilter, null, valueBr, true);
                businessResult.Merge(valueBr);
                businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(actionsToUpdate.Select(action => action.Id).ToHashSet()));
            }

            if (!businessResult.HasViolations())
            {
                // Plot results are refreshed only when at least one balance-related info level is
                // requested; since None was turned into PlotRules earlier, a call with None always
                // refreshes them.
                if ((actionInfoLevels & ActionInfoLevels.PlotRules) == ActionInfoLevels.PlotRules ||
                            (actionInfoLevels & ActionInfoLevels.ResidualBalances) == ActionInfoLevels.ResidualBalances ||
                            (actionInfoLevels & ActionInfoLevels.ComputedBalances) == ActionInfoLevels.ComputedBalances)
                {
                    List<Guid> changedPlotIds = new List<Guid>();
                    // Plots from both the stored and the incoming version are gathered, so a plot
                    // removed from an action is refreshed as well as one added to it; duplicates
                    // are dropped before the refresh.
                    foreach (Action existingAction in existingActions)
                    {
                        changedPlotIds.AddRange(existingAction.ActionPlots.Select(plot => plot.PlotId));
                    }
                    foreach (Action action in actions)
                    {
                        changedPlotIds.AddRange(action.ActionPlots.Select(item => item.PlotId));
                    }
                    ActionRule actionRule = new ActionRule();
                    ActionCollection tmpActions = new ActionCollection();
                    tmpActions.AddRange(existingActions);
                    tmpActions.AddRange(actions);
                    List<Guid> changedPlots = new List<Guid>(changedPlotIds.Distinct());

                    fertiService.UpdateUserActionPlotResults(changedPlots, actionRule.GetActionStatuses(tmpActions), businessResult);

                    if (businessResult.IsSuccess)
                    {
                        // This call replaces businessResult through its out parameter, so messages
                        // merged before it are kept only if the called code carries them over.
                        fertiService.UpdateFertiActionPlotResults(changedPlots, out businessResult);
                    }
                }
            }
            if (!businessResult.HasViolations())
            {
                // Diagnoses run on the added actions first, then the updated ones; added actions
                // already carry their new ids at this point.
                orderedActions.AddRange(actionsToAdd);
                orderedActions.AddRange(actionsToUpdate);
                DiagnosisManagerService diagnosisManagerService = new DiagnosisManagerService();

                // On récupère l'unité courante de l'utilisateur
                var userUnitSettings = new SettingsService().LoadUnit(out canBR);
                businessResult.Merge(canBR);

                diagnosisManagerService.ActionDiagnosis(DiagnosisContext.Action, diagnoses, orderedActions, userUnitSettings, out valueBR);
                businessResult.Merge(valueBR);
            }
        }

        // ATTENTION CETTE METHODE ACCEPTE DEUX VALEURS POUR ACTIONDELETEMODE : 
        // - ActionDeleteMode.Standard si toutes les actions de la liste néssessitent la même validation de suppression
        // - FactDelete, si des actions de la liste peuvent ou pas être facturées au moment de la validation de la suppression
        /// <summary>
        /// Méthode permettant la suppression des actions
        /// </summary>
        /// <param name="actionIds">Liste des identifiants des actions</param>
        /// <param name="actionDeleteMode">Mode de suppression</param>
        /// <param name="businessResult">Couche Business</param>
        public void DeleteActions(List<Guid> actionIds, ActionDeleteMode actionDeleteMode, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(actionIds, "actionIds");
            businessResult = new BusinessResult();
            ActionCollection actions = null;
            BusinessResult valueBR = new BusinessResult();
            ActionDalService actionDalService = new ActionDalService();
            FertiService fertiService = new FertiService();
            HashSet<Guid> changedPlots = new HashSet<Guid>();

            // The actions are loaded before deletion because their plot ids are needed afterwards
            // to refresh results, and they cannot be read back once deleted.
            actions = actionDalService.LoadActionsWithDependencies(actionIds,
                LoadingLevel.SimpleLevel,
                ActionInfoLevels.PlotRules | ActionInfoLevels.ResidualBalances,
                new ActionFilter() { FilterInfoLevels = FilterInfoLevels.RuleCheckedStatus },
                null,
                businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            // The deletion uses the ids passed in, not the loaded actions, so ids that did not
            // load are still sent for deletion.
            actionDalService.DeleteActions(actionIds, false, actionDeleteMode,
                new ActionFilter() { FilterInfoLevels = FilterInfoLevels.RuleCheckedStatus },
                null, businessResult);

            if (!businessResult.HasViolations())
            {
                foreach (var action in actions)
                {
                    // Null entries and actions without plots are skipped; when no plot is found,
                    // no result refresh happens.
                    if (action != null && action.ActionPlots != null)
                    {
                        changedPlots.UnionWith(action.ActionPlots.Select(item => item.PlotId));
                    }  
                }

                if (changedPlots.Count > 0)
                {
                    fertiService.UpdateUserActionPlotResults(changedPlots, new ActionRule().GetActionStatuses(actions), valueBR);

                    businessResult.Merge(valueBR);

                    if (businessResult.IsSuccess)
                        fertiService.UpdateFertiActionPlotResults(changedPlots, out businessResult);
                }
            }

        }

        /// <summary>
        /// Méthode permettant la suppression des intrants ou tiers sur des actions
        /// Elle gère la suppression des données stockées sur les parcelles
        /// </summary>
        /// <param name="supportIds">Liste des identifiants des supports</param>
        /// <param name="actionIds">Liste des identifiants des actions</param>
        /// <param name="deleteKinds">Type de supports</param>
        /// <param name="actionStatuses">Statut des actions</param>       
        /// <param name="businessResult">Couche Business</param>
        public void DeleteActionSupports(List<Guid> supportIds, List<Guid> actionIds, DeleteKinds deleteKinds, ActionStatuses actionStatuses, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BusinessResult valueBR;
            Dictionary<int, List<Guid>> modifiedPlotIds;
            ActionDalService actionDalService = new ActionDalService();

            // Pour l'instant je garde la gestion sur les supports uniquement !!
            if (supportIds != null && supportIds.Any())
            {
                // The affected plots, grouped by an integer key, are read before the supports are
                // deleted, since the links used to find them no longer exist afterwards.
                modifiedPlotIds = (Dictionary<int, List<Guid>>)ActionDalService.GetDeleteDependencyActionPlotIds(new HashSet<Guid>(supportIds), null, null, businessResult);
                
                if (!businessResult.HasViolations())
                {
                    ActionFilter actionFilter = new ActionFilter() { FilterInfoLevels = FilterInfoLevels.RuleCheckedStatus };

                    // Without action ids the filter is left without them, so the deletion is not
                    // narrowed to particular actions.
                    if(EnumerableHelper.IsNotNullOrEmpty(actionIds))
                    {
                        actionFilter.ActionIds = actionIds;
                    }
                    valueBR = actionDalService.DeleteActionSupports(actionFilter, supportIds, deleteKinds, actionStatuses, null);
                    businessResult.Merge(valueBR);

                    if (!businessResult.HasViolations())
                    {
                        // on rafrachit les résultats utilisateurs
                        new FertiService().UpdateActionPlotResults(modifiedPlotIds, businessResult);
                    }
                }
            }
        }
        #endregion

        #region ILoader<Action, ActionFilter> Members

        /// <summary>
        /// Méthode permettant de charger les entités
        /// </summary>
        /// <param name="filter">Filtre utilisé pour charger les entités</param>
        /// <returns>resultat de l'appel du service</returns>
        public Lanlavik.Data.BusinessResult<List<Action>> LoadData(ActionFilter filter)
        {
            Lanlavik.Data.BusinessResult<List<Action>> result = new Lanlavik.Data.BusinessResult<List<Action>>();
            BusinessResult valueBr;
            List<Guid> actionIds = null;

            // A null Ids list is passed on as null rather than as an empty list, leaving the
            // choice of actions to the rest of the filter.
            if (filter.Ids != null)
            {
                actionIds = filter.Ids.ToList();
            }
            result.Value = this.LoadActions(actionIds, filter.LoadingLevel, filter.ActionInfoLevel, filter, out valueBr);
            result.Merge(valueBr);

            return result;
        }
        #endregion

        #region IMerger<Action, ActionFilter> Members

        /// <summary>
        /// Method for saving the entities.
        /// </summary>
        /// <param name="entities">List of the objects to merge</param>
        /// <param name="filter">Action filter</param>
        /// <returns>resultat de l'appel du service</returns>
        public BusinessResult MergeData(List<Action> entities, ActionFilter filter)
        {
            BusinessResult result = new BusinessResult();
            // A null or empty list returns an empty successful result without touching the data
            // layer.
            if (Lanlavik.Data.EnumerableHelper.IsNullOrEmpty(entities))
            {
                return result;
            }

            BusinessResult valueBr = new BusinessResult();
            ActionDalService actionDalService = new ActionDalService();

            // Unlike UpdateActions, this path runs no rule check, no plot result refresh and no
            // diagnosis.
            actionDalService.UpdateActions(new ActionCollection(entities), filter.ActionInfoLevel, filter, null, valueBr, true);
            result.Merge(valueBr);
            result.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(entities.Select(a => a.Id).ToHashSet()));
            
            return result;
        }

        #endregion

        /// <summary>
        /// Calcule le centroid d'actions à partir de leurs plots associés
        /// </summary>
        /// <param name="idActionsWithIdPlots">dictionnaire [idAction, list<idPlot>] correspondant à la liste des actions pour lesquelles il faut obtenir le centroïd </param>
        /// <returns>dictionnaire [idAction, Point2d] correspondant à l'idAction et à son centroid</returns>
        public BusinessResult<Dictionary<Guid, Point2d>> GetCentroidActions(Dictionary<Guid, List<Guid>> idActionsWithIdPlots)
        {
            var result = new BusinessResult<Dictionary<Guid, Point2d>>();
            result.Value = new Dictionary<Guid, Point2d>();
            var centroids = new List<Point2d>();
            Point2d tmp;
            Dictionary<Guid, Point2d> dicPlotCenter;
            //récupération des plotIds à partir de l'action SEULEMENT si la liste de plot est null.
            if (idActionsWithIdPlots.Any(x => x.Value == null))
            {
                var actionPlots = ActionDalService.GetAllPlotIdsByActionIds(idActionsWithIdPlots.Keys.ToList(), null);
                result.Merge(actionPlots);
                foreach (KeyValuePair<Guid, List<Guid>> entry in actionPlots.Value)
                {
                    if (idActionsWithIdPlots[entry.Key] == null && actionPlots.Value.ContainsKey(entry.Key))
                        idActionsWithIdPlots[entry.Key] = actionPlots.Value[entry.Key];
                }
            }
            //récupération des plots et leur boundingCenter associé
            dicPlotCenter = PlotDalService.GetBoundingCenter(idActionsWithIdPlots.Values.Where(ids => ids != null).SelectMany(ids => ids).ToList(), null, result);
            //calcul du centroïd à partir des boundingCenter des plots
            foreach (var dicIdPlots in idActionsWithIdPlots)
            {
                if (dicIdPlots.Value == null)
                {
                    continue;
                }

                foreach (var idPlot in dicIdPlots.Value)
                {
                    // Plots with no bounding centre are ignored; an action whose plots all lack
                    // one gets no entry in the result.
                    if (dicPlotCenter.TryGetValue(idPlot, out tmp))
                    {
                        centroids.Add(tmp);
                    }
                }

                if (!Lanlavik.Data.EnumerableHelper.IsNullOrEmpty(centroids))
                {
                    var centroid = new Point2d();
                    // The centroid is the plain mean of the plot centres, unweighted by area:
                    // centres (0,0) and (4,2) give (2,1).
                    centroid.X = centroids.Average(point2d => point2d.X);
                    centroid.Y = centroids.Average(point2d => point2d.Y);
                    result.Value.Add(dicIdPlots.Key, centroid);
                    // The list is shared across actions and cleared only when it holds points, so
                    // it is empty again before the next action is read.
                    centroids.Clear();
                }
            }
            return result;
        }

        public BusinessResult<ActionCollection> LoadActionHistory(Guid plotId, int nbHarvestYears)
        {
            BusinessResult<ActionCollection> result = new BusinessResult<ActionCollection>();
            BusinessResult businessResult = new BusinessResult();
            // The plot ids span the given number of harvest years of history for the field; on
            // failure nothing is loaded.
            HashSet<Guid> plotIds = PlotDalService.GetPlotHistoryIds(plotId, nbHarvestYears, businessResult);
            result.Merge(businessResult);
            if (result.HasViolations())
            {
                return result;
            }

            ActionInfoLevels actionInfoLevels = ActionInfoLevels.PlantSupplies | ActionInfoLevels.Supplies | ActionInfoLevels.ActionSupportPeriods;
            ActionFilterSettings actionFilterSettings = new ActionFilterSettings() { ActionStatuses = ActionStatuses.Realized };
            // Only realised actions with fertiliser supplies on those plots are loaded.
            ActionFilter actionFilter = new ActionFilter() { PlotIds = plotIds.ToList(), SupplyCategories = Common.Supply.SupplyCategories.Fertilizer, ActionFilterSettings = actionFilterSettings };

            BusinessResult getWithDepResult = new BusinessResult();
            result.Value = new ActionDalService().LoadActionsWithDependencies(null, LoadingLevel.DataLevel, actionInfoLevels, actionFilter, null, getWithDepResult);
            result.Merge(getWithDepResult);

            BusinessResult suppCatIdsResult = new BusinessResult();
            HashSet<Guid> supplyCatIds = PlotDalService.GetSupportIdsByPlotIds(plotIds, null, suppCatIdsResult, out var _);
            result.Merge(suppCatIdsResult);

            // A final pass keeps only the actions linked to the supports found on these plots;
            // errors from the support lookup are merged but do not stop this pass.
            result.Value = ActionRule.FilterActionsBySupportIds(result.Value, supplyCatIds);

            return result;
        }

        /// <summary>
        /// Méthode permettant de générer les actions selon un point de référence.
        /// </summary>
        /// <param name="plotIds">Liste des parcelles  générer</param>
        /// <param name="refPlotId">Parcelle de référence</param>
        /// <param name="refActionIds">Liste des actions de la parcelle de référence à générer</param>
        /// <param name="offset">Offset du bounding box</param>
        /// <returns>Un BusinessResult avec au moins une liste d'actions générées. Peut également contenir le résultat du traitement.</returns>
        /// <remarks>L'opération est fonctionnellement impossible si le plotId de référence n'est présent dans la liste des parcelles à traiter</remarks>
        public BusinessResult<ActionGenerationResult> Generate(IList<Guid> plotIds, Guid refPlotId, IList<Guid> refActionIds, double offset)
        {
           return new ActionGeneration().Execute(plotIds, refPlotId, refActionIds, offset);
        }

        #endregion
        
        public BusinessResult TestSiexIds(Lanlavik.PV.Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
            CuadernoActionTestDal worker = new CuadernoActionTestDal()
            {
                DefaultFilterSettings = defaultFilterSettings
            };
            worker.Execute();
            return worker.BR;
        }

    }
}
