/*
 * Writes new interventions (actions) and their linked rows to the database, and loads parts of
 * existing actions back into memory. AddActions is the main path: it validates the collection,
 * then inside one data access session inserts the actions and, step by step while the shared
 * BusinessResult stays successful, their supports, equipments, thirds, harvests, supplies,
 * documents, TFIs, weather, sources and Cuaderno data, and completes the session only when no
 * violation was recorded. Plot dependencies and plots are then updated outside that session for
 * non-planned actions. The private Load* helpers reset one child collection on every action of a
 * dictionary and let ActionDalLoader fill it through a session of their own.
 */
using Lanlavik.PV.Core.Action.Updater;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Action.Invalidater;
using Lanlavik.PV.Core.Action.Source;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Engine.Tfi;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using static Lanlavik.PV.Common.Sync.SyncSqlQueryService;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Classe permettant de charger les interventions depuis la base de donn√©es
    /// </summary>
    ///
    public partial class ActionDalService
    {
        /// <summary>
        /// Resets ActionEquipments on every action to a new empty collection, then passes the whole
        /// dictionary to ActionDalLoader, which loads the equipments through its Actions property.
        /// An empty dictionary returns before any session is opened. The session is completed
        /// whatever the loader reports into businessResult.
        /// </summary>
        private static void LoadActionEquipments(Dictionary<Guid, Common.Action.Action> actions, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (!(actions.Any()))
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                foreach (var idAction in actions.Keys)
                {
                    actions[idAction].ActionEquipments = new ActionEquipmentCollection();
                }
                var dal = new ActionDalLoader(session.Connection, businessResult) { Actions = actions };
                dal.ActionEquipmentLoad();

                session.Complete();
            }
        }

        /// <summary>
        /// Same pattern as LoadActionEquipments, applied to ActionThirds: each action gets a new
        /// empty collection before ActionThirdLoad runs on the shared dictionary. An empty
        /// dictionary returns at once.
        /// </summary>
        private static void LoadActionThirds(Dictionary<Guid, Common.Action.Action> actions, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (!(actions.Any()))
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                foreach (var idAction in actions.Keys)
                {
                    actions[idAction].ActionThirds = new ActionThirdCollection();
                }
                var dal = new ActionDalLoader(session.Connection, businessResult) { Actions = actions };
                dal.ActionThirdLoad();

                session.Complete();
            }
        }

        /// <summary>
        /// Same pattern for ActionHarvests, except that the loader also receives the filter and the
        /// unit conversion table. unitConversions may be null when the caller did not ask for
        /// conversion.
        /// </summary>
        private static void LoadActionHarvests(Dictionary<Guid, Common.Action.Action> actions, ActionFilter actionFilter, Dictionary<Guid, decimal> unitConversions, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (!(actions.Any()))
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                foreach (var idAction in actions.Keys)
                {
                    actions[idAction].ActionHarvests = new ActionHarvestCollection();
                }
                var dal = new ActionDalLoader(session.Connection, businessResult) { Actions = actions, Filter = actionFilter, UnitConversions = unitConversions };
                dal.ActionHarvestLoad();

                session.Complete();
            }
        }

        /// <summary>
        /// Charge les informations de la surface et des parcelles reprises pour les interventions saisies depuis la d√©finition interventions
        /// </summary>
        /// <param name="actions">Dictionnaire contenant les interventions √† charger</param>
        /// <param name="connect">ncc</param>
        private static BusinessResult<Dictionary<Guid, Common.Action.Action>> LoadInitialPlotInfo(Dictionary<Guid, Common.Action.Action> actions, ActionFilter actionFilter, Lanlavik.Progiciel.Data.Connect connect)
        {
            // The dictionary is put into Value even when the query failed, so callers must check
            // IsSuccess before trusting the initial surfaces.
            var businessResult = new BusinessResult<Dictionary<Guid, Common.Action.Action>>();

            // Stays at 1, meaning no conversion, when the filter disables conversion or when no
            // plot surface unit is found.
            decimal? unitConversion = 1;
            using (var session = new DataAccessSession<DataAccessExceptionHandler>(connect, businessResult))
            {

                // Rows are ordered by ActionId so that all plots of one action come one after
                // another; the reader loop depends on this to reset each action only once.
                const string sqlComand = @"SELECT	PV.Plot.Id as PlotId,
                                                    PV.ActionSupport.WorkedSurface,
                                                    PV.ActionSupport.ActionId as ActionId
                                            FROM
                                                    PV.ActionSupport INNER JOIN PV.Plot ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                            WHERE
                                                    PV.ActionSupport.DomainId = @DomainId
                                                    AND PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds)
                                            ORDER BY ActionId";
                // A null filter counts as asking for conversion.
                if (actionFilter == null || actionFilter.UnitConversionMode == UnitConversionMode.WithConversion)
                {
                    var plotKindSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.PlotData, session.Connection, out BusinessResult childResult);
                    businessResult.Merge(childResult);
                    if (plotKindSurfaceUnit != null)
                    {
                        unitConversion = plotKindSurfaceUnit.Conversion;
                    }
                }
                // @ActionIds is a table parameter holding every key of the dictionary, so a single
                // query covers all actions.
                using (var command = session.CreateSqlCommand(sqlComand))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actions.Keys));

                    using (var result = command.ExecuteReader())
                    {
                        var actionId = Guid.Empty;
                        Common.Action.Action action = null;
                        // Worked example with a conversion of 1: action A with rows of 3 and 5
                        // gets InitialTotalWorkedSurface 8 and two plot ids. With a conversion of
                        // 100, a worked surface of 250 adds 2.5.
                        while (result.Read())
                        {
                            var resultActionId = result.GetGuidValue("ActionId");
                            // A new ActionId means the previous action is finished, so the totals
                            // of the new one are cleared before its first row is added.
                            if (resultActionId != actionId)
                            {
                                action = actions[resultActionId];
                                action.ActionDescription.InitialTotalWorkedSurface = 0m;
                                action.ActionDescription.InitialPlotsIds = new List<Guid>();
                                actionId = resultActionId;
                            }
                            if (action != null)
                            {
                                action.ActionDescription.InitialTotalWorkedSurface += result.GetValue<decimal>("WorkedSurface") / unitConversion.Value;
                                action.ActionDescription.InitialPlotsIds.Add(result.GetGuidValue("PlotId"));
                            }
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            businessResult.Value = actions;

            return businessResult;
        }

        public static BusinessResult<List<Guid>> LoadActionIds(List<Guid> farmIds, Guid harvestYearId, ActionStatuses actionStatuses, Lanlavik.Progiciel.Data.Connect connect)
        {
            var businessResult = new BusinessResult<List<Guid>>();
            var connectToUse = DalHelper.GetConnectLocal(connect);

            List<Guid> actionIds;

            var actionStatusIds = new List<int>();
            // Each flag set in actionStatuses adds its ActionStatus value to the list. For example
            // Validated | Planned gives the Validated and Planned values. With no flag set the
            // list stays empty and the query returns no id.
            if ((actionStatuses & ActionStatuses.Validated) == ActionStatuses.Validated)
            {
                actionStatusIds.Add((int)ActionStatus.Validated); // 1
            }
            if ((actionStatuses & ActionStatuses.Executed) == ActionStatuses.Executed)
            {
                actionStatusIds.Add((int)ActionStatus.Executed); // 2
            }
            if ((actionStatuses & ActionStatuses.Planned) == ActionStatuses.Planned)
            {
                actionStatusIds.Add((int)ActionStatus.Planned); // 4
            }
            using (var session = new DataAccessSession<DataAccessExceptionHandler>(connectToUse, businessResult))
            {
                // The joins go through ActionSupport and Plot to filter on the plot's farm.
                // DISTINCT keeps one row per action when an action covers several plots of the
                // requested farms.
                const string sqlComand = @"
SELECT DISTINCT
    PV.Action.Id
FROM
    PV.Action
    INNER JOIN PV.ActionSupport  ON PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id
    INNER JOIN PV.Plot  ON PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId
WHERE  PV.Action.DomainId = @DomainId 
    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)
    AND PV.Action.HarvestYearId = @HarvestYearId
    AND  PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds);";
                using (var command = session.CreateSqlCommand(sqlComand))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@HarvestYearId", harvestYearId);
                    // farmIds and the status list go in as table parameters, so any number of
                    // farms and statuses fit in one query.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", actionStatusIds));

                    using (var result = command.ExecuteReader())
                    {
                        actionIds = new List<Guid>();
                        while (result.Read())
                        {
                            actionIds.Add(result.GetGuidValue("Id"));
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            businessResult.Value = actionIds;

            return businessResult;
        }

        public static BusinessResult<Dictionary<Guid, HashSet<Guid>>> LoadActionIdsWithDependency(ActionFilter actionFilter, Lanlavik.Progiciel.Data.Connect connect)
        {
            // Value starts as an empty dictionary, then is replaced by the loader's result.
            var businessResult = new BusinessResult<Dictionary<Guid, HashSet<Guid>>> { Value = new Dictionary<Guid, HashSet<Guid>>() };

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                // The loader is set up from the filter: info levels, loading level and the
                // Lanlavik domain id. IdsToLoad is set only when the filter names ids; otherwise
                // it keeps the loader's own default.
                var dalLoader = new ActionDalLoader(session.Connection, businessResult);
                dalLoader.Filter = actionFilter;
                dalLoader.InfoLevels = actionFilter.ActionInfoLevel;
                dalLoader.LoadingLevel = actionFilter.LoadingLevel;
                if (actionFilter.Ids != null)
                {
                    dalLoader.IdsToLoad = actionFilter.Ids.ToList();
                }
                dalLoader.LanlavikDomainId = SqlQueryService.GetLanlavikDomainId();
                businessResult.Value = dalLoader.LoadIdsWithDependency();

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Ajoute les actions en pr√©cisant si on veut aussi ajouter les parcelles associ√©es
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="connect"></param>
        public void AddActions(ActionCollection actions, ActionFilter filter, Lanlavik.Progiciel.Data.Connect connect, BusinessResult br, out int actionOrder)
        {
            // Throws before any database work when actions or filter is null.
            ParameterHelper.CheckNullParameter(actions, nameof(actions));
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.WithGuidance);
            // actionOrder stays 0 unless exactly one action is inserted and its order is read
            // successfully.
            actionOrder = 0;
            Dictionary<Guid, decimal> unitConversions = null;
            // Unit conversions are loaded once and shared by the action insert and the supply
            // insert below.
            if (filter.UnitConversionMode == UnitConversionMode.WithConversion)
            {
                unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.question, connect, br);
            }
            // ActionInvalidater checks the collection first and records violations in br; any
            // violation, from it or from loading the conversions, stops the method before a
            // session is opened.
            if (!br.HasViolations())
            {
                var validater = new ActionInvalidater(br, connect);
                validater.AddExecute(actions);
            }

            if (br.HasViolations())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                br.Merge(InsertActions(actions, filter, unitConversions, session.Connection as Lanlavik.Progiciel.Data.Connect));
                // The order is read only for a single inserted action, inside the same session so
                // the new row is visible.
                if (actions.Count == 1 && br.IsSuccess)
                {
                    var actionOrderResult = GetActionOrder(actions[0], session.Connection as Lanlavik.Progiciel.Data.Connect);
                    br.Merge(actionOrderResult);
                    if (br.IsSuccess)
                    {
                        actionOrder = actionOrderResult.Value;
                    }
                }
                // Guidances are added only when the filter level is not WithGuidance.
                if (br.IsSuccess && filter.FilterInfoLevels != FilterInfoLevels.WithGuidance)
                {
                    br.Merge(AddActionGuidances(actions, session.Connection as Lanlavik.Progiciel.Data.Connect));
                }
                // Each ContinueIfSuccess step flattens one child list across all actions, skipping
                // actions whose list is null.
                br.ContinueIfSuccess(() => InsertActionSupports(actions.Where(x => x.ActionPlots != null).SelectMany(a => a.ActionPlots).ToList(), filter, session.Connection as Lanlavik.Progiciel.Data.Connect));
                br.ContinueIfSuccess(() => InsertActionSupportEquipments(actions.Where(x => x.ActionEquipments != null).SelectMany(a => a.ActionEquipments).ToList(), session.Connection as Lanlavik.Progiciel.Data.Connect));
                br.ContinueIfSuccess(() => InsertActionSupportThirds(actions.Where(x => x.ActionThirds != null).SelectMany(a => a.ActionThirds).ToList(), session.Connection as Lanlavik.Progiciel.Data.Connect));

                if (br.IsSuccess)
                {
                    var dal = new ActionHarvestDalUpdater(br, session.Connection as Lanlavik.Progiciel.Data.Connect);
                    dal.InsertAction(actions);
                }

                if (br.IsSuccess)
                {
                    new ActionHarvestFinalityDal(session.Connection, br).Add(actions);
                }

                // This query runs lazily: it is walked once for the supply insert and again for
                // the TFI step, so both see the same supplies.
                var actionSupplies = actions.Where(x => x.ActionSupplies != null)
                                                         .SelectMany(a => a.ActionSupplies);

                if (br.IsSuccess)
                {
                    br.Merge(InsertActionSupplies(actionSupplies.ToList(), filter, unitConversions, session.Connection as Lanlavik.Progiciel.Data.Connect));
                }

                if (br.IsSuccess)
                {
                    MergeDocuments(actions, session.Connection as Lanlavik.Progiciel.Data.Connect, br);
                }

                br.ContinueIfSuccess(() => TfiDal.AddActionSupportSupplyTfisFromAction(actionSupplies, session.Connection as Lanlavik.Progiciel.Data.Connect));

                // Every action that has no weather gets one with a new id here, so
                // InsertActionWeathers writes a weather row for each action.
                if (br.IsSuccess)
                {
                    foreach (var action in actions.Where(item => item.ActionWeather == null))
                    {
                        action.ActionWeather = new ActionWeather { Id = Guid.NewGuid() };
                    }
                    br.Merge(InsertActionWeathers(actions, session.Connection as Lanlavik.Progiciel.Data.Connect));
                }

                // Leaving here skips Complete, so the work done in this session is not committed.
                if (!br.IsSuccess)
                {
                    return;
                }

                // Sources, Cuaderno data and economic invalidation run on the session connection,
                // and their violations decide whether the session is completed.
                AddActionSources(actions, br, session.Connection);
                UpdateCuadernoActions(actions, br, session.Connection);
                InvalidateEconomic(actions.Select(item => item.Id), session.Connection, br);

                if (!br.HasViolations())
                {
                    session.Complete();
                }
            }

            // Planned actions are left out; only validated or executed ones change plot
            // dependencies and plots. These updates use the caller's connect, outside the session
            // that has just been closed.
            var actionFor3dPlot = new ActionCollection(actions.Where(a => a.ActionDescription.ActionStatusId != (short)ActionStatus.Planned));
            if (br.IsSuccess && actionFor3dPlot.IsNotNullOrEmpty())
            {
                br.Merge(UpdateActionPlotDependency(actionFor3dPlot, connect));
                if (br.IsSuccess)
                {
                    br.Merge(UpdatePlots(actionFor3dPlot, filter, connect));
                }
            }
            // Runs whatever the outcome above, on the first action only.
            SendUnexistingSupportIdErrorTrace(actions.FirstOrDefault(), ActionInfoLevels.Empty);

            // The fertilisation check on the action plots is merged into br on every path past the
            // session, including after an earlier failure.
            br.Merge(ActionRuleService.CheckActionPlotsFerti(actions, connect));
        }

        /// <summary>
        /// Ajoute les sources aux actions
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="br"></param>
        private static void AddActionSources(ActionCollection actions, BusinessResult br, ConnectBase connect)
        {
            // Only actions with a SourceId produce an ActionSource. The adder runs even when the
            // list is empty.
            var actionSources = new List<ActionSource>();
            foreach (var action in actions.Where(item => item.ActionDescription.SourceId.HasValue))
            {
                actionSources.Add(new ActionSource() { ActionId = action.Id, SourceId = action.ActionDescription.SourceId.Value });
            }
            new ActionSourceAdder()
            {
                Connect = connect,
                BR = br,
                ActionSources = actionSources
            }.Execute();
        }

        /// <summary>
        /// Upserts one CuadernoAction row per action that has Cuaderno data, then replaces its good
        /// practices by deleting them and inserting the current ones. After the first failure
        /// recorded in br, the remaining actions are skipped and the session is not completed.
        /// </summary>
        private static void UpdateCuadernoActions(ActionCollection actions, BusinessResult br, ConnectBase connect)
        {
            var actionsWithCuadernoAction = actions.Where(item => item.CuadernoAction != null);
            if (actionsWithCuadernoAction.Any())
            {
                var domainId = SqlQueryService.GetCurrentDomainId();

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
                {
                    foreach (var action in actionsWithCuadernoAction)
                    {
                        if (br.IsSuccess)
                        {
                            // MERGE keyed on ActionId and DomainId updates an existing row or
                            // inserts a new one. HOLDLOCK keeps the key range locked between the
                            // match and the insert, so two concurrent calls cannot both insert the
                            // same action.
                            const string sqlCommand = @"
                        MERGE INTO PV.CuadernoAction WITH (HOLDLOCK) AS CATT
                        USING @CuadernoActionTable CATypeTable
                        ON (CATT.ActionId = CATypeTable.ActionId AND CATT.DomainId = CATypeTable.DomainId)
                        WHEN MATCHED THEN
	                        UPDATE SET
		                        CATT.ValidationDate = CATypeTable.ValidationDate,
		                        CATT.ValidationComment = CATypeTable.ValidationComment,
		                        CATT.ValidationConfirmation = CATypeTable.ValidationConfirmation,
		                        CATT.ContractValidation = CATypeTable.ContractValidation,
                                CATT.Validation = CATypeTable.Validation,
                                CATT.DryingDate = CATypeTable.DryingDate,
                                CATT.FloodingDate = CATypeTable.FloodingDate
                        WHEN NOT MATCHED THEN
	                        INSERT (ActionId, DomainId, ValidationDate, ValidationComment, ValidationConfirmation, ContractValidation, Validation, DryingDate, FloodingDate)
	                        VALUES (CATypeTable.ActionId, CATypeTable.DomainId, CATypeTable.ValidationDate, CATypeTable.ValidationComment, CATypeTable.ValidationConfirmation, CATypeTable.ContractValidation, CATypeTable.Validation, CATypeTable.DryingDate, CATypeTable.FloodingDate);
                        ";

                            // The table parameter holds a single row, for the current action only.
                            using (DataTable cuadernoActionTable = CuadernoActionTable.Create())
                            {
                                CuadernoActionTable.Insert(cuadernoActionTable, action.Id, domainId, action.CuadernoAction);

                                using (var command = session.CreateSqlCommand(sqlCommand))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@CuadernoActionTable", "PV.CuadernoActionTableType", cuadernoActionTable));
                                    using (var result = command.ExecuteNonQuery())
                                    {
                                        // Violations from the MERGE are turned into br entries
                                        // through the action exception handler.
                                        new SqlDataExceptionHandlerAction().Analyze(result.Violations, actions, br);
                                    }
                                }
                            }

                            if (br.IsSuccess)
                            {
                                // Existing good practices are cleared first so the insert below
                                // leaves exactly the current list. The delete's result is not
                                // merged into br.
                                DeleteActionCuadernoGoodPractice(new List<Guid>() { action.Id }, DalHelper.GetConnectLocal(connect));
                            }

                            // A null or empty GoodPracticeIds leaves the action with no good
                            // practice after the delete.
                            if (br.IsSuccess && action.CuadernoAction.GoodPracticeIds != null && action.CuadernoAction.GoodPracticeIds.Count > 0)
                            {
                                InsertActionCuadernoGoodPractices(action, session);
                            }
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the good practice links of the given actions in the current domain, in its own
        /// session on the connection it is given. It returns the command's result, not the local
        /// businessResult.
        /// </summary>
        private static BusinessResult DeleteActionCuadernoGoodPractice(List<Guid> actionIds, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            DataAccessNonQueryResult result;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                const string sqlCommand =
                                    @"
                                        DELETE FROM PV.CuadernoAction_GoodPractice WHERE ActionId In (SELECT Id FROM @ActionIds) AND DomainId = @DomainId ;
                                    ";
                // @ActionIds is a table parameter, so any number of ids is handled in one
                // statement.
                using (DataAccessCommand command = session.CreateSqlCommand(sqlCommand))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    result = command.ExecuteNonQuery();
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result.BusinessResult;
        }

        /// <summary>
        /// Inserts one link row per good practice id, using the caller's session so the rows belong
        /// to the caller's work. A single command is reused for every id.
        /// </summary>
        private static void InsertActionCuadernoGoodPractices(Common.Action.Action action, DataAccessSession<SqlDataExceptionHandler<object>> session)

        {
            const string sqlCommand =
                              @"
                                        INSERT INTO PV.CuadernoAction_GoodPractice (ActionId ,GoodPracticeId ,DomainId) VALUES (@ActionId, @GoodPracticeId ,@DomainId ) ;
                                    ";

            using (DataAccessCommand command = session.CreateSqlCommand(sqlCommand))
            {
                foreach (var goodPracticeId in action.CuadernoAction.GoodPracticeIds)
                {
                    // Parameters are cleared on each pass so the same names can be added again for
                    // the next id.
                    command.ClearParams();
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", action.Id));
                    // GoodPracticeId is sent as a smallint parameter.
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@GoodPracticeId", goodPracticeId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
