/*
 * Part of the fertilizing service, covering four jobs: loading fertilizer supplies through a
 * per-instance cache, turning planned fertilizing actions into advised actions, recomputing and
 * saving each plot's intake doses, and reloading fertilizer actions so they can be updated for a
 * set of plots. Action generation runs in a fixed order: it loads the selected planned actions,
 * finds the current year's real advice, checks the generation rules, loads the referenced
 * supplies, then converts the actions. The dose update asks the engine for organic and mineral
 * intakes, writes them onto the in-memory plot results, and saves each plot in its own
 * transaction. The only state shared across calls is `_lookupSupplyCache`, keyed on supply id and
 * harvest year.
 */
namespace Lanlavik.PV.Core.Fertilizing {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Transactions;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Advice;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Supply.Fertilizer;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Advice;
    using Lanlavik.PV.Core.Supply;
    using Lanlavik.PV.Engine;
    using Lanlavik.PV.Engine.Fertilizing;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Progiciel.Data;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Service de gestion des fonctions du MO Fertilisant
    /// </summary>
    public partial class FertiService : ServiceBase, IFertiService {
        #region private methods
        /// <summary>
        /// Charge les fournitures recherchées indexées par leurs ids
        /// </summary>
        /// <param name="supplyIds">Collection d'ids de fournitures recherchées</param>
        /// <param name="harvestYearId">Identifiant de la campagne</param>
        /// <returns>Les fournitures chargées</returns>
        private BusinessResult<LookupSupplyCollection> GetFertiLookupSupplies(HashSet<Guid> supplyIds, Guid harvestYearId) {
            // The cache lookup and the database load both add to this one collection, so the
            // caller gets cached and freshly loaded supplies together. An empty `supplyIds`
            // returns an empty collection and opens no connection.
            var businessResult = new BusinessResult<LookupSupplyCollection> { Value = new LookupSupplyCollection() };
            // Holds only the ids missing from the cache for this harvest year, so the database is
            // asked only for those.
            var toLoadFurniturIds = new HashSet<Guid>();

            // les fournitures pré-chargées en cache sont ajoutées au dictionnaire des fournitures
            foreach (var supplyId in supplyIds) {
                // A cache hit needs both the id and the harvest year to match. The same supply
                // cached for another year counts as a miss and is reloaded.
                var lookupSupply = this._lookupSupplyCache.Find(s => s.Id == supplyId && s.HarvestYearId == harvestYearId)?.LookupSupply;
                if (lookupSupply is not null) {
                    businessResult.Value.Add(lookupSupply);
                } else {
                    toLoadFurniturIds.Add(supplyId);
                }
            }
            // récupère les fournitures non chargées en cache
            if (toLoadFurniturIds.Count > 0) {
                // Requests the missing ids as instantiated fertilizer supplies at minimal loading
                // level, for the given harvest year.
                var filter = new LookupSupplyFilter {
                    IdsToLoad = toLoadFurniturIds,
                    LoadingLevel = LoadingLevel.Minimal,
                    DataKinds = DataKinds.Instantiated,
                    SupplyCategories = SupplyCategories.Fertilizer,
                    CurrentHarvestYearId = harvestYearId
                };

                using (var connect = new Connect()) {
                    connect.Open();
                    var loadSupplyService = new LoadSupplyService();
                    // The rights functions are read on the same connection and their messages go
                    // into `businessResult`, so a rights failure shows up in the check below.
                    var result = loadSupplyService.LoadSupplies(filter,
                        ComputeRightDalService.GetFunctions(connect, businessResult, false), connect);
                    businessResult.Merge(result);

                    if (!businessResult.IsSuccess) {
                        // On failure the returned value still holds any supplies already found in
                        // the cache; none of the loaded ones are added.
                        return businessResult;
                    }

                    foreach (var supply in result.Value) {
                        // le contrôle de présence en cache s'applique sur le couple Id/Année
                        var cacheItem = this._lookupSupplyCache.Find(s => s.Id == supply.Id && s.HarvestYearId == harvestYearId);
                        // Adds only entries not yet present for this id and year, so the cache
                        // never holds duplicate pairs.
                        if (cacheItem is null) {
                            this._lookupSupplyCache.Add(new LookupSupplyCache { Id = supply.Id, HarvestYearId = harvestYearId, LookupSupply = supply });
                        }

                        businessResult.Value.Add(supply);
                    }
                }
            }

            return businessResult;
        }
        #endregion

