/*
 * Static helpers that reshape actions recorded on plots, each carrying plot lines and per-support
 * links for supplies, equipment, harvests and thirds. SplitAction clones one action per group of
 * plot ids, trims each clone with RemoveSupportOnActionSupportProdFact, then rescales duration
 * (via CalculateActionDuration) and drench volume by worked surface.
 * ConvertActionsToAdvizedActions turns selected actions into recommended ones in place, filters
 * supplies with RemoveActionSupplies and hands support removal to ActionRule. The remaining
 * helpers build a plot-action load filter, divide a quantity by a surface and shift action dates
 * by one year.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
    public static class ActionHelper
    {
        /// <summary>
        /// Scinde une action appliquée sur plusieurs parcelles en plusieurs actions simples
        /// </summary>
        /// <param name="action">Action à scinder</param>
        /// <param name="plotIdsPartitions">
        /// Identifiants des parcelles (groupés par ensemble (Pour les parcelles sans modèle, regroupement d'une même exploitation)).
        /// </param>
        /// <param name="advisedNewStatus">Statut à donner aux nouvelles actions</param>
        /// <returns>Actions scindées</returns>
        public static ActionCollection SplitAction(Common.Action.Action action, IReadOnlyCollection<List<Guid>> plotIdsPartitions, ActionStatuses? advisedNewStatus)
        {
            ActionCollection newActionCollection = new ActionCollection();

            foreach (List<Guid> plotIds in plotIdsPartitions)
            {
                // Each partition works on a clone, so the source action keeps every plot; its full
                // worked surface is the denominator for the duration and drench volume ratios
                // below.
                Common.Action.Action newAction = action.Clone();

                // Only clones still in the recommended status take the advised status; clones in
                // any other status keep theirs, and a null advised status changes nothing.
                if (advisedNewStatus.HasValue && newAction.ActionDescription.ActionStatusId == (int)ActionStatuses.ApplicationRecommended)
                {
                    newAction.ActionDescription.ActionStatusId = (int)advisedNewStatus.Value;
                }

                newAction.ActionWeather = null;
                ActionRule.InitializeActionId(newAction);
                // Plots must be trimmed before the next two lines, because both read the clone's
                // remaining ActionPlots to compute its share of the source's surface.
                RemoveSupportOnActionSupportProdFact(newAction, plotIds);
                newAction.ActionDescription.Duration = CalculateActionDuration(action, newAction.ActionPlots.Select(x => x.SupportId));
                // Drench volume is split in proportion to worked surface: a source of 900 over
                // plots of 2 and 4 gives a clone keeping the 2 plot 900 × 2 / 6 = 300.
                newAction.ActionDescription.DrenchVolume = action.ActionDescription.DrenchVolume * newAction.ActionPlots.Sum(s => s.WorkedSurface) / action.ActionPlots.Sum(i => i.WorkedSurface);
                newAction.ActionDescription.IsDiagPhytoExcluded = false;
                newAction.ActionDescription.DiagPhytoExcludedDate = null;
                newAction.ActionDescription.DiagPhytoExcludedUserId = null;

                if (EnumerableHelper.IsNotNullOrEmpty(newAction.ActionSupplies))
                {
                    foreach (ActionSupply actionSupply in newAction.ActionSupplies.Where(item => EnumerableHelper.IsNotNullOrEmpty(item.ActionSupportProdFacts)))
                    {
                        // Persistence is cleared on every supply-support link of the clone that
                        // had one.
                        foreach (var actionProdFactSupport in actionSupply.ActionSupportProdFacts.Where(item => item.Persistence != null))
                        {
                            actionProdFactSupport.Persistence = null;
                        }
                    }
                }

                newActionCollection.Add(newAction);
            }

            return newActionCollection;
        }


        /// <summary>
        /// Initialiser le filtre pour charger les actions avec les supports et les consommables.
        /// </summary>
        /// <returns>retourner le ActionFilter</returns>
        public static ActionFilter GetActionFilter(PlotFilter filter, List<Guid> plotIds)
        {
            ActionFilter actionFilter;
            // Without a caller-supplied ActionFilter, a new one is built that loads only visible
            // actions of the given plots, with description, supports, plots, equipment and
            // supplies, keeping the caller's statuses and diagnosis and supply-order flags.
            if (filter.ActionFilter == null)
            {
                actionFilter = new ActionFilter
                {
                    DefaultFilterSettings = filter.DefaultFilterSettings,
                    FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.PlotActions,
                    PlotIds = plotIds,
                    ActionInfoLevel =
                        ActionInfoLevels.ActionDescription
                        | ActionInfoLevels.ActionSupports
                        | ActionInfoLevels.ActionPlot
                        | ActionInfoLevels.ActionSupportEquipment
                        | ActionInfoLevels.ActionSupportSupply,
                    LoadingLevel = LoadingLevel.FullDescription,
                    ActionFilterSettings = new ActionFilterSettings { ActionStatuses = filter.ActionStatuses },
                    LoadOnlyVisibleActions = true,
                    WithDiagnosisInfo = filter.WithDiagnosisInfo,
                    AddSupplyOrder = filter.AddSupplyOrder
                };
            }
            else
            {
                // The caller's filter object is reused rather than copied, so its PlotIds is
                // overwritten for whoever else holds filter.ActionFilter.
                actionFilter = filter.ActionFilter;
                actionFilter.PlotIds = plotIds;
            }

            return actionFilter;
        }

        /// <summary>
        /// Suppression des supports concerné sur les associations Action_Support_Prodfact.
        /// </summary>
        /// <param name="action">Action</param>
        /// <param name="supportIds">Identifiants des supports</param>
        public static void RemoveSupportOnActionSupportProdFact(Common.Action.Action action, List<Guid> supportIds)
        {
            // The ids are matched against PlotId here, while the link filters below match on
            // SupportId of the plots that survive; plots must be removed first so those filters
            // see the trimmed list.
            action.ActionPlots.RemoveAll(x => !supportIds.Contains(x.PlotId));

            // Supplies, equipments, harvests and thirds are each iterated directly and drop every
            // support link whose SupportId is no longer among the action's plots.
            foreach (ActionSupply supply in action.ActionSupplies)
            {
                supply.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => !action.ActionPlots.Select(actionPlot => actionPlot.SupportId).Contains(actionSupportProdFact.SupportId));
            }

            foreach (ActionEquipment supply in action.ActionEquipments)
            {
                supply.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => !action.ActionPlots.Select(actionPlot => actionPlot.SupportId).Contains(actionSupportProdFact.SupportId));
            }

            foreach (ActionHarvest supply in action.ActionHarvests)
            {
                supply.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => !action.ActionPlots.Select(actionPlot => actionPlot.SupportId).Contains(actionSupportProdFact.SupportId));
            }

            foreach (ActionThird supply in action.ActionThirds)
            {
                supply.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => !action.ActionPlots.Select(actionPlot => actionPlot.SupportId).Contains(actionSupportProdFact.SupportId));
            }
        }

        /// <summary>
        /// Reproportionner la durée d'une action sur une sélection de parcelles
        /// </summary>
        /// <returns>Durée en minutes</returns>
        public static int CalculateActionDuration(Common.Action.Action action, IEnumerable<Guid> supportIds)
        {
            int duration = 0;
            // A null plot list yields 0 minutes.
            if (action.ActionPlots != null)
            {
                // With several plots the duration is shared by surface; with a single plot the
                // whole duration is returned whatever supportIds holds, or 0 when no duration is
                // set.
                if (action.ActionPlots.Count > 1)
                {
                    if (action.ActionDescription.Duration.HasValue)
                    {
                        decimal totalSurface = 0m;
                        foreach (Guid supportId in supportIds)
                        {
                            // Each requested support adds the worked surface of its first matching
                            // plot, 0 if none matches; a support id listed twice is counted twice.
                            totalSurface += action.ActionPlots.Where(item => GuidHelper.IsEqual(item.SupportId, supportId))
                                .Select(item => item.WorkedSurface)
                                .FirstOrDefault();
                        }

                        // Example: a 100-minute action over plots of 2 and 3 with the 2 plot
                        // selected gives 2 × 100 / 5 = 40; Math.Round on a decimal rounds halves
                        // to even, so 12.5 becomes 12, and a total worked surface of 0 throws
                        // DivideByZeroException.
                        duration = Convert.ToInt32(Math.Round(totalSurface * action.ActionDescription.Duration.Value / action.ActionPlots.Select(item => item.WorkedSurface).Sum(), 0));
                    }
                }
                else
                {
                    if (action.ActionDescription.Duration.HasValue)
                    {
                        duration = action.ActionDescription.Duration.Value;
                    }
                    else
                    {
                        duration = 0;
                    }
                }
            }

            return duration;
        }

        /// <summary>
        /// Calcul de la dose appliquer 
        /// </summary>
        /// <param name="quantity">Quantité Totale</param>
        /// <param name="workedSurface">Surface traitée</param>
        /// <returns>Doses Appliquées</returns>
        public static decimal CalculateSupplyIntakeDose(decimal quantity, decimal workedSurface)
        {
            decimal intakeDose = 0;

            // A zero quantity or zero surface returns 0 instead of dividing; otherwise the dose is
            // quantity per surface unit, e.g. 150 over 2.5 gives 60.
            if (quantity != 0 && workedSurface != 0)
            {
                intakeDose = quantity / workedSurface;
            }

            return intakeDose;
        }

        public static ActionCollection ConvertActionsToAdvizedActions(ActionCollection actions, Common.Advice.Advice currentAdvice, HashSet<Guid> suppliesIdsToKeep, Dictionary<Guid, HashSet<Guid>> selectedActionsAndSupportsIds, ActionDomainSettings actionDomainSettings, RetakeActionData retakeActionData)
        {
            // Converted actions are hidden (0) when existing actions are kept, and visible (1)
            // otherwise.
            var isVisible = Convert.ToInt16(retakeActionData == RetakeActionData.KeepExistingAction ? 0 : 1);
            var convertedActions = new ActionCollection();

            foreach (var action in actions)
            {
                // Actions missing from the selection dictionary are skipped and absent from the
                // result; selected ones are modified in place, not cloned.
                if (selectedActionsAndSupportsIds.TryGetValue(action.Id, out var supportIds))
                {
                    // Supports to drop are collected before any change: every plot support of the
                    // action that is not in the selected set.
                    var supportIdsToRemove = new HashSet<Guid>(action.ActionPlots.Where(x => !supportIds.Contains(x.SupportId)).Select(y => y.SupportId));

                    ActionRule.InitializeActionId(action);
                    // The recommended status id is obtained by parsing the enum's string value
                    // with the invariant culture.
                    action.ActionDescription.ActionStatusId = Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.ApplicationRecommended), CultureInfo.InvariantCulture);
                    action.ActionDescription.IsVisible = isVisible;
                    action.ActionDescription.Comment = null;
                    action.ActionDescription.SourceId = null;
                    action.ActionDescription.IsDiagPhytoExcluded = false;
                    action.ActionDescription.DiagPhytoExcludedDate = null;
                    action.ActionDescription.DiagPhytoExcludedUserId = null;

                    if (action.ActionPlots != null)
                    {
                        foreach (var item in action.ActionPlots)
                        {
                            item.Comment = null;
                        }
                    }

                    // A null set of supplies to keep leaves all supplies in place.
                    RemoveActionSupplies(action, suppliesIdsToKeep);

                    if (action.ActionSupplies != null)
                    {
                        foreach (var item in action.ActionSupplies)
                        {
                            item.Comment = null;
                        }
                    }

                    if (currentAdvice != null)
                    {
                        action.ActionDescription.AdviceId = currentAdvice.Id;
                        // An advice without a harvest year makes this line throw
                        // InvalidOperationException.
                        action.ActionDescription.HarvestYearId = currentAdvice.HarvestYearId!.Value;
                    }

                    action.ActionWeather = ActionRule.InitializeActionWeatherDefaultValues();

                    var convertedAction = new ActionCollection { action };
                    // Each action goes to DeleteActionSupports as a one-item collection, and
                    // whatever that call returns is appended to the result.
                    convertedActions.AddRange(new ActionRule().DeleteActionSupports(convertedAction, supportIdsToRemove.ToList(), DeleteKinds.SupportId, actionDomainSettings));
                }
            }

            return convertedActions;
        }

        public static void RemoveActionSupplies(Common.Action.Action action, HashSet<Guid> suppliesIdsToKeep)
        {
            // Supplies whose ProdFactId is absent from the set are removed; a null supply list or
            // a null set does nothing.
            if (action.ActionSupplies != null && suppliesIdsToKeep != null)
            {
                action.ActionSupplies.RemoveAll(x => !suppliesIdsToKeep.Contains(x.ProdFactId));
            }
        }

        /// <summary>
        /// Ajoute 1 an sur les champs StartingDate et EndingDate pour un objet <see cref="ActionCollection"/>
        /// </summary>
        /// <param name="actions">Liste des objets <see cref="ActionCollection"/> à modifier</param>
        public static void AddOneYearToDates(ActionCollection actions)
        {
            foreach (var action in actions)
            {
                if (action.ActionDescription.StartingDate.HasValue)
                {
                    // Dates without a value are left unchanged; AddYears clamps 29 February to 28
                    // February in a non-leap year.
                    action.ActionDescription.StartingDate = action.ActionDescription.StartingDate.Value.AddYears(1);
                }

                if (action.ActionDescription.EndingDate.HasValue)
                {
                    action.ActionDescription.EndingDate = action.ActionDescription.EndingDate.Value.AddYears(1);
                }
            }
        }
    }
}
