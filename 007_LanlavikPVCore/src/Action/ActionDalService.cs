/*
 * Loads action records and their related details for the current domain. Two static queries test
 * which action ids exist and read each action's status id. LoadActionsWithDependencies first reads
 * unit conversions and the action headers through ActionDalLoader, then runs one detail loader per
 * requested ActionInfoLevels flag. The detail loaders fill the same Action objects in place
 * through a dictionary keyed by id. Every step opens a DataAccessSession on the caller's
 * connection and BusinessResult, and completes it only under that step's own success test. A
 * function manager is cached per instance, and fee rights are read once per filter.
 */
using Lanlavik.PV.Common.BusinessFilter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Helpers;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Action.Document;

namespace Lanlavik.PV.Core.Action
{
    public partial class ActionDalService
    {
        /// <summary>
        /// Null unless the overload constructor receives one; the DateTimeHelper property creates a
        /// default one lazily on first access.
        /// </summary>
        private IDateTimeHelper _dateTimeHelper;
        /// <summary>
        /// Cached rights manager, filled on the first GetFunctionManager call or by
        /// SetFunctionManager, then reused for the life of this instance.
        /// </summary>
        private Rights.FunctionManager _functionManager;

        public SqlDataExceptionHandlerActionSupportProdFact ASPFSqlExcHandler { get; } = new SqlDataExceptionHandlerActionSupportProdFact();
        public ActionDalService()
        {
        }

        public ActionDalService(IDateTimeHelper dateTimeHelper):this()
        {
            _dateTimeHelper = dateTimeHelper;
        }
        /// <summary>
        /// Returns the injected helper, or creates a default DateTimeHelper once and keeps it for
        /// later calls.
        /// </summary>
        private IDateTimeHelper DateTimeHelper
        {
            get
            {
                if (_dateTimeHelper == null)
                {
                    _dateTimeHelper = new DateTimeHelper();
                }
                return _dateTimeHelper;
            }
        }

        /// <summary>
        /// Static, so callers can read the sync concept of actions without creating a service
        /// instance.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.Action; }
        }

        public ActionCollection LoadedActions { get; set; }


        /// <summary>
        /// Loads the functions through ComputeRightDalService only while the field is null, so the
        /// database is read at most once per instance. If that load returns null, the next call
        /// loads again. Load errors are reported into br.
        /// </summary>
        public Rights.FunctionManager GetFunctionManager(Progiciel.Data.Connect connect, BusinessResult br)
        {
            if (_functionManager == null)
                _functionManager = ComputeRightDalService.GetFunctions(connect, br, false);
            return _functionManager;
        }

        /// <summary>
        /// Lets callers share an already loaded manager. Passing null makes the next
        /// GetFunctionManager call reload it.
        /// </summary>
        public void SetFunctionManager(Rights.FunctionManager value)
        {
            _functionManager = value;
        }