        #region IFertiService Membres

        #region Génération des actions Ferti
        /// <inheritdoc />
        public BusinessResult<ActionCollection> GenerateFertilizingActions(DefaultFilterSettings defaultFilterSettings, ActionDomainSettings settings, FertiPlotCollection fertiPlots, Dictionary<Guid, HashSet<Guid>> selectedActionsAndSupportsIds) {
            // Only the selection dictionary is checked for null; its keys are the ids of the
            // actions to reload.
            ParameterHelper.CheckNullParameter(selectedActionsAndSupportsIds, nameof(selectedActionsAndSupportsIds));
            
            var businessResult = new BusinessResult<ActionCollection> { Value = new ActionCollection() };
            // Le rechargement des actions de la prog se fait à partir de la même api que les actions en cours de vie.
            var actionDalService = new ActionDalService();
            // No connection is passed here, unlike in `UpdateFertilizingActions`, where the
            // function manager is read inside its own transaction.
            var functionManager = this.GetFunctionManager(businessResult, null);
            actionDalService.SetFunctionManager(functionManager);

            // Filtre actions pour chargement sans restriction sur la date de préconisation, il s'agit d'actions de la prog.
            var actionfilter = new ActionFilter {
                PlotIds = new List<Guid>(fertiPlots.Select(x => x.FertiPlotDescription.PlotId)),
                DefaultFilterSettings = defaultFilterSettings,
                ActionFilterSettings = new ActionFilterSettings { ActionStatuses = ActionStatuses.Planned },
                SupplyCategories = SupplyCategories.Fertilizer,
                OperationKinds = OperationKinds.OrganicDispersion | OperationKinds.MineralDispersion,
                LoadOnlyVisibleActions = true,
            };

            // Recharger les actions de la prog par appel à la même api de chargement des actions en cours de vie
            businessResult.Value = actionDalService.LoadActionsWithDependencies(
                selectedActionsAndSupportsIds.Keys.ToList(),
                LoadingLevel.Minimal,
                ActionInfoLevels.ActionProdFactType | ActionInfoLevels.Dose | ActionInfoLevels.Supply,
                actionfilter,
                null,
                businessResult);

            // Stops before the advice query if loading the actions or their rights failed.
            if (!businessResult.IsSuccess) {
                return businessResult;
            }

            // Récupération des préconisations de la campagne courante
            var businessResultAdvices = AdviceDalService.LoadAdvices(new AdviceFilter {
                DefaultFilterSettings = defaultFilterSettings,
                AdviceInfoLevel = AdviceInfoLevel.None,
                AdviceKind = AdviceKind.Real
            });
            // The advices are loaded with info level None, so only the advice headers, such as the
            // harvest year, are used later.
            businessResult.Merge(businessResultAdvices);
            if (!businessResult.IsSuccess) {
                return businessResult;
            }

            Advice advice = null;
            // If no real advice exists, or none matches the filter's harvest year, `advice` stays
            // null and the rule check receives null.
            if (businessResultAdvices.Value.IsNotNullOrEmpty()) {
                advice = businessResultAdvices.Value.Find((Advice advice) => advice.HarvestYearId == defaultFilterSettings.HarvestYearId);
            }

            // Contrôle des règles de générations
            var resultCheckRule = FertilizingRule.CheckGenerateFertilizingActions(advice, businessResult.Value);
            // The rule check looks at the advice and the loaded actions together. Any violation
            // stops generation before supplies are loaded.
            businessResult.Merge(resultCheckRule);
            if (!businessResult.IsSuccess) {
                return businessResult;
            }

            // Collects each distinct supply (`ProdFactId`) used by any loaded action. For example,
            // three actions sharing two fertilizers give a set of two ids.
            var lookupSupplyFilter = new LookupSupplyFilter {
                IdsToLoad = new HashSet<Guid>(businessResult.Value.SelectMany(x => x.ActionSupplies).Select(t => t.ProdFactId).Distinct()),
                LoadingLevel = LoadingLevel.Minimal,
                DataKinds = DataKinds.Instantiated,
                SupplyCategories = SupplyCategories.Fertilizer,
                CurrentHarvestYearId = defaultFilterSettings.HarvestYearId
            };
            // Loaded without a rights function list or a connection, and without going through
            // `_lookupSupplyCache`.
            var result = new LoadSupplyService().LoadSupplies(lookupSupplyFilter, null, null);
            businessResult.Merge(result);
            if (!businessResult.IsSuccess) {
                return businessResult;
            }

            // Adapte les actions en actions préconisées avec recommandations et conseils
            ActionHelper.ConvertActionsToAdvizedActions(businessResult.Value, advice, new HashSet<Guid>(result.Value.Select(x => x.Id)), selectedActionsAndSupportsIds, settings, RetakeActionData.Operation);
            // The ids of the supplies actually found are passed on, so the conversion can tell
            // which action supplies still exist for the harvest year.
            return businessResult;
        }

