/*
 * Gathers action-related data from the database for the Action component: supply lookups grouped
 * by harvest year, the crop and coverage flags of an approved phyto use, the plots that depend on
 * supports or plots being deleted, and action, support, advice and guidance ids. Most methods
 * follow one pattern: get a local connection from DalHelper, run parameterized SQL, read the rows
 * into a list or dictionary, and release the connection in a finally block.
 * GetDeleteDependencyActionPlotIds builds its SQL with GetPlotIdsQuery and binds only the table
 * parameters that the query text refers to, so the two must change together. SQL errors go to
 * exception handlers that record them in a BusinessResult. Some methods complete their transaction
 * scope only when that result has no violations.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Engine.Diagnosis.Phyto;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Implémentation DAL du service de l'IActionDalService pour le composant Action.
	/// Cette classe implémente les méthodes de tous les services du composant Action qui vont appeler la base de données.
	/// </summary>
	public partial class ActionDalService
	{
        /// <summary>
        /// Récupération des supports Supply de catégorie Supply pour les actions fournis
        /// </summary>
        /// <param name="actions">Actions</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">businessResult</param>
        public Dictionary<Guid, LookupSupplyCollection> GetActionLookupSuppliesByHarvestYear(ActionCollection actions, Connect connect, BusinessResult businessResult)
        {
            // A null businessResult is replaced only locally, so violations merged below are not
            // visible to a caller that passed null.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Only supplies of the Supply category are requested, whatever categories the actions'
            // supplies actually have.
            const SupplyCategories Supply = SupplyCategories.Supply;

            var lookupSupplies = new Dictionary<Guid, LookupSupplyCollection>();

            // Distinct harvest years give one LoadSupplies call per year and unique dictionary
            // keys, so the Add below cannot hit a duplicate key.
            var harvestYearIds = actions.Select(item => item.ActionDescription.HarvestYearId).Distinct();

            var loadSupplyService = new LoadSupplyService();

            // Rights are loaded once and reused for every per-year load instead of being fetched
            // on each pass of the loop.
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);

            foreach (var harvestYearId in harvestYearIds)
            {
                // Collects the distinct ProdFactId values of the actions in this year and skips
                // actions with null ActionSupplies. For example, A(Y1: s1, s2), B(Y1: s2) and
                // C(Y1: null) give {s1, s2}. A year whose actions all lack supplies still gets a
                // load, with an empty id set.
                var supplyIds = new HashSet<Guid>(actions.Where(item => item.ActionDescription.HarvestYearId == harvestYearId)
                                                .Where(x => x.ActionSupplies != null)
                                                .SelectMany(item => item.ActionSupplies)
                                                .Select(item => item.ProdFactId));

                // Labels only (IdAndLabel) of base data are requested, filtered to the ids
                // collected and read in the context of the current harvest year.
                LookupSupplyFilter supplyFilter = new LookupSupplyFilter
                {
                    IdsToLoad = supplyIds,
                    LoadingLevel = LoadingLevel.IdAndLabel,
                    DataKinds = DataKinds.BaseDatas,
                    SupplyCategories = Supply,
                    CurrentHarvestYearId = harvestYearId,
                };

                BusinessResult<LookupSupplyCollection> suppliesBusinessResult = loadSupplyService.LoadSupplies(supplyFilter, functionManager, connect);

                // Violations from each year's load build up in one result, while the value is
                // stored even when that load reported problems.
                businessResult.Merge(suppliesBusinessResult);

                lookupSupplies.Add(harvestYearId, suppliesBusinessResult.Value);

            }

            return lookupSupplies;
        }

        
        /// <summary>
        /// Gets the crop of the approved phyto use matching the target, and whether the use covers all crops and all targets
        /// </summary>
        /// <param name="actionId">actionId</param>
        /// <param name="targetId">targetId</param>
        /// <param name="supplyId">supplyId</param>
        /// <param name="isAllCrops">isAllCrops</param>
        /// <param name="isAllTargets">isAllTargets</param>
        /// <param name="cropId">cropId</param>
        /// <param name="connect">connect</param>
        private static void GetActionSupplyTargetId(Guid actionId, Guid targetId, Guid supplyId, ref bool isAllCrops, ref bool isAllTargets, ref Guid cropId, Connect connect)
        {
            // GetApprovedPhytoUseIds fills this dictionary keyed by action id. The method only
            // inspects the entry for actionId.
            Dictionary<Guid, List<Guid>> phytoApprovedUseIds = new Dictionary<Guid, List<Guid>>();

            // Récupération des Usages approved
            PhytoDiagnosisManagerService.GetApprovedPhytoUseIds(new List<Guid> { actionId }, phytoApprovedUseIds, new List<Guid>(), connect);

            // With no approved uses for the action, the query is skipped and the three ref values
            // keep whatever the caller passed in.
            if (phytoApprovedUseIds.ContainsKey(actionId))
            {
                // Restricts the uses to the current domain, the given phyto supply and the
                // approved use ids, and returns each use's crop and target.
                const string query = @"Select 
                                            PV.PhytoUse.CropCropId,
                                            PV.PhytoUse.TargetId,
                                            PV.PhytoUse.PhytoSupplyId
                                        From
                                            PV.PhytoUse
                                        Where
                                            PV.PhytoUse.DomainId = @DomainId
                                            AND PV.PhytoUse.PhytoSupplyId = @PhytoId
                                            AND PV.PhytoUse.Id in (Select Id From @PhytoUseIds);";

                // The scope option comes from the caller's connection, so the read can join an
                // outer transaction or run in its own.
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    Connect connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PhytoId", supplyId));
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoUseIds", phytoApprovedUseIds[actionId]));

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                var localTargetId = Guid.Empty;
                                // Scans rows until the first one whose target equals targetId.
                                // Later rows are not read, so with several matching uses only the
                                // first one returned supplies the crop.
                                while (dataReader.Read())
                                {
                                    localTargetId = SqlQueryService.GetGuidFromDataReader(dataReader, "TargetId");
                                    if (localTargetId == targetId)
                                    {
                                        cropId = SqlQueryService.GetGuidFromDataReader(dataReader, "CropCropId");
                                        break;
                                    }
                                }

                                // cropId is a ref value, so when no row matches it still holds the
                                // caller's input. isAllCrops then reports on that input rather
                                // than on the database. A matching row whose crop reads as
                                // Guid.Empty also gives true.
                                isAllCrops = cropId == Guid.Empty;
                                // localTargetId holds the TargetId of the matching row, or of the
                                // last row read when none matches; with no rows it stays
                                // Guid.Empty and isAllTargets becomes true.
                                isAllTargets = localTargetId == Guid.Empty;
                            }
                        }

                        // The scope completes before the connection is released in the finally
                        // block. An exception from the reader skips Complete.
                        scope.Complete();
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the plot identifier dependencies for delete process (since HarvestYear 2015 only)
        /// </summary>
        /// <param name="deletedSupportIds">List of unique identifier of supports.</param>
        /// <param name="deletedPlotIds">List of unique identifier of plots.</param>
        /// <param name="connect">Connect.</param>
        /// <param name="businessResult">Business result.</param>
        /// <returns>Action plot ids grouped by action status</returns>
        public static Dictionary<int, List<Guid>> GetDeleteDependencyActionPlotIds(HashSet<Guid> deletedSupportIds, HashSet<Guid> deletedPlotIds, ConnectBase connect, BusinessResult businessResult)
        {
            string query;
            Dictionary<int, List<Guid>> actionStatusPlotIdsDico = null;

            // Domain-level action settings are loaded first. IsSupplyYieldKept decides below which
            // rows are kept.
            var actionDomainSettingsDalService = new ActionDomainSettingsDalService();
            // The settings result is merged into the businessResult passed in, so violations
            // recorded in this method reach the caller's object.
            var actionDomainSettings = (ActionDomainSettings)actionDomainSettingsDalService.LoadSettings(PVContextLevel.Domain, connect as Connect, out BusinessResult settingsResult);
            if (businessResult == null)
                businessResult = settingsResult;
            else
                businessResult.Merge(settingsResult);

            // A failed settings load returns null without querying, so callers must handle null as
            // well as an empty dictionary.
            if (!settingsResult.IsSuccess)
            {
                return actionStatusPlotIdsDico;
            }


            // With nothing to delete, null is returned. This also guarantees that GetPlotIdsQuery
            // always receives at least one non-empty set and so always adds a filter.
            if (deletedSupportIds.IsNullOrEmpty() && deletedPlotIds.IsNullOrEmpty())
            {
                return actionStatusPlotIdsDico;
            }

            // The scope is completed only when businessResult has no violations, including
            // violations that were already there or came from the settings load.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // The query text holds two statements. The first fills @ActionIds, and the
                    // second returns one row per plot of every support linked to those actions.
                    query = GetPlotIdsQuery(deletedSupportIds, deletedPlotIds);

                    using (var command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The Lanlavik domain id is bound separately because the supply kind and
                        // category reference tables are matched on that domain, not on the current
                        // one.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        // The table parameters are added under the same non-empty conditions that
                        // GetPlotIdsQuery uses to reference them. Adding or dropping one on only
                        // one side gives a query with an undeclared or unused parameter.
                        if (!deletedSupportIds.IsNullOrEmpty())
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", deletedSupportIds));

                        if (!deletedPlotIds.IsNullOrEmpty())
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", deletedPlotIds));

                        // The category's string value is parsed with the invariant culture so the
                        // integer does not depend on the thread culture.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCategory", Convert.ToInt32(SupplyCategories.Supply.StringValueOf(), CultureInfo.InvariantCulture)));

                        using (var dataReader = command.ExecuteReader())
                        {
                            // The dictionary is created only once the reader is open. A
                            // SqlException thrown earlier leaves the method returning null.
                            actionStatusPlotIdsDico = new Dictionary<int, List<Guid>>();
                            while (dataReader.Read())
                            {
                                var plotId = SqlQueryService.GetGuidFromDataReader(dataReader, "PlotId");
                                var internalSupportId = SqlQueryService.GetGuidFromDataReader(dataReader, "SupportId");
                                var actionStatusId = SqlQueryService.GetIntFromDataReader(dataReader, "ActionStatusId");

                                // When IsSupplyYieldKept is non-zero, only rows whose support or
                                // plot is itself being deleted are kept. For example, action A is
                                // matched through deleted support S1 and also covers S2 with plot
                                // P2. The row (P2, S2) is skipped when the setting is non-zero and
                                // kept when it is 0.
                                if ((actionDomainSettings.IsSupplyYieldKept != 0) && (deletedSupportIds == null || !deletedSupportIds.Contains(internalSupportId)) && (deletedPlotIds == null || !deletedPlotIds.Contains(plotId)))
                                    continue;                                

                                // Groups plot ids by action status and skips repeats within a
                                // status. The same plot can still appear under two statuses.
                                // Contains is a linear scan per row.
                                List<Guid> items;
                                actionStatusPlotIdsDico.TryGetValue(actionStatusId, out items);

                                if (items == null)
                                {
                                    items = new List<Guid> { plotId };
                                    actionStatusPlotIdsDico.Add(actionStatusId, items);
                                }
                                else if (!items.Contains(plotId))
                                    items.Add(plotId);
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
                catch (SqlException sqlex)
                {
                    //0033233: [Mise à jour des action sur le répertoire Ge] Prendre ne compte les messages d'erreur sur le GE lors d'une tentative de suppression d'un support
                    // Prise en charge des erreurs du SP
                    var actionSupportDataExceptionHandler = new SqlDataExceptionHandlerActionSupport();

                    actionSupportDataExceptionHandler.Analyze(sqlex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return actionStatusPlotIdsDico;
        }

        /// <summary>
        /// Gets the query to retrieve plot identifier dependencies for delete process.
        /// </summary>
        /// <param name="deletedSupportIds">The  deleted support ids.</param>
        /// <param name="deletedPlotIds">The  deleted plot ids.</param>
        /// <returns>Query as string</returns>
		private static string GetPlotIdsQuery(HashSet<Guid> deletedSupportIds, HashSet<Guid> deletedPlotIds)
		{
			// @ActionIds holds DomainId and Value pairs for the distinct actions in the current
			// domain that use a supply of the @SupplyCategory category and touch the deleted
			// supports or plots. The inner joins drop actions that have no support, plot or
			// supply.
			string query = @"
                DECLARE @ActionIds IP.TypeTableDomain_Guid;
                
                INSERT INTO @ActionIds 
                SELECT DISTINCT @DomainId, ActionInternal.Id 
                FROM PV.Action ActionInternal
                    INNER JOIN PV.ActionSupport ActionSupport_Internal ON (ActionSupport_Internal.ActionId = ActionInternal.Id AND ActionSupport_Internal.DomainId = ActionInternal.DomainId)
                    INNER JOIN PV.Plot Plot_Internal ON (Plot_Internal.SupportId = ActionSupport_Internal.SupportId AND Plot_Internal.DomainId = ActionInternal.DomainId)
                    INNER JOIN PV.ActionSupply ActionSupply_Internal ON (ActionSupply_Internal.ActionId = ActionInternal.Id AND ActionSupply_Internal.DomainId = ActionInternal.DomainId)
                    INNER JOIN PV.Supply Supply_Internal ON (Supply_Internal.Id = ActionSupply_Internal.SupplyId AND Supply_Internal.DomainId = ActionInternal.DomainId)
                    INNER JOIN PV_System.SupplyKind SupplyKind_Internal ON (Supply_Internal.SupplyKindId = SupplyKind_Internal.Id AND SupplyKind_Internal.DomainId = @LanlavikDomainId)
                    INNER JOIN PV_System.SupplyCategory SupplyCategory_Internal ON (SupplyCategory_Internal.Id = SupplyKind_Internal.SupplyCategoryId AND SupplyCategory_Internal.DomainId = @LanlavikDomainId)
                WHERE SupplyCategory_Internal.Id = @SupplyCategory
                AND ActionInternal.DomainId = @DomainId";


            // The filter text must match the table parameters that
            // GetDeleteDependencyActionPlotIds adds. @SupportIds and @PlotIds are referenced only
            // when their set is non-null and non-empty.
            if (deletedSupportIds != null && deletedSupportIds.Any() && deletedPlotIds != null && deletedPlotIds.Any())
            {
                query += " AND (ActionSupport_Internal.SupportId IN (SELECT Id FROM @SupportIds) OR Plot_Internal.Id IN (SELECT Id FROM @PlotIds))";
            }
            else if (deletedSupportIds != null && deletedSupportIds.Any())
            {
                // With only supports given, an action matches through any of its supports in the
                // deleted set.
                query += " AND ActionSupport_Internal.SupportId IN (SELECT Id FROM @SupportIds)";
            }

            // When both sets have items either filter suffices, so an action matches through a
            // support that is deleted or a plot that is deleted.
            else if (deletedPlotIds != null && deletedPlotIds.Any())
            {
                query += " AND Plot_Internal.Id IN (SELECT Id FROM @PlotIds)";
            }

            // Ends the INSERT so the SELECT that follows runs as a separate statement in the same
            // batch.
            query += ";";

            // Returns every plot of every support of the matched actions, not only the deleted
            // ones. The caller narrows the rows according to IsSupplyYieldKept.
            query += @"   

                                    SELECT PV.Action.ActionStatusId, 
                                        PV.Plot.Id as PlotId,
                                        PV.ActionSupport.SupportId as SupportId
                                    FROM PV.ActionSupport
                                    INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                    INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                    INNER JOIN @ActionIds AIDS ON (AIDS.DomainId = PV.Action.DomainId AND AIDS.Value = PV.Action.Id)
                                    WHERE PV.ActionSupport.DomainId = @DomainId
                                ; ";
			return query;
		}

        /// <summary>
        /// Retrieve action identifiers by advice identifiers.
        /// </summary>
        /// <param name="adviceIds">The list of advice identifiers</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public List<Guid> GetAdviceActionIds(List<Guid> adviceIds, Connect connect, BusinessResult businessResult)
        {
            // A null list is rejected up front. An empty list returns an empty result without
            // opening a connection.
            ParameterHelper.CheckNullParameter(adviceIds, "adviceIds");
            List<Guid> ids = new List<Guid>();

            if (adviceIds.Any())
            {
                // Finds the actions of the current domain whose AdviceId is in the given set.
                // Actions without an advice never match.
                const string query = @"      SELECT PV.Action.Id 
                                FROM PV.Action
                                WHERE PV.Action.AdviceId IN (SELECT Id FROM @AdviceIds)
                                AND PV.Action.DomainId = @DomainId;";

                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    Connect connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AdviceIds", adviceIds));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                ids = new List<Guid>();
                                while (dataReader.Read())
                                {
                                    var adviceActionCode = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                    ids.Add(adviceActionCode);
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // SQL errors are recorded through the FertiPlot handler, with null as its
                        // second argument, and are not rethrown. The ids read before the error are
                        // still returned.
                        new SqlDataExceptionHandlerFertiPlot().Analyze(ex, null, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }

                    // Complete is skipped whenever businessResult carries any violation, including
                    // one present before the call, so an ambient transaction is not committed.
                    if (!businessResult.HasViolations())
                        scope.Complete();
                }
            }

            return ids;
        }

        /// <summary>
        /// Gets the actions ids by concept
        /// </summary>
        /// <param name="concept">the concept</param>
        /// <param name="actionIds">Ids of the actions</param>
        /// <param name="businessResult">business result</param>
        /// <param name="connect">Connection to the database</param>
        /// <returns>The list of concept ids related to the given actions</returns>
        private static List<Guid> GetIds(Concept concept, List<Guid> actionIds, BusinessResult businessResult, Connect connect)
        {
            // The method opens no transaction scope of its own, so it runs in whatever transaction
            // the caller's connection or ambient scope provides.
            List<Guid> ids = new List<Guid>();

            string query;
            switch (concept)
            {
                // The Plot case returns distinct support ids, not plot ids, for the given actions
                // whose status is not Advised.
                case Concept.Plot:
                    {
                        query = @"
SELECT DISTINCT PV.ActionSupport.SupportId AS Id
FROM PV.ActionSupport
    INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
WHERE PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds)
    AND PV.ActionSupport.DomainId = @DomainId
    AND PV.Action.ActionStatusId <> @AdvisedStatusId;";
                    }
                    break;

                // Returns the given actions that are tied to an advice that is still open and
                // whose kind is Application.
                case Concept.Advice:
                    {
                        query = @"
SELECT PV.Action.Id as Id
FROM PV.Action
    INNER JOIN PV.Advice ON (PV.Advice.Id = PV.Action.AdviceId AND PV.Advice.DomainId = PV.Action.DomainId)
WHERE PV.Action.DomainId = @DomainId 
    AND PV.Action.Id IN (SELECT Id FROM @ActionIds) 
    AND PV.Advice.IsClosed = 0
    AND PV.Advice.AdviceKindId = @AdviceKindId;";

                    }
                    break;

                // Guidance ids are not made distinct here, so two supports of the same action with
                // the same guidance give the id twice.
                case Concept.Guidance:
                    {
                        query = @"
SELECT PV.ActionSupport.GuidanceId AS Id
FROM PV.ActionSupport
WHERE PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds)
    AND PV.ActionSupport.DomainId = @DomainId
    AND PV.ActionSupport.GuidanceId IS NOT NULL;";
                    }
                    break;

                // Any other concept returns null without touching the database, which callers can
                // tell apart from an empty list.
                default:
                    {
                        return null;
                    }
            }

            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    // All four parameters are bound for every concept, and each query uses only
                    // the ones it names.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)Lanlavik.PV.Common.Advice.AdviceKind.Application));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AdvisedStatusId", (int)ActionStatuses.Advised));

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            ids.Add(id);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // SQL errors become violations on businessResult, and the ids read so far are
                // returned.
                new SqlDataExceptionHandlerAction().Analyze(ex, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return ids;
        }

        /// <summary>
        /// Récupération des IDs des Guidances et HarvestYearIds liés aux actions
        /// </summary>
        /// <param name="actionIds"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static Dictionary<Guid, List<Guid>> GetGuidanceFarmHarvestYearIds(List<Guid> actionIds, Connect connect)
        {
            // Null is returned only if an exception escapes before the reader opens. No
            // SqlException is caught here, so errors reach the caller.
            Dictionary<Guid, List<Guid>> result = null;

            Connect connectLocal = null;
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // Lists one row per plot on each support of the given actions, with the support's
                // guidance and the plot's farm and harvest year. A guidance spread over several
                // plots yields several rows.
                const string query = @"SELECT 
                                                PV.ActionSupport.GuidanceId AS GuidanceId,
                                                PV.Plot.FarmId AS FarmId,
                                                PV.Plot.HarvestYearId AS HarvestYearId
                                            FROM
                                                PV.Plot
                                                INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
                                            WHERE
                                                PV.Plot.DomainId = @DomainId
                                                AND
                                                PV.ActionSupport.DomainId = @DomainId
                                                AND
                                                PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds);";

                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        result = new Dictionary<Guid, List<Guid>>();
                        while (dataReader.Read())
                        {
                            // Each value in the result is a positional pair: index 0 is the farm
                            // id and index 1 is the harvest year id.
                            Guid guidanceId = SqlQueryService.GetGuidFromDataReader(dataReader, "GuidanceId");
                            Guid farmId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
                            Guid harvestYearId = SqlQueryService.GetGuidFromDataReader(dataReader, "HarvestYearId");
                            // Empty guidance ids are skipped, and the first row read for a
                            // guidance wins. Later rows for the same guidance with a different
                            // farm or harvest year are ignored.
                            if (!guidanceId.IsNullOrEmpty() && !result.ContainsKey(guidanceId))
                            {
                                result.Add(guidanceId, new List<Guid> { farmId, harvestYearId });
                            }
                        }
                    }
                }
            }
            finally
            {
                // The local connection is released even when the query fails. connectLocal may
                // still be null if getting the connection threw.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return result;
        }

    }
    }