        /// <summary>
        /// Returns the subset of the given ids that exist as actions in the current domain. The ids
        /// go in as one table-valued parameter, so a single query covers any count. Because the
        /// query uses IN, a duplicated id still yields at most one row. There is no ORDER BY, so
        /// the output order is not tied to the input order.
        /// </summary>
        public static BusinessResult<List<Guid>> Exists(IEnumerable<Guid> ids, ConnectBase connect)
        {
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, result))
            {
                    string query = @"SELECT A.Id AS ActionId FROM PV.Action A WHERE A.DomainId = @DomainId AND A.Id IN (SELECT Id FROM @ActionIds);";

                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", ids));

                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            // The list is created only once the reader is obtained, so Value
                            // remains null if execution never reaches this point.
                            result.Value = new List<Guid>();
                            while (reader.Read())
                            {
                                result.Value.Add(SqlQueryService.GetGuidFromDataReader(reader, "ActionId"));
                            }
                        }
                    }

                    // Without Complete the session is disposed without being completed, which
                    // happens whenever the result carries a failure.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                
            }

            return result;
        }

        /// <summary>
        /// Maps each requested action id found in the current domain to its ActionStatusId. Ids
        /// with no matching action are simply absent from the dictionary.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, Int32>> LoadActionStatusIds(List<Guid> actionsIdGrc, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, Int32>> result = new BusinessResult<Dictionary<Guid, Int32>>();
            Dictionary<Guid, Int32> actionStatusDictionary = new Dictionary<Guid, Int32>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, result))
            {
                string query = @"SELECT PV.Action.Id, PV.Action.ActionStatusId FROM PV.Action 
                                               WHERE PV.Action.DomainId = @DomainId
                                               AND PV.Action.Id IN (SELECT id from @actionsIdGrc)";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Any parameters the new command may already hold are removed before the
                    // domain and id table parameters are added.
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@actionsIdGrc", actionsIdGrc));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            actionStatusDictionary.Add(reader.GetGuidValue("Id"), reader.GetValue<Int32>("ActionStatusId"));
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            // Assigned after the session closes whatever the outcome, so a failing call still
            // returns an empty or partial dictionary. Callers must check IsSuccess.
            result.Value = actionStatusDictionary;

            return result;
        }

        /// <summary>
        /// Builds the action collection in stages. It reads unit conversions, loads the headers,
        /// checks the early-exit cases, then runs the detail loaders chosen by infoLevels against
        /// one shared session. Returns null if conversions or headers fail. The plot and
        /// initial-plot steps replace the returned collection, while the other loaders only add
        /// data to the existing Action objects.
        /// </summary>
        public ActionCollection LoadActionsWithDependencies(List<Guid> actionIds, LoadingLevel loadingLevel, ActionInfoLevels infoLevels, ActionFilter filter, ConnectBase connect, BusinessResult br)
        {
            ActionCollection actionCollection = null;

            // filter must be non-null here. The check receives true only when the filter asks for
            // header data alone.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == PV.Common.BusinessFilter.FilterInfoLevels.FilterHeaderOnly);
            // Read before any loading; a Delete sync action later stops the method after the
            // headers.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                // Computed once from infoLevels and shared by the header load and the harvest,
                // supply and weather loaders.
                Dictionary<Guid, decimal> UnitConversions = CommonUnitRuleDalService.GetUnitConversions(ComputeUnitUsageKinds(infoLevels), session.Connection, br);
                if (!br.IsSuccess)
                {
                    // actionCollection is still null here and the session is left uncompleted.
                    return actionCollection;
                }

                List<PV.Common.Action.Action> actions = this.LoadActions(actionIds, loadingLevel, infoLevels, filter, UnitConversions, session.Connection, br);
                if (!br.IsSuccess || actions == null)
                {
                    return actionCollection;
                }
                actionCollection = new ActionCollection(actions);
                // ToDictionary throws if two loaded actions share an id. The detail loaders below
                // modify the Action objects held in this dictionary.
                Dictionary<Guid, PV.Common.Action.Action> actionDictionary = actions.ToDictionary(x => x.Id);
                // A minimal header load that finds nothing records a not-exist error against a
                // placeholder action that carries the first requested id. For example, a request
                // for [X] that returns no row gives a violation on an entity with Id X. With an
                // empty id list, that id is Guid.Empty.
                if (actionDictionary.IsEmpty() && loadingLevel == LoadingLevel.Minimal && infoLevels.HasFlag(ActionInfoLevels.Header))
                {
                    var tmp = new PV.Common.Action.Action();
                    tmp.Id = actionIds.FirstOrDefault();
                    br.EntitiesRef[tmp].Violations.Add(Data.BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorDownloadEntityNotExist");
                }


                // Stops after the headers when there are too many items, when nothing was found,
                // or when syncing a delete. The session is completed even if the not-exist
                // violation above was just added.
                if (br.HasViolations(Data.BusinessErrorKindsPV.Rule.HasTooManyItems) || actionDictionary.Count == 0 || syncAction == SyncAction.Delete)
                {
                    session.Complete();
                    return actionCollection;
                }

                //Load items
                if (infoLevels.HasFlag(ActionInfoLevels.ActionPlot))
                {
                    // The plot loader's result becomes the returned collection instead of the
                    // header-only one.
                    actionCollection = LoadActionPlots(actionDictionary, filter, (Progiciel.Data.Connect)session.Connection, br);
                }
                if (infoLevels.HasFlag(ActionInfoLevels.InterventionInitialPlot))
                {
                    // On success the initial-plot result replaces the collection, and it comes
                    // after the plot step, so it wins when both flags are set. Its violations are
                    // merged into br either way.
                    BusinessResult<Dictionary<Guid, PV.Common.Action.Action>> initialPlots = LoadInitialPlotInfo(actionDictionary, filter, (Progiciel.Data.Connect)session.Connection);
                    if (initialPlots.IsSuccess)
                    {
                        actionCollection = new ActionCollection(initialPlots.Value.Values);
                    }

                    br.Merge(initialPlots);
                }
                if (infoLevels.HasFlag(ActionInfoLevels.ActionThird))
                {
                    // These loaders return nothing; they attach their data to the actions in
                    // actionDictionary.
                    LoadActionThirds(actionDictionary, (Progiciel.Data.Connect)session.Connection, br);
                }
                if (infoLevels.HasFlag(ActionInfoLevels.ActionEquipment))
                {
                    LoadActionEquipments(actionDictionary, (Progiciel.Data.Connect)session.Connection, br);
                }
                if (infoLevels.HasFlag(ActionInfoLevels.ActionHarvest))
                {
                    LoadActionHarvests(actionDictionary, filter, UnitConversions, (Progiciel.Data.Connect)session.Connection, br);
                }
                if (infoLevels.HasFlag(ActionInfoLevels.ActionSupply))
                {
                    LoadActionSupplies(actionDictionary, filter, UnitConversions, (Progiciel.Data.Connect)session.Connection, br);
                }
                if (infoLevels.HasFlag(ActionInfoLevels.ActionWeatherMinimal))
                {
                    LoadActionWeather(actionDictionary, UnitConversions, (Progiciel.Data.Connect)session.Connection, br);
                }

                // Cuaderno
                if (infoLevels.HasFlag(ActionInfoLevels.ActionCuaderno))
                {
                    LoadCuadernoAction(actionDictionary, (Progiciel.Data.Connect)session.Connection, br);
                }

                if (infoLevels.HasFlag(ActionInfoLevels.ActionDocument))
                {
                    LoadActionDocuments(actionDictionary, (Progiciel.Data.Connect)session.Connection, br);
                }

                // Unlike the helpers, which test IsSuccess, this completes only when br has no
                // violations of any level. The collection is returned even when it does not
                // complete.
                if (!br.HasViolations())
                {
                    session.Complete();
                }
            }
            return actionCollection;
        }

        /// <summary>
        /// Always includes InterventionQuantity and adds one kind per matching flag. For example,
        /// ActionSupply plus ActionWeatherMinimal gives InterventionQuantity | InterventionSupply |
        /// InterventionWeather; with neither flag set, only InterventionQuantity is used.
        /// </summary>
        private static UnitUsageKinds ComputeUnitUsageKinds(ActionInfoLevels infoLevels)
        {
            UnitUsageKinds kinds = UnitUsageKinds.InterventionQuantity;

            if (infoLevels.HasFlag(ActionInfoLevels.ActionSupply))
            {
                kinds |= UnitUsageKinds.InterventionSupply;
            }
            if (infoLevels.HasFlag(ActionInfoLevels.ActionWeatherMinimal))
            {
                kinds |= UnitUsageKinds.InterventionWeather;
            }

            return kinds;
        }

        /// <summary>
        /// Resolves the spray volume unit, the row threshold and the fee right, then hands
        /// everything to ActionDalLoader and returns its Result. Returns null when br already holds
        /// violations on entry or when an error-level violation appears while settings are read.
        /// </summary>
        private List<Common.Action.Action> LoadActions(List<Guid> actionIds, LoadingLevel loadingLevel, ActionInfoLevels actionInfoLevels, ActionFilter actionFilter, Dictionary<Guid, decimal> unitConversions, ConnectBase connect, BusinessResult br)
        {
            List<Common.Action.Action> actions = null;
            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, br))
            {
                // Stays Guid.Empty unless spray information is requested.
                Guid drenchVolumeUnitId = Guid.Empty;

                if (!br.HasViolations())
                {
                    if (actionInfoLevels.HasFlag(ActionInfoLevels.ActionSpray))
                    {
                        drenchVolumeUnitId = UnitSettingsDalService.Load((Progiciel.Data.Connect)session.Connection, br).SprayVolumeUnitId;
                        if (br.HasViolations(BusinessViolationLevel.Error))
                        {
                            return null;
                        }
                    }

                    // A threshold of 0 is passed when the filter gives no input threshold and does
                    // not ask to respect the stored one.
                    int threshold = 0;
                    if (actionFilter.InputThreshold != null) // Load by loader
                    {
                        // The first block of a paginated load asks for Value times BlockValue plus
                        // one rows. For example, Value 3 with BlockValue 50 gives 151. Later
                        // blocks, and non-paginated loads, use Value unchanged.
                        if (actionFilter.LastLoadedId == Guid.Empty && actionFilter.LoadingType == Lanlavik.PV.Common.Loader.LoadingType.Paginated)
                        {
                            threshold = actionFilter.InputThreshold.Value * actionFilter.InputThreshold.BlockValue + 1;
                        }
                        else
                        {
                            threshold = actionFilter.InputThreshold.Value;
                        }
                    }
                    else if (actionFilter.RespectThreshold)
                    {
                       // Reads the configured threshold for the Action concept from the database.
                       threshold = ThresholdService.GetThresholdValue(ThresholdConcept.Action, (Progiciel.Data.Connect)session.Connection, br);
                        if (br.HasViolations(BusinessViolationLevel.Error))
                        {
                            return null;
                        }
                    }

                    // Computed once and written back into the filter, so later calls with the same
                    // filter skip the rights lookup. The right counts as granted when function
                    // "130" is absent or its right type is anything but None.
                    if (!actionFilter.HasFertiActionsRight.HasValue)
                    {
                        var functionManager = GetFunctionManager((Progiciel.Data.Connect)session.Connection, br);
                        actionFilter.HasFertiActionsRight = functionManager.GetFunction("130") == null || functionManager.GetFunction("130").RightType != Rights.RightTypes.None;
                    }

                    // The loader reads all of these properties, so every one must be set before
                    // Load or LoadSync is called.
                    ActionDalLoader actionDalLoader = new ActionDalLoader(session.Connection, br);
                    actionDalLoader.Filter = actionFilter;
                    actionDalLoader.InfoLevels = actionInfoLevels;
                    actionDalLoader.LoadingLevel = loadingLevel;
                    actionDalLoader.HasFertiActionsRight = actionFilter.HasFertiActionsRight.Value;
                    actionDalLoader.IdsToLoad = actionIds;
                    actionDalLoader.DrenchVolumeUnitId = drenchVolumeUnitId;
                    actionDalLoader.Threshold = threshold;
                    actionDalLoader.UnitConversions = unitConversions;
                    actionDalLoader.LanlavikDomainId = SqlQueryService.GetLanlavikDomainId();

                    // Synchronizing filters take the LoadSync path; all others use Load.
                    if (actionFilter.IsSynchronizing() == false)
                    {
                        actionDalLoader.Load();
                    }
                    else
                    {
                        actionDalLoader.LoadSync();
                    }
                    actions = actionDalLoader.Result;
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return actions;
        }

        /// <summary>
        /// Resets every action's plot collection, optionally loads the plot surface unit, then lets
        /// ActionDalLoader fill the plots. Returns the loader's result as a new collection, or an
        /// empty one for an empty dictionary.
        /// </summary>
        private static ActionCollection LoadActionPlots(Dictionary<Guid, PV.Common.Action.Action> actions, ActionFilter actionFilter, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ActionCollection result = new ActionCollection();
            PV.Common.List.Unit.Unit actionPlotSurfaceUnit = null;

            // A null result is replaced by a local one, so errors from this method then never
            // reach the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (!actions.Any())
            {
                return result;
            }

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                // The plot surface unit is loaded only when no unit conversion is wanted,
                // including when the filter is null; otherwise null is passed to the plot loader.
                // The unit load reports into its own result, which is merged into businessResult.
                if (actionFilter == null || actionFilter.UnitConversionMode == Common.List.Unit.UnitConversionMode.NoUnitConversion)
                {
                    BusinessResult plotUnitResult;
                    actionPlotSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(Common.Parcels.PlotKindSurfaceUnitType.PlotSurfaceUnit, (Progiciel.Data.Connect)session.Connection, out plotUnitResult);
                    businessResult.Merge(plotUnitResult);
                }

                // Every action starts with an empty plot collection, so actions without plot rows
                // end up with an empty collection rather than an older value or null.
                foreach (Guid actionId in actions.Keys)
                {
                    actions[actionId].ActionPlots = new ActionPlotCollection();
                }

                ActionDalLoader actionDalLoader = new ActionDalLoader(session.Connection, businessResult);
                actionDalLoader.Actions = actions;
                actionDalLoader.ActionPlotLoad(actionPlotSurfaceUnit);

                result = new ActionCollection(actionDalLoader.Result);

                // Completed without checking businessResult, unlike the header load.
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Resets and loads the supplies of every action. When that raises no violation, it also
        /// attaches batch numbers, and targets when the filter asks for diagnosis information.
        /// </summary>
        private static void LoadActionSupplies(Dictionary<Guid, PV.Common.Action.Action> actions, ActionFilter actionFilter, Dictionary<Guid, decimal> unitConversions, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (!actions.Any())
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                // Supplies are reset first so that actions without supply rows hold an empty
                // collection.
                foreach (Guid actionId in actions.Keys)
                {
                    actions[actionId].ActionSupplies = new ActionSupplyCollection();
                }

                ActionDalLoader actionDalLoader = new ActionDalLoader(session.Connection, businessResult);
                actionDalLoader.Actions = actions;
                actionDalLoader.Filter = actionFilter;
                actionDalLoader.UnitConversions = unitConversions;
                actionDalLoader.ActionSupplyLoad();

                if (!businessResult.HasViolations())
                {
                    // Targets are resolved only for a non-null filter with WithDiagnosisInfo set;
                    // batch numbers are always looked up.
                    LoadActionSupplyBatchNumbersAndTarget(actions.Values.ToList(), actionFilter != null && actionFilter.WithDiagnosisInfo,(Progiciel.Data.Connect)session.Connection, businessResult);
                }
                // The session is completed even when the supply load reported violations.
                session.Complete();
            }
        }

        /// <summary>
        /// Opens no session of its own; the document loader works directly on the given connection
        /// and result.
        /// </summary>
        private static void LoadActionDocuments(Dictionary<Guid, PV.Common.Action.Action> actions, Progiciel.Data.Connect connect, BusinessResult br)
        {
            ActionDocumentDalLoader.Load(actions, connect, br);
        }

        /// <summary>
        /// Collects one (action, supply) row per supply into a table parameter and optionally
        /// resolves each supply's target key along the way. One query then fetches the batch number
        /// ids, which are grouped per pair and assigned back to the matching supplies.
        /// </summary>
        private static void LoadActionSupplyBatchNumbersAndTarget(List<PV.Common.Action.Action> actions, bool needLoadTarget, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (!actions.Any())
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {

                // Rows match the table parameter on action, supply and domain, and must also have
                // a SupplyBatchNumber row. ORDER BY SBN.Code keeps each pair's list in code order.
                string queryForActionSupplyBatchNumberIds = @"SELECT ASSBN.ActionId, ASSBN.SupplyId, ASSBN.SupplyBatchNumberId
                                                                  FROM PV.ActionSupply_SupplyBatchNumber ASSBN
                                                                  INNER JOIN @actionSupplyTable AST ON ASSBN.ActionId = AST.ActionId AND ASSBN.SupplyId = AST.SupplyId AND ASSBN.DomainId = AST.DomainId
                                                                  INNER JOIN PV.SupplyBatchNumber SBN ON ASSBN.SupplyId = SBN.SupplyId AND ASSBN.SupplyBatchNumberId = SBN.Id AND ASSBN.DomainId = SBN.DomainId
                                                                  ORDER BY SBN.Code ; ";

                using (var actionSupplyTable = ActionSupplySupplyBatchNumberTable.Create())
                {
                    // The same transaction id and current domain id are stamped on every row
                    // inserted into the table parameter.
                    Guid transactionId = Guid.NewGuid();
                    int transactionDomainId = SqlQueryService.GetCurrentDomainId();
                    bool isAllCrops = false;
                    bool isAllTargets = false;

                    foreach (PV.Common.Action.Action action in actions)
                    {
                        foreach (ActionSupply actionSupply in action.ActionSupplies)
                        {
                            if (needLoadTarget)
                            {
                                // The flags are reset for each supply, so one supply's result
                                // cannot carry over to the next.
                                isAllCrops = false;
                                isAllTargets = false;
                                // A missing target or treatment kind is stored as Guid.Empty in
                                // the lookup key.
                                Guid targetGuid = actionSupply.TargetId ?? Guid.Empty;
                                Guid treatmentKindId = actionSupply.TreatmentKindId ?? Guid.Empty;
                                Guid cropId = Guid.Empty;
                                Guid phytoId = Guid.Empty;


                                // Receives isAllCrops, isAllTargets and cropId by ref and uses the
                                // outer connection rather than the session's.
                                GetActionSupplyTargetId(action.Id, targetGuid, actionSupply.ProdFactId, ref isAllCrops, ref isAllTargets, ref cropId, connect);

                                // The supply's ProdFactId becomes PhytoId only when a crop was
                                // found or all crops apply; otherwise PhytoId stays Guid.Empty.
                                if (cropId != Guid.Empty || isAllCrops)
                                {
                                    phytoId = actionSupply.ProdFactId;
                                }

                                actionSupply.ActionSupplyTargetId = EntityKey.Create(new LookupActionSupplyTarget { PhytoId = phytoId, CropId = cropId, TargetId = targetGuid, TreatmentKindId = treatmentKindId, IsAllCrops = isAllCrops, IsAllTargets = isAllTargets });
                            }
                            // ProdFactId fills the supply column, which is also the second half of
                            // the key used when results are assigned back.
                            ActionSupplySupplyBatchNumberTable.Insert(actionSupplyTable, transactionDomainId, action.Id, actionSupply.ProdFactId, transactionId);
                        }
                    }

                    // The query is skipped when no action has any supply.
                    if (actionSupplyTable.Rows.Count > 0)
                    {
                        using (DataAccessCommand command = session.CreateSqlCommand(queryForActionSupplyBatchNumberIds))
                        {
                            command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionSupplyTable", "PV.ActionSupplySupplyBatchNumberTableType", actionSupplyTable));

                            // Tuple keys compare by value, so each (action, supply) pair gathers
                            // all of its batch number ids into one list.
                            Dictionary<Tuple<Guid, Guid>, List<Guid>> actionSupplyBatchNumberIds = new Dictionary<Tuple<Guid, Guid>, List<Guid>>();

                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    Guid actionId = SqlQueryService.GetGuidFromDataReader(reader, "ActionId");
                                    Guid supplyId = SqlQueryService.GetGuidFromDataReader(reader, "SupplyId");
                                    Tuple<Guid, Guid> key = new Tuple<Guid, Guid>(actionId, supplyId);

                                    if (!actionSupplyBatchNumberIds.ContainsKey(key))
                                    {
                                        actionSupplyBatchNumberIds.Add(key, new List<Guid>());
                                    }

                                    actionSupplyBatchNumberIds[key].Add(SqlQueryService.GetGuidFromDataReader(reader, "SupplyBatchNumberId"));
                                }
                            }

                            // Supplies with no matching rows keep whatever
                            // ActionSupplyBatchNumberIds they already had.
                            if (actionSupplyBatchNumberIds.Any())
                            {
                                foreach (PV.Common.Action.Action action in actions)
                                {
                                    foreach (ActionSupply actionSupply in action.ActionSupplies)
                                    {
                                        Tuple<Guid, Guid> actionSupplyBatchNumberKey = new Tuple<Guid, Guid>(action.Id, actionSupply.ProdFactId);
                                        if (actionSupplyBatchNumberIds.ContainsKey(actionSupplyBatchNumberKey))
                                        {
                                            // The grouped list itself is assigned, so a repeated
                                            // (action, supply) pair would share one list instance.
                                            actionSupply.ActionSupplyBatchNumberIds = actionSupplyBatchNumberIds[actionSupplyBatchNumberKey];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }

            }
        }

        /// <summary>
        /// Returns the weather unit conversions and a speed unit id through out parameters. If the
        /// conversion load fails, speedUnitId is Guid.Empty.
        /// </summary>
        private static void GetUnitRuleForWeatherSpeedConversion(out Dictionary<Guid, decimal> unitConversions, out Guid speedUnitId, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.InterventionWeather, connect, businessResult);
            if (businessResult.IsSuccess)
            {
                // Uses a freshly created FunctionManager, not the instance cached in this service.
                var solutionUnitSystemKind = Lanlavik.PV.Common.Right.FunctionManagerServerHelper.GetSolutionUnitSystemKind(new Rights.FunctionManager(), businessResult);
                // An imperial unit system selects the first fixed id; any other system selects the
                // second.
                speedUnitId = new Guid(solutionUnitSystemKind == Common.UnitSystemKind.Imperial ? "AA107A80-F69E-4A87-8F37-943224F31DB2" : "F442700B-0E12-40A7-84CB-BC2EA4D2E6CC");
            }
            else
            {
                speedUnitId = Guid.Empty;
            }
        }

        /// <summary>
        /// Loads weather through ActionDalLoader, then gives every action still lacking weather an
        /// empty weather object.
        /// </summary>
        private static void LoadActionWeather(Dictionary<Guid, PV.Common.Action.Action> actions, Dictionary<Guid, decimal> unitConversions, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (!actions.Any())
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                ActionDalLoader actionDalLoader = new ActionDalLoader(session.Connection, businessResult);
                actionDalLoader.Actions = actions;
                actionDalLoader.UnitConversions = unitConversions;
                actionDalLoader.ActionWeatherLoad();

                // Completed unconditionally, before the placeholders below are added in memory.
                session.Complete();
            }

            //Add empty weather if actionWeather doesn't exist
            foreach (var actionWithEmptyWeather in actions.Values.Where(item => item.ActionWeather == null))
            {
                // Each placeholder gets a new random id, so its id differs from one load to the
                // next.
                actionWithEmptyWeather.ActionWeather = new ActionWeather();
                actionWithEmptyWeather.ActionWeather.Id = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Fills cuaderno data through CuadernoActionDalLoader for a null-safe, non-empty
        /// dictionary, then ensures each action has a cuaderno object.
        /// </summary>
        private static void LoadCuadernoAction(Dictionary<Guid, PV.Common.Action.Action> actions, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            if (actions == null || actions.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                Cuaderno.CuadernoActionDalLoader cuadernoActionDalLoader = new Cuaderno.CuadernoActionDalLoader(session.Connection, businessResult);
                cuadernoActionDalLoader.Load(actions);

                // Completed without checking businessResult.
                session.Complete();
            }

            //add empty CuadernoAction if CuadernoAction doesn't exist
            foreach (var actionWithEmptyCuadernoAction in actions.Values.Where(item => item.CuadernoAction == null))
            {
                // Unlike the weather placeholder, this empty object is given no id.
                actionWithEmptyCuadernoAction.CuadernoAction = new PV.Common.Action.Cuaderno.CuadernoAction();
            }
        }
    }
}