        #endregion

        #region MAJ Actions Ferti
        /// <summary>
        /// Mise à jour des résultats sur les apports et les doses de chaque action pour les parcelles spécifiées
        /// </summary>
        /// <param name="plotIds">Collection d'identifants des parcelles dont il faut mettre à jour les résultats</param>
        /// <param name="businessResult">Objet métier contenant les erreurs, alertes, et les parcelles Ferti mises à jour</param>
        /// <returns>Les parcelles 'Ferti' mises à jour</returns>
        public FertiPlotCollection UpdateFertiActionPlotResults(IEnumerable<Guid> plotIds, out BusinessResult businessResult) {
            // Starts as an empty collection, so a failed plot load returns an empty collection
            // rather than null.
            var fertiPlots = new FertiPlotCollection();
            businessResult = new BusinessResult();

            // Only the description level is needed, because the overload reads
            // `FertiPlotDescription.PlotId` and the per-element results reached through it.
            var fertiPlotResult = LoadFertiPlots(new FertiPlotFilter {
                PlotIds = new HashSet<Guid>(plotIds),
                FertiPlotInfoLevels = FertiPlotInfoLevels.Description,
                LoadingLevel = LoadingLevel.Intermediate
            });
            businessResult.Merge(fertiPlotResult);
            if (businessResult.IsSuccess) {
                fertiPlots = fertiPlotResult.Value;
                if (fertiPlots.Any()) {
                    // The out result is the one produced by the overload, which starts a new
                    // `BusinessResult` of its own.
                    fertiPlots = this.UpdateFertiActionPlotResults(fertiPlotResult.Value, out businessResult);
                }
            }

            return fertiPlots;
        }

