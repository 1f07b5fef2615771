/*
 * Reads and writes per-plot fertilization results in the PV.PlotResult table, each keyed by plot,
 * fertilizing element, action status and domain. The private loaders fill an existing dictionary
 * of PlotResult objects keyed by (plot id, FertiElements): one sets planned and realized doses,
 * the other attaches the plot's fertilizing method. UpdateUserActionPlotResults asks the ferti
 * engine for intake doses and builds a PlotResultDataTable from them. It then upserts or deletes
 * rows with a single MERGE inside its own transaction. DeleteActionPlotResults removes every
 * result row of the given plots in the current domain, and the remaining members delegate to other
 * services.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Data;
using LookupSupply = Lanlavik.PV.Common.Supply.LookupSupply;
using System.Data.Common;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiService : ServiceBase, IFertiService
    {
        #region Private methods

        /// <summary>
        /// Holds one cached LookupSupply together with the Id and HarvestYearId it was stored
        /// under; instances live in the _lookupSupplyCache list.
        /// </summary>
        private class LookupSupplyCache
        {
            public Guid Id { get; set; }
            public Guid HarvestYearId { get; set; }
            public LookupSupply LookupSupply { get; set; }
        }

        /// <summary>
        /// Fills planned and realized organic and mineral doses into PlotResult entries already
        /// present in plotResults. Rows whose (PlotId, element) key is absent from the dictionary
        /// are skipped, so no entries are ever added. If several rows share a key and status, the
        /// last row read wins. Errors are reported through br, and the session is completed only
        /// while br is still successful.
        /// </summary>
        private static void LoadPlotResultDoses(Dictionary<Tuple<Guid, FertiElements>, PlotResult> plotResults, ConnectBase conn, BusinessResult br)
        {
            const string cmdText =
                @"
SELECT 
    PV.PlotResult.PlotId,
    PV.PlotResult.ActionStatusId,
    PV.PlotResult.FertiElementId,
    PV.PlotResult.OrganicIntakeDose,
    PV.PlotResult.MineralIntakeDose
FROM PV.PlotResult
WHERE PV.PlotResult.DomainId = @DomainId
    AND PV.PlotResult.PlotId IN (SELECT Id FROM @PlotIds)
    AND PV.PlotResult.ActionStatusId IN (1, 2)
";
            using (var dasHandler = new DataAccessSession<SqlDataExceptionHandlerActionPlot>(conn, br))
            {
                using (var cmd = dasHandler.Connection.CreateSqlCommand(cmdText))
                {

                    // Plot ids are taken from the dictionary values and de-duplicated, because
                    // each plot usually appears once per fertilizing element.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotResults.Values.Select(item => item.PlotId).Distinct()));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The SQL keeps only two status ids; the switch below maps them to
                            // Realized or Planned and throws NotImplementedException for any other
                            // value.
                            var ansf = (ActionStatuses)SqlQueryService.GetIntFromDataReader(dr, "ActionStatusId");
                            var plotId = SqlQueryService.GetGuidFromDataReader(dr, "PlotId");
                            var fertiElements = FertilizingHelper.GetFertiElements(SqlQueryService.GetIntFromDataReader(dr, "FertiElementId"));
                            var organicIntakeDose = SqlQueryService.GetDecimalFromDataReaderOrDefault(dr, "OrganicIntakeDose");
                            var mineralIntakeDose = SqlQueryService.GetDecimalFromDataReaderOrDefault(dr, "MineralIntakeDose");

                            PlotResult plotResult;
                            // The key combines plot and element, so a row for a plot and element
                            // the caller did not ask for is ignored.
                            if (plotResults.TryGetValue(Tuple.Create(plotId, fertiElements), out plotResult))
                            {
                                switch (ansf)
                                {
                                    case ActionStatuses.Realized:
                                        plotResult.RealizedOrganicIntakeDose = organicIntakeDose;
                                        plotResult.RealizedMineralIntakeDose = mineralIntakeDose;
                                        break;
                                    case ActionStatuses.Planned:
                                        plotResult.PlannedOrganicIntakeDose = organicIntakeDose;
                                        plotResult.PlannedMineralIntakeDose = mineralIntakeDose;
                                        break;
                                    default:
                                        throw new NotImplementedException();
                                }
                            }
                        }
                    }

                    // Completing the data access session is skipped once br holds a failure, so a
                    // failed read is not committed.
                    if (br.IsSuccess)
                    {
                        dasHandler.Complete();
                    }
                }
            }
        }


        /// <summary>
        /// Attaches each plot's fertilizing method id, method code and main formula code to the
        /// matching PlotResult. The match uses the plot id plus the element of the method, so a
        /// plot with one method per element updates each element's entry. Every FertiMethodId
        /// linked to a requested plot must be a key of methods; otherwise the indexer throws
        /// KeyNotFoundException. If two methods of the same element are linked to one plot, the
        /// last row read wins.
        /// </summary>
        private static void LoadPlotResultFertiMethods(Dictionary<Tuple<Guid, FertiElements>, PlotResult> plotResults, Dictionary<Guid, FertiMethod> methods, ConnectBase conn, BusinessResult br)
        {
            const string cmdText =
                @"
SELECT 
    PV.Plot_FertiMethod.PlotId,
    PV.Plot_FertiMethod.FertiMethodId
FROM PV.Plot_FertiMethod
WHERE PV.Plot_FertiMethod.DomainId = @DomainId
    AND PV.Plot_FertiMethod.PlotId IN (SELECT Id FROM @PlotIds)
";
            using (var dasHandler = new DataAccessSession<SqlDataExceptionHandlerActionPlot>(conn, br))
            {
                using (var cmd = dasHandler.Connection.CreateSqlCommand(cmdText))
                {

                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotResults.Values.Select(item => item.PlotId).Distinct()));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var fertiMethodId = SqlQueryService.GetGuidFromDataReader(dr, "FertiMethodId");
                            var plotId = SqlQueryService.GetGuidFromDataReader(dr, "PlotId");
                            // Direct indexer, not TryGetValue: a method id missing from the
                            // dictionary throws instead of being skipped.
                            var method = methods[fertiMethodId];

                            PlotResult plotResult;
                            // The element comes from the method's parameters, which
                            // LoadFertiMethods fills from PV.FertiMethod.FertiElementId.
                            if (plotResults.TryGetValue(Tuple.Create(plotId, method.FertiMethodParameters.FertiElement), out plotResult))
                            {
                                plotResult.FertiMethodId = fertiMethodId;
                                plotResult.MethodCode = method.MethodCode;
                                plotResult.MainFormulaCode = method.MainFormulaCode;
                            }
                        }
                    }

                    if (br.IsSuccess)
                    {
                        dasHandler.Complete();
                    }

                }
            }
        }

        /// <summary>
        /// Reads every row of PV.FertiMethod, with no domain filter, into new FertiMethod objects
        /// carrying the id, codes and element. The list is returned even when br reports a failure,
        /// so callers should check br before using it.
        /// </summary>
        private static List<FertiMethod> LoadFertiMethods(ConnectBase conn, BusinessResult br)
        {
            var res = new List<FertiMethod>();
            const string cmdText =
                @"
SELECT 
    PV.FertiMethod.Id AS FertiMethodId,
    PV.FertiMethod.MainFormulaCode,
    PV.FertiMethod.Code,
    PV.FertiMethod.FertiElementId
FROM PV.FertiMethod
";
            using (var dasHandler = new DataAccessSession<SqlDataExceptionHandlerActionPlot>(conn, br))
            {
                using (var cmd = dasHandler.Connection.CreateSqlCommand(cmdText))
                {
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var method = new FertiMethod();
                            // FertiMethodParameters is created before FertiElement is set on it;
                            // without this the next assignments would hit a null parameters
                            // object.
                            method.FertiMethodParameters = new FertiMainFormulaParameters();
                            method.MethodId = SqlQueryService.GetGuidFromDataReader(dr, "FertiMethodId");
                            method.MainFormulaCode = SqlQueryService.GetStringFromDataReader(dr, "MainFormulaCode");
                            method.MethodCode = SqlQueryService.GetStringFromDataReader(dr, "Code");
                            method.FertiMethodParameters.FertiElement = FertilizingHelper.GetFertiElements(SqlQueryService.GetIntFromDataReader(dr, "FertiElementId"));

                            res.Add(method);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        dasHandler.Complete();
                    }
                }
            }

            // Returns an empty list when the table has no rows.
            return res;
        }


        #endregion

        #region UpdateActionPlotResults

        /// <summary>
        /// On supprime ou on met à jour les résultats pour les 2 types d’éléments fertilisants (organique et minéral)
        /// </summary>
        /// <param name="plotIds"></param>
        /// <param name="actionStatuses"> ActionStatuses.None pour InitTreatDosesResults et ActionStatuses.Planned | ActionStatuses.Realized pour UpdateTreatDosesResults</param>
        /// <param name="businessResult"></param>
        public void UpdateUserActionPlotResults(IEnumerable<Guid> plotIds, ActionStatuses actionStatuses, BusinessResult businessResult)
        {
            // Both arguments are checked before any computation or database work starts.
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // The MERGE matches source rows on plot, element, domain and action status. A matched
            // row is updated when any of the four doses is positive and deleted when all four are
            // null or zero. An unmatched row is inserted only when a dose is positive. For
            // example, an existing row whose new doses are all 0 is deleted, and an all-zero row
            // with no match is not inserted. A matched row with a negative dose and no positive
            // one fits neither clause and stays unchanged. Target rows absent from the source are
            // left untouched.
            const string updateQuery =
                    @"
                    MERGE INTO PV.PlotResult AS PR 	-- Target
                    USING @PlotResults PRTypeTable	    -- Source
                    ON (
                       PR.PlotId = PRTypeTable.PlotId 
                       AND PR.FertiElementId = PRTypeTable.FertiElementId 
                       AND PR.DomainId = PRTypeTable.DomainId
                       AND PR.ActionStatusId = PRTypeTable.ActionStatusId
                       )
                    WHEN MATCHED AND (
                            (PRTypeTable.OrganicIntakeDose IS NOT NULL AND PRTypeTable.OrganicIntakeDose > 0) OR
                            (PRTypeTable.MineralIntakeDose IS NOT NULL AND PRTypeTable.MineralIntakeDose > 0) OR
                            (PRTypeTable.OrganicTotalIntakeDose IS NOT NULL AND PRTypeTable.OrganicTotalIntakeDose > 0) OR
                            (PRTypeTable.MineralTotalIntakeDose IS NOT NULL AND PRTypeTable.MineralTotalIntakeDose > 0)
                        ) THEN
                       UPDATE SET 
                          PR.OrganicIntakeDose = PRTypeTable.OrganicIntakeDose,
                          PR.MineralIntakeDose = PRTypeTable.MineralIntakeDose,
                          PR.OrganicTotalIntakeDose = PRTypeTable.OrganicTotalIntakeDose,
                          PR.MineralTotalIntakeDose = PRTypeTable.MineralTotalIntakeDose
                    WHEN MATCHED AND (
                            (PRTypeTable.OrganicIntakeDose IS NULL OR PRTypeTable.OrganicIntakeDose = 0) AND
                            (PRTypeTable.MineralIntakeDose IS NULL OR PRTypeTable.MineralIntakeDose = 0) AND
                            (PRTypeTable.OrganicTotalIntakeDose IS NULL OR PRTypeTable.OrganicTotalIntakeDose = 0) AND
                            (PRTypeTable.MineralTotalIntakeDose IS NULL OR PRTypeTable.MineralTotalIntakeDose = 0)
                        ) THEN
                       DELETE
                    WHEN NOT MATCHED 
                    AND (
                            (PRTypeTable.OrganicIntakeDose IS NOT NULL AND PRTypeTable.OrganicIntakeDose > 0) OR
                            (PRTypeTable.MineralIntakeDose IS NOT NULL AND PRTypeTable.MineralIntakeDose > 0) OR
                            (PRTypeTable.OrganicTotalIntakeDose IS NOT NULL AND PRTypeTable.OrganicTotalIntakeDose > 0) OR
                            (PRTypeTable.MineralTotalIntakeDose IS NOT NULL AND PRTypeTable.MineralTotalIntakeDose > 0)
                        )
                       THEN
                       INSERT
                            (  
                                PlotId,
                                FertiElementId,
                                ActionStatusId,
                                DomainId,
                                OrganicIntakeDose,
                                MineralIntakeDose,
                                OrganicTotalIntakeDose,
                                MineralTotalIntakeDose
                            )
                       VALUES
                            (
                                PRTypeTable.PlotId, 
                                PRTypeTable.FertiElementId, 
                                PRTypeTable.ActionStatusId, 
                                PRTypeTable.DomainId, 
                                PRTypeTable.OrganicIntakeDose, 
                                PRTypeTable.MineralIntakeDose, 
                                PRTypeTable.OrganicTotalIntakeDose, 
                                PRTypeTable.MineralTotalIntakeDose
                            );
                ;";
            using (var tbl = PlotResultDataTable.Create())
            {
                // ActionStatuses.None means both Realized and Planned. Any other value is split
                // into its selected flags, dropping None and All, so Planned | Realized yields the
                // two individual statuses.
                var actionStatusList = actionStatuses == ActionStatuses.None ? new List<ActionStatuses>
                {
                    ActionStatuses.Realized,
                    ActionStatuses.Planned
                } : EnumHelperPV.GetAllSelectedItems(actionStatuses).Where(item => item != ActionStatuses.None && item != ActionStatuses.All).ToList();

                // The dose calculation result is merged into the caller's businessResult, so its
                // violations also decide below whether the transaction commits.
                var currentBusinessResult = InsertInPlotResultDataTable(tbl, plotIds, actionStatusList);
                businessResult.Merge(currentBusinessResult);

                // RequiresNew runs the MERGE in its own transaction, independent of any ambient
                // one. A dedicated Connect is opened inside that scope so it enlists in it.
                using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect conn = new Connect())
                    {
                        conn.Open();
                        try
                        {
                            using (var cmd = conn.CreateSqlCommand(updateQuery))
                            {
                                // The DataTable is sent as a table-valued parameter of type
                                // PV.PlotResultTableType, so its columns must match that type.
                                cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PlotResults", "PV.PlotResultTableType", tbl));
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException ex)
                        {
                            // Only SqlException is analyzed into businessResult; any other
                            // exception propagates and the scope is disposed without committing.
                            new SqlDataExceptionHandlerActionPlot().Analyze(ex, null, businessResult);
                        }
                    }

                    // When violations exist, Complete is not called and disposing the scope rolls
                    // back the MERGE.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// On insert soit des résultats prévionnels soit des résultats réalisés
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="plotIds"></param>
        /// <param name="updateResultsActionStatuses"></param>
        private BusinessResult InsertInPlotResultDataTable(DataTable tbl, IEnumerable<Guid> plotIds, List<ActionStatuses> updateResultsActionStatuses)
        {
            // Computes doses with the engine for each requested status and then writes one table
            // row per plot, status and fertilizing element. The returned result carries any engine
            // violations. For 2 plots, 2 statuses and 3 elements, 2 × 2 × 3 = 12 rows are added.
            var businessResult = new BusinessResult();
            // One combined FertiElements value lets a single engine call per status cover every
            // element; rows are split per element later.
            var allFertiElementsInOne = FertilizingHelper.GetAllFertiElementsInOne();

            // Propriétés utilisées dans le calcul des doses en plus du code engine
            var intakeDoseParameters = new IntakeDoseParameters
            {
                FertiElements = allFertiElementsInOne,
                FertilizerKinds = FertilizerKinds.OrganicFertilizer | FertilizerKinds.MineralFertilizer,
                IntakeDoseKinds = IntakeDoseKinds.fIOrganicIntakeDose | IntakeDoseKinds.fIMineralIntakeDose,
                PlotIds = new HashSet<Guid>(plotIds),
            };

            var intakeDosesResults = new Dictionary<ActionStatuses, Dictionary<Guid, IntakeDoseCollection>>();
            // needs consider planned and realized statuses
            foreach (var actionStatus in updateResultsActionStatuses)
            {
                // The same parameter object is reused, only ActionStatus changing between
                // iterations. The engine is cast to BellatroFertiEngine, so any other engine type
                // throws InvalidCastException.
                intakeDoseParameters.ActionStatus = actionStatus;
                //-----------------------------calcul des doses d'apports------------------------------
                var currentActionIntakeDoses = ((BellatroFertiEngine)CurrentFertiEngine).CalcIntakeDose(intakeDoseParameters);
                businessResult.Merge(currentActionIntakeDoses);
                // On the first failed calculation the method returns before touching tbl, so a
                // failure leaves the table empty.
                if (!businessResult.IsSuccess) return businessResult;
                intakeDosesResults.Add(actionStatus, currentActionIntakeDoses.Value);
            }

            // This loop iterates the caller's plotIds as given, while the engine received them as
            // a HashSet.
            foreach (var plotid in plotIds)
            {
                foreach (var actionStatus in updateResultsActionStatuses)
                {
                    // Throws KeyNotFoundException if the engine returned no collection for this
                    // plot under this status.
                    var plotIdIntakeDoseCollection = intakeDosesResults[actionStatus][plotid];

                    // Filling PlotResults Data table
                    foreach (var fertiElement in FertilizingHelper.GetAllFertiElements())
                    {
                        // Keeps only the doses of the current element so the four lookups below
                        // read that element's values.
                        var fertiElementIntakeDoseCollection = new IntakeDoseCollection(plotIdIntakeDoseCollection.Where(item => item.FertiElements == fertiElement));

                        // The element and status ids are converted to int from their enum string
                        // values with the invariant culture. Each of the four doses uses First,
                        // which throws InvalidOperationException if the engine produced no entry
                        // for that combination of intake dose kind and fertilizer kind.
                        PlotResultDataTable.Insert(tbl,
                                plotid,
                                int.Parse(EnumHelper.GetDataValue(fertiElement), CultureInfo.InvariantCulture),
                                Convert.ToInt32(actionStatus.StringValueOf(), CultureInfo.InvariantCulture),
                                SqlQueryService.GetCurrentDomainId(),
                                fertiElementIntakeDoseCollection.First(item => item.IntakeDoseKind == IntakeDoseKinds.FertilizerOrganicNitrogenApports && item.FertilizerKind == FertilizerKinds.OrganicFertilizer).IntakeDoseValue,
                                fertiElementIntakeDoseCollection.First(item => item.IntakeDoseKind == IntakeDoseKinds.FertilizerOrganicNitrogenApports && item.FertilizerKind == FertilizerKinds.MineralFertilizer).IntakeDoseValue,
                                fertiElementIntakeDoseCollection.First(item => item.IntakeDoseKind == IntakeDoseKinds.FertilizerMineralNitrogenApports && item.FertilizerKind == FertilizerKinds.OrganicFertilizer).IntakeDoseValue,
                                fertiElementIntakeDoseCollection.First(item => item.IntakeDoseKind == IntakeDoseKinds.FertilizerMineralNitrogenApports && item.FertilizerKind == FertilizerKinds.MineralFertilizer).IntakeDoseValue);
                    }
                }
            }

            // A successful result here means every status was calculated and every plot row was
            // written.
            return businessResult;
        }

        /// <summary>
        /// Suppression des résultats réalisés et prévisionnels trouvés. 
        /// </summary>
        /// <param name="plotIds"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public static void DeleteActionPlotResults(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            // Does nothing when businessResult already reports a failure, so a call after an
            // earlier error leaves the data unchanged.
            if (!businessResult.IsSuccess) return;

            // Removes rows of every action status and every element for the given plots, limited
            // to the current domain.
            const string deleteQuery =
                    @"DELETE PV.PlotResult
                      WHERE PV.PlotResult.PlotId IN (SELECT Id FROM @PlotIds)
                      AND PV.PlotResult.DomainId = @DomainId;";
            // The scope option is derived from the connect argument, letting the delete join the
            // caller's connection handling or run on its own.
            using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    using (var cmd = connectLocal.CreateSqlCommand(deleteQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    new SqlDataExceptionHandlerActionPlot().Analyze(ex, null, businessResult);
                }
                finally
                {
                    // DisposeConnectLocal receives both the local and the caller's connection, so
                    // disposal happens even when the command throws.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                // Commits only without violations; a SqlException analyzed into businessResult
                // leaves the scope uncompleted and rolls the delete back.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }

        }

        #endregion

        #region FertiVariable

        /// <summary>
        /// Forwards the engine data, element and variable list unchanged to the current ferti
        /// engine.
        /// </summary>
        public void GetFertiVariable(FertiEngineData fertiEngineData, FertiElements fertiElements, List<string> fertivariables)
        {
            CurrentFertiEngine.GetFertiVariable(fertiEngineData, fertiElements, fertivariables);
        }

        #endregion

        #region OADValidating

        /// <summary>
        /// Delegates to OADValidatingDalService with null as the second argument and returns its
        /// result unchanged.
        /// </summary>
        public BusinessResult SaveOADValidating(PV.Common.Fertilizing.OADValidating oADValidating)
        {
            return OADValidatingDalService.SaveOADValidating(oADValidating, null);
        }

        #endregion

        /// <summary>
        /// Delegates the code uniqueness check for the given OAD description to FertiRuleService.
        /// </summary>
        public BusinessResult<bool> CheckFarmstarCodeUnicity(OADDescription oadDescription)
        {
            return FertiRuleService.CheckFarmstarCodeUnicity(oadDescription);
        }

        #region FertiListData service

        /// <summary>
        /// Created on first access to Value, so the helper service is built only when first used.
        /// </summary>
        readonly Lazy<FertiListDataHelperService> _fertiListDataHelperService = new Lazy<FertiListDataHelperService>();

        #endregion

        #region Fertilizing init treatment

        readonly Lazy<FertiInitHelperService> _fertiInitHelperService = new Lazy<FertiInitHelperService>();
        /// <summary>
        /// One cache list per FertiService instance; each entry pairs an Id and a HarvestYearId
        /// with a LookupSupply.
        /// </summary>
        readonly List<LookupSupplyCache> _lookupSupplyCache = new List<LookupSupplyCache>();

        #endregion

    }
}
