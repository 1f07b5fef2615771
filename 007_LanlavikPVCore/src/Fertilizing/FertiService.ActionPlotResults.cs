/*
 * Refreshes stored fertilizing-plan results after actions change, and builds per-plot, per-element
 * result sets. The action-driven overloads of UpdateActionPlotResults split the affected plots
 * into two groups. Plots whose actions are executed or planned are recomputed through
 * UpdateUserActionPlotResults. Plots with advised actions are loaded with the LastAction advice
 * kind and passed to UpdateFertiActionPlotResults. LoadPlotResults first fills a grid with one
 * entry for every plot and element, then fills in methods and, optionally, doses inside a single
 * data session. A BusinessResult is passed through every step, and most steps run only while it
 * reports success.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map;
using Isg = Lanlavik.PV;
using IPConnect = Lanlavik.Progiciel.Data.Connect;
using IP = Lanlavik.Progiciel;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    ///   <para>
    /// Fertilizing Core Service.
    /// </para>
    /// </summary>
    public partial class FertiService : ServiceBase, IFertiService
    {
        /// <summary>
        /// Défini le code de la gamme et la méthode de calcul pour l'élément donné du plan de fumure donné.
        /// </summary>
        /// <param name="fertiMethod">La méthode de calcul défini par l'utilisateur.</param>
        /// <param name="fertiPlot">Le plan de fumure.</param>
        /// <param name="fertiElement">L'élément de fumure.</param>
        private void SetMainFormulaCodeAndMethodCode(FertiMethod fertiMethod, FertiPlot fertiPlot, FertiElements fertiElement)
        {
            // A null method changes nothing, including the plot's UnknownMethodCause.
            if (fertiMethod == null)
            {
                return;
            }

            // Only a non-empty main formula code clears the unknown-method cause; an empty code
            // leaves whatever cause the plot already had.
            if (!fertiMethod.MainFormulaCode.IsNullOrEmpty())
            {
                fertiPlot.FertiPlotDescription.UnknownMethodCause = UnknownMethodCause.None;
            }

            // Each element writes only to its own result object, and any element value without a
            // case here leaves every result untouched.
            switch (fertiElement)
            {

                case FertiElements.Nitrogen:
                    // This comparison must run before MethodCode is overwritten below; after that
                    // assignment it would always give false. Only nitrogen records whether its
                    // method changed.
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.HasMethodChanged = fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != fertiMethod.MethodCode;

                    fertiPlot.FertiPlotDescription.FertiPlotNResult.FertiMethodId = fertiMethod.MethodId;
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode = fertiMethod.MainFormulaCode;
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode = fertiMethod.MethodCode;
                    break;
                // The remaining elements copy the same three fields but set no change flag.
                case FertiElements.Phosphorus:
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.FertiMethodId = fertiMethod.MethodId;
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode = fertiMethod.MainFormulaCode;
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.MethodCode = fertiMethod.MethodCode;
                    break;
                case FertiElements.Potassium:
                    fertiPlot.FertiPlotDescription.FertiPlotKResult.FertiMethodId = fertiMethod.MethodId;
                    fertiPlot.FertiPlotDescription.FertiPlotKResult.MainFormulaCode = fertiMethod.MainFormulaCode;
                    fertiPlot.FertiPlotDescription.FertiPlotKResult.MethodCode = fertiMethod.MethodCode;
                    break;
                case FertiElements.Sulphur:
                    fertiPlot.FertiPlotDescription.FertiPlotSResult.FertiMethodId = fertiMethod.MethodId;
                    fertiPlot.FertiPlotDescription.FertiPlotSResult.MainFormulaCode = fertiMethod.MainFormulaCode;
                    fertiPlot.FertiPlotDescription.FertiPlotSResult.MethodCode = fertiMethod.MethodCode;
                    break;
                case FertiElements.Magnesium:
                    fertiPlot.FertiPlotDescription.FertiPlotMGResult.FertiMethodId = fertiMethod.MethodId;
                    fertiPlot.FertiPlotDescription.FertiPlotMGResult.MainFormulaCode = fertiMethod.MainFormulaCode;
                    fertiPlot.FertiPlotDescription.FertiPlotMGResult.MethodCode = fertiMethod.MethodCode;
                    break;
                case FertiElements.CalciumMgO:
                    fertiPlot.FertiPlotDescription.FertiPlotCaOResult.FertiMethodId = fertiMethod.MethodId;
                    fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode = fertiMethod.MainFormulaCode;
                    fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MethodCode = fertiMethod.MethodCode;
                    break;
            }
        }

        /// <summary>
        /// Retourne un plan de fumure vide.
        /// </summary>
        /// <param name="fertiPlot"> Le plan de fumure</param>
        /// <returns> Un plan de fumure vide</returns>
        private static FertiPlot EmptyFertiPlot(FertiPlot fertiPlot)
        {
            // The null check runs before the source is copied.
            ParameterHelper.CheckNullParameter(fertiPlot, "fertiPlot");
            // The source is copied into surfacePlot, then the parameter is rebound to a fresh
            // template, so the caller's object is never written to. Every field not copied below
            // keeps its template value.
            FertiPlot surfacePlot = fertiPlot.DeepCopy();
            fertiPlot = FertilizingRule.GetEmptyFertiPlot();
            fertiPlot.Id = surfacePlot.Id;
            fertiPlot.MapObjectId = surfacePlot.MapObjectId;
            fertiPlot.ObjectBusinessKindId = surfacePlot.ObjectBusinessKindId;
            // The description fields are written straight into the template's description, so this
            // relies on GetEmptyFertiPlot returning a plot whose description and per-element
            // results already exist.
            if (surfacePlot.FertiPlotDescription != null)
            {
                fertiPlot.FertiPlotDescription.PlotId = surfacePlot.FertiPlotDescription.PlotId;
                fertiPlot.FertiPlotDescription.MainPlotId = surfacePlot.FertiPlotDescription.MainPlotId;
                fertiPlot.FertiPlotDescription.Comment = surfacePlot.FertiPlotDescription.Comment;
                fertiPlot.FertiPlotDescription.PlotSupportId = surfacePlot.FertiPlotDescription.PlotSupportId;
                fertiPlot.FertiPlotDescription.CityId = surfacePlot.FertiPlotDescription.CityId;
                fertiPlot.FertiPlotDescription.CropId = surfacePlot.FertiPlotDescription.CropId;
                fertiPlot.FertiPlotDescription.SoilKindId = surfacePlot.FertiPlotDescription.SoilKindId;
                fertiPlot.FertiPlotDescription.FarmId = surfacePlot.FertiPlotDescription.FarmId;
                fertiPlot.FertiPlotDescription.HarvestYearId = surfacePlot.FertiPlotDescription.HarvestYearId;
                fertiPlot.FertiPlotDescription.Name = surfacePlot.FertiPlotDescription.Name;
                fertiPlot.FertiPlotDescription.Surface = surfacePlot.FertiPlotDescription.Surface;
                fertiPlot.FertiPlotDescription.IsletId = surfacePlot.FertiPlotDescription.IsletId;
                fertiPlot.FertiPlotDescription.IsSensitiveArea = surfacePlot.FertiPlotDescription.IsSensitiveArea;
                fertiPlot.FertiPlotDescription.IsChecked = surfacePlot.FertiPlotDescription.IsChecked;
                fertiPlot.FertiPlotDescription.ComputeToolUse = surfacePlot.FertiPlotDescription.ComputeToolUse;
                fertiPlot.FertiPlotDescription.FertiPlotsGroup = surfacePlot.FertiPlotDescription.FertiPlotsGroup;
                fertiPlot.FertiPlotDescription.UnknownMethodCause = surfacePlot.FertiPlotDescription.UnknownMethodCause;
                fertiPlot.FertiPlotDescription.HarvestYearId = surfacePlot.FertiPlotDescription.HarvestYearId;
                fertiPlot.FertiPlotDescription.HarvestYearCode = surfacePlot.FertiPlotDescription.HarvestYearCode;
                fertiPlot.FertiPlotDescription.PVPlotKind = surfacePlot.FertiPlotDescription.PVPlotKind;

                // Of each element's result, only MainFormulaCode is carried over; method id,
                // method code and every computed value come back in their template state.
                if (surfacePlot.FertiPlotDescription.FertiPlotNResult != null)
                {
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode = surfacePlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
                }
                if (surfacePlot.FertiPlotDescription.FertiPlotPResult != null)
                {
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode = surfacePlot.FertiPlotDescription.FertiPlotPResult.MainFormulaCode;
                }
                if (surfacePlot.FertiPlotDescription.FertiPlotKResult != null)
                {
                    fertiPlot.FertiPlotDescription.FertiPlotKResult.MainFormulaCode = surfacePlot.FertiPlotDescription.FertiPlotKResult.MainFormulaCode;
                }
                if (surfacePlot.FertiPlotDescription.FertiPlotSResult != null)
                {
                    fertiPlot.FertiPlotDescription.FertiPlotSResult.MainFormulaCode = surfacePlot.FertiPlotDescription.FertiPlotSResult.MainFormulaCode;
                }
                if (surfacePlot.FertiPlotDescription.FertiPlotMGResult != null)
                {
                    fertiPlot.FertiPlotDescription.FertiPlotMGResult.MainFormulaCode = surfacePlot.FertiPlotDescription.FertiPlotMGResult.MainFormulaCode;
                }
                if (surfacePlot.FertiPlotDescription.FertiPlotCaOResult != null)
                {
                    fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode = surfacePlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode;
                }
            }
            // Only the four surface fields are copied; the template's PlotSurfaces object is
            // reused.
            if (surfacePlot.PlotSurfaces != null)
            {
                fertiPlot.PlotSurfaces.Surface = surfacePlot.PlotSurfaces.Surface;
                fertiPlot.PlotSurfaces.PlanSurface = surfacePlot.PlotSurfaces.PlanSurface;
                fertiPlot.PlotSurfaces.PlotSPESpreadingSurfaces = surfacePlot.PlotSurfaces.PlotSPESpreadingSurfaces;
                fertiPlot.PlotSurfaces.PlotZNTSpreadingSurfaces = surfacePlot.PlotSurfaces.PlotZNTSpreadingSurfaces;
            }
            // Previous inputs are replaced by a new description holding an empty fertilizer
            // collection, whatever the source held.
            fertiPlot.PreviousInputDescription = new PreviousInputDescription()
            {
                PreviousInputFertilizers = new PreviousInputFertilizerCollection(1)
            };
            // The decision-tool description is carried over from the copy unchanged.
            fertiPlot.OADDescription = surfacePlot.OADDescription;
            return fertiPlot;
        }

        /// <summary>Met à jour les résultats du plan de fumure lorsqu'une action est modifiée.</summary>
        /// <param name="deleteDependencyActionPlotIds">The delete dependency action plot ids.</param>
        /// <param name="businessResult">The business result.</param>
        internal void UpdateActionPlotResults(Dictionary<int, List<Guid>> deleteDependencyActionPlotIds, BusinessResult businessResult)
        {
            // si aucune action passée en paramètre pas la peine d'aller plus loin.
            if (deleteDependencyActionPlotIds == null) return;
            // Construit la liste des id des parcelles (enlève les doublons => colonne "action advised" = false).
            HashSet<Guid> plotIds = new HashSet<Guid>();
            // The dictionary is keyed by the integer form of each status's string value; a missing
            // key leaves the list null, which the next line tolerates.
            List<Guid> actionExecutedPlotIds;
            deleteDependencyActionPlotIds.TryGetValue(Convert.ToInt32(ActionStatuses.ActionExecuted.StringValueOf()), out actionExecutedPlotIds);
            // Executed and planned plot ids are merged into one set, so a plot listed under both
            // is recomputed once.
            if (actionExecutedPlotIds != null) plotIds.UnionWith(actionExecutedPlotIds);

            List<Guid> actionInPlantedPlotIds;
            deleteDependencyActionPlotIds.TryGetValue(Convert.ToInt32(ActionStatuses.ActionInPlanted.StringValueOf()), out actionInPlantedPlotIds);
            if (actionInPlantedPlotIds != null) plotIds.UnionWith(actionInPlantedPlotIds);

            List<Guid> actionToBeExecutedPlotIds;
            // To-be-executed plots are kept apart from the set above and follow the
            // advised-results path instead.
            deleteDependencyActionPlotIds.TryGetValue(Convert.ToInt32(ActionStatuses.ActionToBeExecuted.StringValueOf()), out actionToBeExecutedPlotIds);

            // Résultats des actions exécutées/en plannifiées
            if (plotIds.Any())
            {
                // Update des parcelles utilisateurs
                UpdateUserActionPlotResults(plotIds, ActionStatuses.None, businessResult);
            }

            // Résultats des actions à exécuter. 
            if (actionToBeExecutedPlotIds.IsNotNullOrEmpty())
            {
                // Results for to-be-executed plots are reloaded with the LastAction advice kind,
                // so they are recomputed from the last action rather than created.
                FertiPlotFilter fertiPlotFilter = new FertiPlotFilter()
                {
                    IsFertiPlotCreating = false,
                    FertiPlotAdviceKind = FertiPlotAdviceKind.LastAction,
                    LoadingLevel = LoadingLevel.All,
                    PlotIds = new HashSet<Guid>(actionToBeExecutedPlotIds),
                    FertiPlotInfoLevels = FertiPlotInfoLevels.Results
                };
                // The load reports its errors through the shared businessResult, which the check
                // below reads.
                FertiPlotCollection fertiPlots = FertiDalService.LoadFertiPlots(fertiPlotFilter, businessResult);
                // Results are recomputed only if loading raised no violations.
                if (!businessResult.HasViolations())
                {
                    // The returned collection is not used here; the out argument rebinds the local
                    // businessResult parameter.
                    UpdateFertiActionPlotResults(fertiPlots, out businessResult);
                }
            }

        }

        /// <summary>
        /// Récupère la liste des unités.
        /// </summary>
        /// <param name="businessResult">Business result</param>
        /// <returns> La liste des unités.</returns>
        private static UnitCollection GetUnits(BusinessResult businessResult = null)
        {
            // When no result is supplied, a throwaway one is created, so load errors are not
            // reported to any caller.
            businessResult = businessResult ?? new BusinessResult();
            // Units are loaded at the Results info level with default filter settings.
            return new UnitDalService().LoadUnits(new UnitFilter
            {
                UnitInfoLevel = UnitsInfoLevels.Results,
                DefaultFilterSettings = new DefaultFilterSettings()
            }, businessResult);
        }

        /// <summary>
        /// Met à jour les résultats à partir des actions réalisées ou planifiées
        /// </summary>
        /// <param name="actions">Liste des actions réalisées ou planifiées</param>
        /// <param name="supportIds">Liste des ids de support pour lequels on met à jour les résultats</param>
        /// <param name="fertiPlots">Liste des plans de fumure pour lesquels le calcul est forcément à faire à partir des actions réalisées ou planifiées</param>
        /// <param name="businessResult">business result</param>
        public FertiPlotCollection UpdateActionPlotResults(ActionCollection actions, List<Guid> supportIds, FertiPlotCollection fertiPlots, BusinessResult businessResult)
        {
            // One ActionRule instance serves both plot-id lookups and the status extraction.
            ActionRule fertilizingActionRule = new ActionRule();
            FertiPlotCollection updatedPlots = null;
            // Actions are split by IsActionAdvised: this collection holds every non-advised
            // action, and a second one built below holds the advised ones.
            ActionCollection actionsExecutedOrInPlanted = new ActionCollection(actions.Where(item => !ActionRule.IsActionAdvised(item.ActionDescription.ActionStatusId)));
            // Plot ids are resolved from the non-advised actions together with supportIds; any
            // failure stops the method before anything is recomputed.
            List<Guid> plotIds = fertilizingActionRule.GetPlotIds(actionsExecutedOrInPlanted, supportIds, businessResult);
            // A failure at any step returns null, which is also the result when there are no
            // advised actions.
            if (!businessResult.IsSuccess)
            {
                return updatedPlots;
            }
            if (plotIds.IsNotNullOrEmpty())
            {
                // The statuses of the executed or planned actions are passed along, so the
                // recomputation knows which kinds of action changed.
                UpdateUserActionPlotResults(plotIds, fertilizingActionRule.GetActionStatuses(actionsExecutedOrInPlanted), businessResult);
                if (!businessResult.IsSuccess)
                {
                    return updatedPlots;
                }
            }
            // Advised actions alone decide which plots the return value covers.
            ActionCollection advisedActions = new ActionCollection(actions.Where(item => ActionRule.IsActionAdvised(item.ActionDescription.ActionStatusId)));
            if (advisedActions.Any())
            {
                // Advised plot ids are resolved with the same supportIds as the first group.
                List<Guid> advisedActionsPlotIds = fertilizingActionRule.GetPlotIds(advisedActions, supportIds, businessResult);
                if (!businessResult.IsSuccess)
                {
                    return updatedPlots;
                }
                // This collection gathers every plot to recompute: caller-supplied plots first,
                // then any still missing that are loaded from storage.
                FertiPlotCollection updatingActionFertiPlots = new FertiPlotCollection();
                if (fertiPlots != null)
                {
                    // A caller-supplied plot is reused only if it has a description and its PlotId
                    // is among the advised plot ids.
                    updatingActionFertiPlots.AddRange(fertiPlots.Where(item => item.FertiPlotDescription != null && advisedActionsPlotIds.Contains(item.FertiPlotDescription.PlotId)));
                }
                // Ids already covered are removed so only the rest are loaded. For example,
                // advised ids A, B and C with a supplied plot for A leave B and C to load.
                advisedActionsPlotIds.RemoveAll(item => updatingActionFertiPlots.Exists(fertiPlot => fertiPlot.FertiPlotDescription.PlotId == item));
                if (advisedActionsPlotIds.Any())
                {
                    FertiPlotFilter fertiPlotFilter = new FertiPlotFilter()
                    {
                        IsFertiPlotCreating = false,
                        FertiPlotAdviceKind = FertiPlotAdviceKind.LastAction,
                        LoadingLevel = LoadingLevel.All,
                        PlotIds = new HashSet<Guid>(advisedActionsPlotIds),
                        FertiPlotInfoLevels = FertiPlotInfoLevels.Results
                    };
                    // The extra plots are loaded with the same LastAction filter used for
                    // to-be-executed plots.
                    FertiPlotCollection additionalActionPlots = FertiDalService.LoadFertiPlots(fertiPlotFilter, businessResult);
                    // If this load fails, nothing is added, and the check below also skips the
                    // recomputation.
                    if (businessResult.IsSuccess)
                    {
                        updatingActionFertiPlots.AddRange(additionalActionPlots);
                    }
                }
                if (businessResult.IsSuccess)
                {
                    // The method's return value is whatever UpdateFertiActionPlotResults produces
                    // for the combined collection.
                    updatedPlots = UpdateFertiActionPlotResults(updatingActionFertiPlots, out businessResult);
                }
            }
            // Null here means there were no advised actions, since a failed step has already
            // returned.
            return updatedPlots;
        }

        /// <summary>
        /// Charge les résultats des plans de fumure du support demandé et des parcelles originelles de ce dernier (dans le cas d'un support GM).
        /// </summary>
        /// <param name="plotIds">Le id du ou des supports.</param>
        /// <param name="dosesNeeded">Récupérer les doses.</param>
        /// <param name="connect">connexion</param>
        /// <param name="businessResult">Une collection d'erreur métier.</param>
        /// <returns>Dictionnaire de Résultats par parcelle.</returns>
        public static Dictionary<Guid, PlotResultCollection> LoadPlotResults(IEnumerable<Guid> plotIds, bool dosesNeeded, IPConnect connect, BusinessResult businessResult)
        {
            //On initie la liste des résultats avec les id des parcelles spécifiées et la gamme
            Dictionary<Tuple<Guid, FertiElements>, PlotResult> plotResults = new Dictionary<Tuple<Guid, FertiElements>, PlotResult>();
            // One PlotResult is created for every pair of plot and element; two plots give twice
            // the number of elements. A repeated plot id makes Dictionary.Add throw.
            foreach (Guid plotId in plotIds)
            {
                // Every element gets an entry even if nothing is stored for it, so each plot's
                // final collection lists all elements.
                foreach (FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
                {
                    PlotResult plotResult = new PlotResult()
                    {
                        PlotId = plotId,
                        FertiElement = fertiElement
                    };

                    // The tuple key lets the loaders below find the entry for a given plot and
                    // element.
                    plotResults.Add(Tuple.Create(plotId, fertiElement), plotResult);
                }
            }

            // Methods, threshold and doses are all read through this one session connection, and
            // the session is completed only on success.
            using (DataAccessSession<SqlDataExceptionHandlerActionPlot> session = new DataAccessSession<SqlDataExceptionHandlerActionPlot>(connect, businessResult))
            {
                // Methods are indexed by MethodId for lookup; a repeated id would make
                // ToDictionary throw.
                Dictionary<Guid, FertiMethod> methods = LoadFertiMethods(session.Connection, businessResult).ToDictionary(item => item.MethodId);
                // Methods are filled into the grid entries in place, before any doses are loaded.
                LoadPlotResultFertiMethods(plotResults, methods, session.Connection, businessResult);
                if (dosesNeeded)
                {
                    // The threshold is read only when doses are requested.
                    int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.FertilizingCalculLimitPlotsNumber, session.Connection, businessResult);
                    // The grid has one entry per plot and element, and the threshold is multiplied
                    // by three. For example, a threshold of 100 loads up to 299 entries in one
                    // call; 300 or more are split.
                    if (plotResults.Count < thresholdValue * 3)
                    {
                        LoadPlotResultDoses(plotResults, session.Connection, businessResult);
                    }
                    else
                    {
                        // On joue la séquence en deux fois pour ne pas avoir un IN de taille trop importante. 
                        int sequenceRunsTime = (plotResults.Count / 2);

                        //On récupère les doses que pour une moitier des éléments parcelle / element.
                        LoadPlotResultDoses(plotResults.Take(sequenceRunsTime).ToDictionary(c => c.Key, c => c.Value), session.Connection, businessResult);

                        //On récupère le doses de l'autre moitié.
                        LoadPlotResultDoses(plotResults.Skip(sequenceRunsTime).ToDictionary(c => c.Key, c => c.Value), session.Connection, businessResult);
                    }
                }
                // Without Complete, disposing the session at the end of the using block leaves the
                // session uncompleted.
                if (businessResult.IsSuccess) session.Complete();
            }

            // The flat grid is regrouped by plot id, giving one collection per requested plot with
            // an entry for every element.
            return plotResults.Values.GroupBy(item => item.PlotId).ToDictionary(group => group.Key, group => new PlotResultCollection(group));
        }
    }
}