        /// <summary>
        /// Mise à jour des résultats sur les apports et les doses de chaque action pour les parcelles spécifiées
        /// </summary>
        /// <param name="fertiPlots">Collection de parcelles dont il faut mettre à jour les résultats</param>
        /// <param name="businessResult">Objet métier contenant les erreurs, alertes et les modifications apportées aux parcelles</param>
        /// <returns>Les parcelles 'Ferti' mises à jour</returns>
        public FertiPlotCollection UpdateFertiActionPlotResults(FertiPlotCollection fertiPlots, out BusinessResult businessResult) {
            ParameterHelper.CheckNullParameter(fertiPlots, nameof(fertiPlots));
            businessResult = new BusinessResult();

            // An empty collection returns at once, with no engine call and no action count update.
            if (!fertiPlots.Any()) {
                return fertiPlots;
            }

            var fertiElements = FertilizingHelper.GetAllFertiElementsInOne();
            // Asks for total and effective doses of current actions, both organic and mineral,
            // across all fertilizer elements, for exactly the plots passed in.
            var intakeDoseParameters = new IntakeDoseParameters {
                ActionStatus = ActionStatuses.Current,
                FertiElements = fertiElements,
                FertilizerKinds = FertilizerKinds.OrganicAndMineral,
                IntakeDoseKinds = IntakeDoseKinds.Total | IntakeDoseKinds.Effective,
                PlotIds = new HashSet<Guid>(fertiPlots.Select(fp => fp.FertiPlotDescription.PlotId))
            };

            // Plots without an id use the query that reaches result rows through `PV.FertiPlot` by
            // plot id. Plots that have an id match `FertiPlotId` directly.
            var queryCreate = GetUpdateFertiActionPlotResultsQuery(true);
            var queryUpdate = GetUpdateFertiActionPlotResultsQuery(false);

            // Requires `CurrentFertiEngine` to be a `BellatroFertiEngine`; the explicit cast
            // throws if it is not.
            var results = ((BellatroFertiEngine)this.CurrentFertiEngine).CalcIntakeDose(intakeDoseParameters);
            businessResult.Merge(results);
            if (!businessResult.IsSuccess) {
                // Returns before `UpdateActionIntakeCount`, so a failed calculation leaves the
                // action counts unchanged.
                return fertiPlots;
            }

            // chaque parcelle soit contient une entité plot_details (UPDATE), soit non (INSERT)
            if (results.Value.IsNotNullOrEmpty()) {
                foreach (var fertiPlot in fertiPlots) {
                    var query = fertiPlot.Id.IsNullOrEmpty() ? queryCreate : queryUpdate;
                    var res = results.Value[fertiPlot.FertiPlotDescription.PlotId];
                    // A plot for which the engine returned nothing is skipped: no table is built
                    // and nothing is written for it.
                    if (res is null) {
                        continue;
                    }

                    // One table is built per plot, with one row per fertilizer element. The whole
                    // table goes to the SQL command as a single table-valued parameter.
                    using (var dt = FertiPlotResultIntakeDataTable.Create()) {
                        var domainId = SqlQueryService.GetCurrentDomainId();

                        // Met à jour le tableau des apports totaux et effectifs pour toutes les parcelles
                        foreach (var fertiElement in FertilizingHelper.GetAllFertiElements()) {
                            // Only the effective doses update the in-memory results. The total
                            // doses are stored in the table alone.
                            var organicIntakeDose = FertiRuleService.GetOrganicIntakeDoseValue(res, fertiElement, IntakeDoseKinds.Effective);
                            var mineralPintakeDose = FertiRuleService.GetMineralIntakeDoseValue(res, fertiElement, IntakeDoseKinds.Effective);
                            // Met à jour les actions
                            UpdateActionIntakeDoses(fertiPlot, fertiElement, organicIntakeDose, mineralPintakeDose);
                            // alimente le datatable avec les informations pour tous les éléments
                            FertiPlotResultIntakeDataTable.Insert(dt, domainId, fertiPlot.Id, fertiPlot.FertiPlotDescription.PlotId, fertiElement,
                                organicIntakeDose, mineralPintakeDose,
                                FertiRuleService.GetOrganicIntakeDoseValue(res, fertiElement, IntakeDoseKinds.Total),
                                FertiRuleService.GetMineralIntakeDoseValue(res, fertiElement, IntakeDoseKinds.Total));
                        }

                        // Each plot is written in a new, independent transaction, so plots saved
                        // before a failure stay committed.
                        using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew)) {
                            using (var connect = new Connect()) {
                                connect.Open();

                                try {
                                    using (var command = connect.CreateSqlCommand(query)) {
                                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter(
                                            "@FertiPlotResultIntakes",
                                            "PV.FertiPlotResultIntakeTableType",
                                            dt));
                                        _ = command.ExecuteNonQuery();
                                    }
                                } catch (SqlException sqlException) {
                                    // SQL errors are not rethrown. They are turned into messages
                                    // on `businessResult` for this plot.
                                    new SqlDataExceptionHandlerFertiPlot().Analyze(sqlException, fertiPlot, businessResult);
                                }
                            }

                            // Commits only when there are no violations; otherwise disposing the
                            // scope rolls this plot's write back.
                            if (!businessResult.HasViolations()) {
                                transactionScope.Complete();
                            }
                        }
                    }

                    if (!businessResult.IsSuccess) {
                        // The first failure ends the loop, so later plots are neither recalculated
                        // in memory nor written.
                        break;
                    }
                }
            }

            // Runs after the loop even if it stopped early or the engine returned no results.
            UpdateActionIntakeCount(fertiPlots, businessResult);
            return fertiPlots;
        }

        /// <summary>
        /// Met à jour les doses sur les actions
        /// </summary>
        /// <param name="fertiPlot">Parcell selon les Ferti</param>
        /// <param name="fertiElement">Fertiliant</param>
        /// <param name="effectiveOrganicIntakeDose">Dose organique apportée</param>
        /// <param name="effectiveMineralIntakeDose">Dose minérale apportée</param>
        private static void UpdateActionIntakeDoses(FertiPlot fertiPlot, FertiElements fertiElement, decimal effectiveOrganicIntakeDose, decimal effectiveMineralIntakeDose) {
            // Changes the result object reached through the plot description, so the caller's
            // `fertiPlots` show the new doses.
            var fertiPlotResult = FertilizingRule.GetFertiPlotResult(fertiElement, fertiPlot.FertiPlotDescription);
            fertiPlotResult.OrganicIntakeDose = effectiveOrganicIntakeDose;
            fertiPlotResult.MineralIntakeDose = effectiveMineralIntakeDose;
            // No lower bound is applied: with 120 needed before intake, 30 organic and 50 mineral
            // the result is 40, but with 80 organic and 60 mineral it is -20.
            fertiPlotResult.DoseAfterIntake = fertiPlotResult.DoseBeforeIntake - fertiPlotResult.OrganicIntakeDose - fertiPlotResult.MineralIntakeDose;
        }

        /// <summary>
        /// Génère la requête SQL pour mettre à jour les informations des résultats pour une parcelle Ferti
        /// </summary>
        /// <param name="filterByPlotId">Indique si le filtre se base sur l'id d'une parcelle Ferti. Si on filtre sur l'identifant de la parcelle le code sera différent</param>
        /// <returns>Requête SQL</returns>
        private static string GetUpdateFertiActionPlotResultsQuery(bool filterByPlotId) {
            // Adjusts the stored remaining dose by the change in each intake rather than
            // recomputing it from the start. For example, a stored remaining 40 with organic 30
            // and mineral 50, updated to organic 35 and mineral 50, becomes 40 - 5 - 0 = 35.
            // Stored NULLs count as 0.
            string query = $"  \r\nUPDATE  FPR\r\nSET FPR.DoseAfterIntake = ISNULL(FPR.DoseAfterIntake, 0)\r\n" +
                "                                    - (T.OrganicIntakeDose - ISNULL(FPR.OrganicIntakeDose, 0))\r\n" +
                "                                    - (T.MineralIntakeDose - ISNULL(FPR.MineralIntakeDose, 0))\r\n    " +
                ", FPR.OrganicIntakeDose = T.OrganicIntakeDose\r\n    " +
                ", FPR.MineralIntakeDose = T.MineralIntakeDose\r\n    " +
                ", FPR.OrganicTotalIntakeDose = T.OrganicTotalIntakeDose\r\n    " +
                ", FPR.MineralTotalIntakeDose = T.MineralTotalIntakeDose\r\nFROM PV.FertiPlotResult FPR ";

            if (filterByPlotId) {
                // When the plot's own id is unknown, its result rows are found through the
                // `PV.FertiPlot` row that has the same domain and plot id.
                query += $" \r\nINNER JOIN PV.FertiPlot FP ON (FP.Id = FPR.FertiPlotId AND FP.DomainId = FPR.DomainId)";
            }

            // The table-valued parameter's rows are matched on domain and fertilizer element, plus
            // either plot id or ferti plot id as chosen below.
            query +=
          "\r\nINNER JOIN @FertiPlotResultIntakes T ON T.DomainId = FPR.DomainId AND T.FertiElementId = FPR.FertiElementId AND ";

            if (filterByPlotId) {
              query += "T.PlotId = FP.PlotId";
          } else {
              query += "T.FertiPlotId = FPR.FertiPlotId";
          }

          // The WHERE clause repeats the join conditions, so only rows present in the passed table
          // are updated.
          query += $"\r\nWHERE FPR.FertiElementId = T.FertiElementId\r\n    " +
              "AND FPR.DomainId = T.DomainId ";

            if (filterByPlotId) {
              query += $" \r\n    AND FP.PlotId = T.PlotId;";
          } else {
              query += $" \r\n    AND FPR.FertiPlotId = T.FertiPlotId;";
          }

          return (query);
      }
      #endregion

      #region Mise à jour des actions

      /// <inheritdoc />
      public FertiPlotCollection UpdateFertilizingActions(PlotCollection plots, FertiPlotCollection fertiPlots, ActionStatuses actionStatuses, out BusinessResult businessResult) {
            businessResult = new BusinessResult();

            // Gestion des droits
            FunctionManager fm;
            // The function manager is read in its own transaction, committed only on success,
            // before any action is loaded.
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew)) {
                using (var connect = Connect.OpenNew()) {
                    fm = GetFunctionManager(businessResult, connect);
                }

                if (businessResult.IsSuccess) {
                    transactionScope.Complete();
                }
            }

            var actionDalService = new ActionDalService();
            actionDalService.SetFunctionManager(fm);

            // Violations from the rights lookup make the method return null instead of the plots.
            if (businessResult.HasViolations()) {
                return null;
            }

            // Plot ids come from both `fertiPlots` and `plots`, and either may be null or empty.
            // With neither supplying ids, nothing is loaded and `fertiPlots` is returned
            // unchanged.
            var plotIds = new List<Guid>();

            if (fertiPlots.IsNotNullOrEmpty()) {
                plotIds.AddRange(fertiPlots.Select(item => item.FertiPlotDescription.PlotId));
            }

            if (plots.IsNotNullOrEmpty()) {
                plotIds.AddRange(plots.Select(item => item.Id));
            }

            if (plotIds.Count > 0) {
                // récupère les actions associées aux parcelles sélectionnées
                var actionFilter = new ActionFilter {
                    PlotIds = plotIds.Distinct().ToList(),
                    ActionFilterSettings = new ActionFilterSettings(),
                    DefaultFilterSettings = new DefaultFilterSettings {
                        FarmIds = null,
                        FarmGroupIds = null,
                    },
                    LoadOnlyVisibleActions = false,
                    SupplyCategories = SupplyCategories.Fertilizer,
                    WithDiagnosisInfo = false,
                };
                actionFilter.ActionFilterSettings.ActionStatuses = actionStatuses;
                ActionCollection actions;

                // The load runs in a separate new transaction and is committed only when the
                // result is still successful.
                using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew)) {
                    using (var connect = Connect.OpenNew()) {
                        actions = actionDalService.LoadActionsWithDependencies(null, LoadingLevel.Intermediate, ActionInfoLevels.Supply | ActionInfoLevels.ActionProdFactType | ActionInfoLevels.Dose | ActionInfoLevels.Support, actionFilter, connect, businessResult);
                    }

                    if (businessResult.IsSuccess) {
                        transactionScope.Complete();
                    }
                }

                if (businessResult.HasViolations()) {
                    return null;
                }

                // Updating in `UpdatePlots` mode uses the loaded actions together with both plot
                // collections. Its result is merged, so its violations also lead to null.
                if (actions.IsNotNullOrEmpty()) {
                    // mise à jour des actions associées aux parcelles
                    var resultUpdate = this.UpdateFertilizingActions(actions, plots, fertiPlots, ActionModes.UpdatePlots);
                    businessResult.Merge(resultUpdate);
                }

                if (businessResult.HasViolations()) {
                    return null;
                }
            }
            // On success returns the same `fertiPlots` instance that was passed in, which can be
            // null when the caller gave null.
            return (fertiPlots);
        }
        #endregion
        #endregion
    }
}
