/*
 * Writes new actions and their child records to the PV schema. For each kind of record (actions,
 * plots, weather, equipment, thirds, supplies), a method copies in-memory objects into a typed
 * DataTable, sends it as a table-valued parameter to a single INSERT ... SELECT, and reports
 * errors in a BusinessResult. Each method opens its own DataAccessSession on the given Connect and
 * calls Complete only while that result is still successful. Drench volume and worked surface are
 * converted to reference units when no filter is given or the filter asks for Reference mode. Rows
 * are sorted by ActionId so that support order can be renumbered per action. InsertActionSupplies
 * chains on to batch numbers and support supplies once the supply rows are written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Service de service
    /// </summary>
    public partial class ActionDalService
    {
        #region Methods

        #region Private

        /// <summary>
        /// Sends a telemetry event holding the whole action serialized to JSON, plus the info
        /// levels. It does so only when ASPFSqlExcHandler has flagged an unexisting support id; a
        /// null action sends nothing.
        /// </summary>
        private void SendUnexistingSupportIdErrorTrace(Lanlavik.PV.Common.Action.Action action, ActionInfoLevels infoLevels)
        {
            if (ASPFSqlExcHandler.HasUnexistingSupportIdError && action != null)
            {
                Diagnostics.Tracing.TraceEventParameters eventParameters = new Lanlavik.Diagnostics.Tracing.TraceEventParameters();

                eventParameters.SetProperty("Action", Newtonsoft.Json.JsonConvert.SerializeObject(action));
                eventParameters.SetProperty("ActionInfoLevels", infoLevels.ToString());
                Diagnostics.Trace.TrackEvent("UnexistingSupportIdError", eventParameters);
            }
        }

        /// <summary>
        /// Insérer des actions
        /// </summary>
        /// <param name="actions"> Liste des actions à inserer</param>
        /// <param name="actionFilter"></param>
        /// <param name="unitConversions"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private BusinessResult InsertActions(ActionCollection actions, ActionFilter actionFilter, Dictionary<Guid, decimal> unitConversions, Connect connect)
        {
            // Collects errors from the session, the unit settings load and the violation analysis;
            // its IsSuccess gates both the insert and the Complete call.
            var returnedBR = new BusinessResult();

            // The session receives returnedBR, so errors raised through it are recorded in the
            // same result that is returned.
            using (var acs = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, returnedBR))
            {
                // The reference unit for drench volume conversion is the unit settings'
                // SprayVolumeUnitId, kept in referenceWindSpeedUnit. If the load fails, returnedBR
                // is no longer successful and no action row is sent.
                Guid referenceWindSpeedUnit = UnitSettingsDalService.Load(acs.Connection as Connect, returnedBR).SprayVolumeUnitId;

                if (returnedBR.IsSuccess)
                {
                    // The INSERT and SELECT column lists must stay in the same order. Their source
                    // is the PV.ActionTableType table parameter built below.
                    string insertActionText = @"
INSERT INTO PV.Action (Id, FarmGroupId, ActionStatusId, MotivationId, EfficiencyId, HarvestYearId, 
    OperationId, StartingDate, EndingDate, Duration, MotivationComment, DrenchVolume, BurryingModeId, BurryingDelayId, 
    Comment, DomainId, IsVisible, AdviceId, StartTime, FinishTime, IsBellatroPreco, LastModificationUTCDate, AgronomistThirdId, AgronomicJustification, ActionOriginId,
    LastUserModificationUTCDate, LastUserModificationUserId, IsDiagPhytoExcluded, DiagPhytoExcludedDate, DiagPhytoExcludedUserId
)
SELECT Id, FarmGroupId, ActionStatusId, MotivationId, EfficiencyId, HarvestYearId, 
    OperationId, StartingDate, EndingDate, Duration, MotivationComment, DrenchVolume, BurryingModeId, BurryingDelayId, 
    Comment, DomainId, IsVisible, AdviceId, StartTime, FinishTime, IsBellatroPreco, LastModificationUTCDate, AgronomistThirdId, AgronomicJustification, ActionOriginId,
    LastUserModificationUTCDate, LastUserModificationUserId, IsDiagPhytoExcluded, DiagPhytoExcludedDate, DiagPhytoExcludedUserId
FROM @actionsTable
";
                    using (var dt = ActionTable.Create())
                    {
                        // Conversion applies when the filter is null or in Reference mode. Any
                        // other mode stores DrenchVolume exactly as supplied.
                        bool isReferenceUnit = actionFilter == null || actionFilter.UnitConversionMode == UnitConversionMode.Reference;

                        foreach (var action in actions)
                        {
                            ActionTableData actionData = new ActionTableData();

                            actionData.Id = action.Id;
                            // DomainId comes from the current domain of the query service, not
                            // from the action.
                            actionData.DomainId = SqlQueryService.GetCurrentDomainId();
                            actionData.ActionStatusId = action.ActionDescription.ActionStatusId;
                            actionData.HarvestYearId = action.ActionDescription.HarvestYearId;
                            actionData.OperationId = action.ActionDescription.OperationId;
                            actionData.StartingDate = action.ActionDescription.StartingDate;
                            actionData.Duration = action.ActionDescription.Duration;
                            actionData.FarmGroupId = action.ActionDescription.FarmGroupId;
                            actionData.MotivationComment = action.ActionDescription.MotivationComment;
                            actionData.Comment = action.ActionDescription.Comment;
                            actionData.IsVisible = action.ActionDescription.IsVisible;
                            actionData.EndingDate = action.ActionDescription.EndingDate;
                            actionData.MotivationId = action.ActionDescription.MotivationId;
                            actionData.AdviceId = action.ActionDescription.AdviceId;
                            actionData.StartTime = action.ActionDescription.StartTime;
                            actionData.FinishTime = action.ActionDescription.FinishTime;
                            actionData.EfficiencyId = action.ActionDescription.EfficiencyId;
                            actionData.IsBellatroPreco = action.ActionDescription.IsBellatroPreco;

                            // In reference mode, the conversion uses unitConversions and the spray
                            // volume unit, and its result is unwrapped with .Value. A value is
                            // therefore expected for each action's drench volume.
                            actionData.DrenchVolume = isReferenceUnit
                                      ? CommonUnitRuleDalService.ConvertToReferenceUnit(referenceWindSpeedUnit, action.ActionDescription.DrenchVolume, unitConversions).Value
                                      : action.ActionDescription.DrenchVolume;

                            actionData.BurryingModeId = action.ActionDescription.BurryingModeId;
                            actionData.BurryingDelayId = action.ActionDescription.BurryingDelayId;
                            // The modification timestamp is stamped here from the helper's current
                            // UTC time. The user modification fields below keep the action's own
                            // values.
                            actionData.LastModificationUTCDate = DateTimeHelper.GetDateTimeUTCNow();
                            actionData.AgronomistThirdId = action.ActionDescription.AgronomistThirdId;
                            actionData.AgronomicJustification = action.ActionDescription.AgronomicJustification;
                            actionData.LastUserModificationUserId = action.ActionDescription.LastUserModificationUserId;
                            actionData.LastUserModificationUTCDate = action.ActionDescription.LastUserModificationUTCDate;

                            // When the origin is None, ActionOriginId keeps the data object's
                            // default. Otherwise the enum's integer value is stored.
                            if (action.ActionDescription.LastUserModificationOrigin != ActionOrigins.None)
                            {
                                actionData.ActionOriginId = (int)action.ActionDescription.LastUserModificationOrigin;
                            }

                            // The boolean is stored as a short: 1 when excluded, 0 otherwise.
                            actionData.IsDiagPhytoExcluded = (short)(action.ActionDescription.IsDiagPhytoExcluded ? 1 : 0);
                            actionData.DiagPhytoExcludedDate = action.ActionDescription.DiagPhytoExcludedDate;
                            actionData.DiagPhytoExcludedUserId = action.ActionDescription.DiagPhytoExcludedUserId;

                            // Rows are only appended to the in-memory table here. Nothing reaches
                            // the database until the single command below runs, so an empty
                            // collection sends an empty table parameter.
                            ActionTable.Insert(dt, actionData);
                        }


                        using (DataAccessCommand command = acs.CreateSqlCommand(insertActionText))
                        {
                            command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionsTable", "PV.ActionTableType", dt));

                            // Attaches the sync context for ActionDalService.SyncConcept to the
                            // command before it executes.
                            SyncSqlQueryService.UseContextInQuery(ActionDalService.SyncConcept, command);

                            using (DataAccessNonQueryResult result = command.ExecuteNonQuery())
                            {
                                // Constraint violations reported by the command are mapped back
                                // onto the actions and recorded in returnedBR. This can make it
                                // unsuccessful and skip Complete below.
                                new SqlDataExceptionHandlerAction().Analyze(result.Violations, actions, returnedBR);
                            }
                        }
                    }
                }

                // Complete is reached only when the settings load, the insert and the violation
                // analysis all left returnedBR successful. Otherwise the session is disposed
                // without it.
                if (returnedBR.IsSuccess)
                {
                    acs.Complete();
                }
            }

            return returnedBR;
        }

        /// <summary>
        /// Insérer les parcelles des prestations
        /// </summary>
        /// <param name="actionPlots">Liste des parcelles des prestations</param>
        /// <param name="actionFilter">Le filtre sur les actions</param>
        /// <param name="connect"></param>
        /// <returns>Business résult</returns>
        private static BusinessResult InsertActionSupports(List<ActionPlot> actionPlots, ActionFilter actionFilter, Connect connect)
        {
            BusinessResult returnedBR = new BusinessResult();
            const string insertActionSupportText = @"
            INSERT INTO PV.ActionSupport(ActionId, SupportId, DomainId, SPEKindId, ZNTKindId, GrowthStageId, WorkedSurface,
                SupportOrder, Comment, RecognitionId, GuidanceId, PhenologicalStageId)
            SELECT ActionId, SupportId, DomainId, SPEKindId, ZNTKindId, GrowthStageId, WorkedSurface,
                SupportOrder, Comment,RecognitionId,GuidanceId, PhenologicalStageId
            FROM @actionSupportsTable";

            // Sorting by ActionId keeps each action's plots together, which
            // FillActionSupportDataTable needs in order to restart its counter per action. A new
            // list is assigned to the parameter, so the caller's list keeps its order.
            actionPlots = actionPlots.OrderBy(ap => ap.ActionId).ToList();

            using (DataAccessSession<SqlDataExceptionHandler<object>> acs =
                new DataAccessSession<SqlDataExceptionHandler<object>>(connect, returnedBR))
            {
                // The ratio is 1 unless reference conversion applies. A failed unit load is merged
                // into returnedBR, and the insert is then skipped.
                decimal workedSurfaceDisplayUnitRatio = ComputeSurfaceUnitRatio(actionFilter, connect, returnedBR);

                if (returnedBR.IsSuccess)
                {
                    using (DataTable dt = ActionSupportsTable.Create())
                    {
                        // allData is true here, so worked surface, order, comment, guidance and
                        // stage fields are filled as well as the keys.
                        FillActionSupportDataTable(dt, actionPlots, workedSurfaceDisplayUnitRatio, true);


                        #region insert end

                        using (DataAccessCommand command = acs.CreateSqlCommand(insertActionSupportText))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionSupportsTable",
                                "PV.ActionSupportTableType", dt));

                            SyncSqlQueryService.UseContextInQuery(ActionDalService.SyncConcept, command);

                            using (DataAccessNonQueryResult result = command.ExecuteNonQuery())
                            {
                                // Violations are matched against the sorted plot list, the same
                                // list that built the table rows.
                                new SqlDataExceptionHandlerActionPlot().Analyze(result.Violations, actionPlots, returnedBR);
                            }
                        }

                        #endregion
                    }
                }

                if (returnedBR.IsSuccess)
                {
                    acs.Complete();
                }
            }
            return returnedBR;
        }

        /// <summary>
        /// Calcul le ratio appliqué au parcelles en fonction de l'unité de surface d'affichage choisie pour la conversion (coef=1 si pas de conversion)
        /// </summary>
        /// <param name="actionFilter">L'actionFilter</param>
        /// <param name="connect">La connexion</param>
        /// <param name="returnedBR">Le BR de retour</param>
        /// <returns>Un décimal représentant le coefficient</returns>
        private static decimal ComputeSurfaceUnitRatio(FilterBase actionFilter, Connect connect, BusinessResult returnedBR)
        {
            // Starting at 1 means that a non-reference mode, or a missing HA unit, leaves worked
            // surfaces unchanged.
            decimal ratio = 1;

            if (actionFilter == null || actionFilter.UnitConversionMode == UnitConversionMode.Reference)
            {
                BusinessResult returnedBRUnitSurface;
                // Loads the unit for the HA plot kind. Its Conversion becomes the multiplier
                // applied to each plot's WorkedSurface.
                Unit unitSurface = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.HA, connect, out returnedBRUnitSurface);

                if (unitSurface != null)
                {
                    ratio = unitSurface.Conversion;
                }
                // The unit load's result is merged even when a unit was found, so its messages
                // always reach the caller's BusinessResult.
                returnedBR.Merge(returnedBRUnitSurface);
            }
            return ratio;
        }

        /// <summary>
        /// Appends one row per non-null plot, assuming plots are already grouped by ActionId. The
        /// counter restarts at 0 for each new ActionId and advances on every non-null plot, even
        /// one with an explicit SupportOrder. Example: plots of action A with orders 5, null, null
        /// are stored as 5, 1, 2, and the first plot of action B starts again at 0.
        /// </summary>
        private static void FillActionSupportDataTable(DataTable actionSupportsTable, List<ActionPlot> actionPlots, decimal ratio, bool allData)
        {
            // Guid.Empty with the counter at 0 gives the first plot the order 0, whether or not it
            // triggers a reset.
            Guid precActionId = Guid.Empty;
            int currentOrder = 0;

            foreach (var actionPlot in actionPlots)
            {
                // Null entries are skipped and do not advance the order counter.
                if (actionPlot != null)
                {
                    ActionSupportsData actionPlotData = new ActionSupportsData();

                    if (!GuidHelper.IsEqual(actionPlot.ActionId, precActionId))
                    {
                        currentOrder = 0;
                        precActionId = actionPlot.ActionId;
                    }

                    actionPlotData.ActionId = actionPlot.ActionId;
                    actionPlotData.SupportId = actionPlot.SupportId;
                    actionPlotData.DomainId = SqlQueryService.GetCurrentDomainId();
                    actionPlotData.Id = actionPlot.ActionSupportId;

                    // When allData is false, only the action, support, domain and id columns are
                    // set. The other columns keep the data object's defaults.
                    if (allData)
                    {
                        // Example: with a ratio of 0.01, a WorkedSurface of 250 is stored as 2.5.
                        // With ratio 1 it is stored unchanged.
                        actionPlotData.WorkedSurface = actionPlot.WorkedSurface * ratio;
                        actionPlotData.SupportOrder = actionPlot.SupportOrder != null ? actionPlot.SupportOrder.Value : currentOrder;
                        actionPlotData.Comment = actionPlot.Comment;
                        actionPlotData.GuidanceId = actionPlot.GuidanceId;
                        actionPlotData.GrowthStageId = actionPlot.GrowthStageId;
                        actionPlotData.SPEKindId = actionPlot.SPEKindId;
                        actionPlotData.ZNTKindId = actionPlot.ZNTKindId;
                        actionPlotData.PhenologicalStageId = actionPlot.PhenologicalStageId;
                    }

                    currentOrder++;

                    ActionSupportsTable.Insert(actionSupportsTable, actionPlotData);
                }
            }
        }

        /// <summary>
        /// Inserts one weather row per action, with wind speed converted to the unit returned by
        /// GetUnitRuleForWeatherSpeedConversion.
        /// </summary>
        private static BusinessResult InsertActionWeathers(IEnumerable<Lanlavik.PV.Common.Action.Action> actions, Connect connect)
        {
            BusinessResult returnedBR = new BusinessResult();
            Dictionary<Guid, decimal> conversions = null;
            Guid referenceWindSpeedUnit;

            // Fills conversions and referenceWindSpeedUnit before the session opens. It receives
            // returnedBR, so any error it records is in the same result that gates Complete below.
            GetUnitRuleForWeatherSpeedConversion(out conversions, out referenceWindSpeedUnit, connect, returnedBR);

            using (var acs = new DataAccessSession<SqlDataExceptionHandlerActionWeather>(connect, returnedBR))
            {
                const string insertActionWeatherText = @"
                    INSERT INTO PV.ActionWeather (ActionId, DomainId, Hygrometry, WeatherId, Temperature, ThreeDaysPrecipitation, WeatherKindId, WindDirection,
                        WindSpeed)
                    SELECT ActionId, DomainId, Hygrometry, WeatherId, Temperature, ThreeDaysPrecipitation, WeatherKindId, WindDirection, WindSpeed
                    FROM @actionWeathersTable";

                using (var dt = ActionWeathersTable.Create())
                {
                    foreach (var action in actions)
                    {
                        ActionWeathersData actionWeatherData = new ActionWeathersData();

                        actionWeatherData.DomainId = SqlQueryService.GetCurrentDomainId();
                        // A row is built for every action and ActionWeather is read directly, so
                        // each action needs a weather object here.
                        actionWeatherData.ActionId = action.Id;
                        actionWeatherData.Hygrometry = action.ActionWeather.Hygrometry;
                        actionWeatherData.WeatherId = action.ActionWeather.Id;
                        actionWeatherData.Temperature = action.ActionWeather.Temperature;
                        actionWeatherData.ThreeDaysPrecipitation = action.ActionWeather.ThreeDaysPrecipitation;
                        actionWeatherData.WeatherKindId = action.ActionWeather.WeatherKindId;
                        actionWeatherData.WindDirection = action.ActionWeather.WindDirection;
                        // Wind speed is converted on every row, whatever any conversion mode,
                        // because this method takes no filter.
                        actionWeatherData.WindSpeed = CommonUnitRuleDalService.ConvertToReferenceUnit(referenceWindSpeedUnit,
                            action.ActionWeather.WindSpeed, conversions);

                        ActionWeathersTable.Insert(dt, actionWeatherData);
                    }

                    using (DataAccessCommand command = acs.CreateSqlCommand(insertActionWeatherText))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionWeathersTable",
                            "PV.ActionWeatherTableType", dt));

                        command.ExecuteNonQuery();
                    }
                }

                if (returnedBR.IsSuccess)
                {
                    acs.Complete();
                }
            }
            return returnedBR;
        }

        /// <summary>
        /// Enregistrer les pulvérisateurs des prestations
        /// </summary>
        /// <param name="actionEquipments">Liste des pulvérisateurs des prestations</param>
        /// <param name="connect"></param>
        /// <returns>Business résult</returns>
        private BusinessResult InsertActionSupportEquipments(List<ActionEquipment> actionEquipments, Connect connect)
        {
            // A null list is rejected by CheckNullParameter before any work is done. An empty list
            // returns a successful result without opening a session.
            ParameterHelper.CheckNullParameter(actionEquipments, "actionEquipments");
            int currentOrder = 0;
            BusinessResult returnedBR = new BusinessResult();
            // Ordering by ActionId groups equipment of the same action, so the order counter below
            // restarts once per action.
            actionEquipments = actionEquipments.OrderBy(x => x.ActionId).ToList();
            Guid actionId = Guid.Empty;

            if (EnumerableHelper.IsNotNullOrEmpty(actionEquipments))
            {
                const string insertActionEquipmentText = @"
                    INSERT INTO PV.ActionSupport_Equipment (ActionId, SupportId, EquipmentId, DomainId, Duration, SupportOrder)
                    SELECT ActionId, SupportId, EquipmentId, DomainId, Duration, SupportOrder
                    FROM @actionEquipmentsTable
                    ";

                using (var dt = ActionEquipmentsTable.Create())
                {
                    // Only the entries selected by GetRecordableActionProdFacts are written.
                    // Several entries with the same ActionId share one counter, so numbering
                    // continues across them.
                    foreach (ActionEquipment actionEquipment in GetRecordableActionProdFacts<ActionEquipment, ActionSupportEquipment>(actionEquipments))
                    {
                        if (!GuidHelper.IsEqual(actionId, actionEquipment.ActionId))
                        {
                            currentOrder = 0;
                            actionId = actionEquipment.ActionId;
                        }
                        // Supports whose ProdFactId is null or empty produce no row and do not
                        // advance the counter.
                        foreach (var actionSupportEquipment in actionEquipment.ActionSupportProdFacts.Where(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId)))
                        {
                            ActionEquipmentsData actionEquipmentData = new ActionEquipmentsData();
                            actionEquipmentData.DomainId = SqlQueryService.GetCurrentDomainId();
                            actionEquipmentData.ActionId = actionEquipment.ActionId;
                            actionEquipmentData.SupportId = actionSupportEquipment.SupportId;
                            actionEquipmentData.EquipmentId = actionSupportEquipment.ProdFactId;
                            // The support item's Quantity is stored in the Duration column.
                            actionEquipmentData.Duration = actionSupportEquipment.Quantity;
                            // An explicit SupportOrder wins, but currentOrder still advances.
                            // Example: orders null, 3, null give rows with 0, 3, 2.
                            actionEquipmentData.SupportOrder = actionSupportEquipment.SupportOrder.HasValue ? actionSupportEquipment.SupportOrder.Value : currentOrder;
                            currentOrder++;
                            ActionEquipmentsTable.Insert(dt, actionEquipmentData);
                        }
                    }

                    // The session is opened only when at least one row was built. A list with no
                    // recordable equipment therefore never reaches the database.
                    if (dt.Rows.Count > 0)
                    {
                        using (var acs = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, returnedBR))
                        {
                            using (DataAccessCommand command = acs.CreateSqlCommand(insertActionEquipmentText))
                            {
                                command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionEquipmentsTable",
                                    "PV.ActionSupport_EquipmentTableType", dt));

                                using (DataAccessNonQueryResult result = command.ExecuteNonQuery())
                                {
                                    // ActionSupportProdFact en double
                                    IEnumerable<ActionSupportProdFact> actionSupportEquipments = GetRecordableActionSupportProdFacts<ActionEquipment, ActionSupportEquipment>(actionEquipments);

                                    // Violations are matched against the recordable support items
                                    // of all equipment entries, recomputed from the sorted list,
                                    // and recorded in returnedBR. This is the handler whose flag
                                    // SendUnexistingSupportIdErrorTrace reads.
                                    ASPFSqlExcHandler.Analyze(result.Violations, actionSupportEquipments.ToList(), returnedBR);
                                }
                            }
                            // The equipment rows are completed only when the violation analysis
                            // left returnedBR successful.
                            if (returnedBR.IsSuccess) { acs.Complete(); }
                        }
                    }
                }
            }
            return returnedBR;
        }

        /// <summary>
        /// Enregistrer les tiers des prestations
        /// </summary>
        /// <param name="actionThirds">Liste des tiers des prestations</param>
        /// <param name="connect"></param>
        /// <returns>Business résult</returns>
        private BusinessResult InsertActionSupportThirds(List<ActionThird> actionThirds, Connect connect)
        {
            // A null list is rejected as in the equipment insert. An empty list skips the block
            // below and returns a successful result.
            ParameterHelper.CheckNullParameter(actionThirds, "actionThirds");

            BusinessResult returnedBR = new BusinessResult();
            Guid actionId = Guid.Empty;
            // Sorting groups thirds by ActionId so that currentOrder restarts once per action.
            actionThirds = actionThirds.OrderBy(x => x.ActionId).ToList();
            int currentOrder = 0;

            if (actionThirds.Count > 0)
            {
                const string insertActionSupportThirdText = @"
                INSERT INTO PV.ActionSupport_Third (ActionId, SupportId, ThirdId, DomainId, Duration, SupportOrder, Quantity)
                SELECT ActionId, SupportId, ThirdId, DomainId, Duration, SupportOrder, PieceWorkQuantity
                FROM @actionSupportThirdsTable
                ";

                // Unlike the equipment insert, the session opens before rows are built. It is
                // created even when no row turns out to be recordable.
                using (var acs = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, returnedBR))
                {
                    using (var dt = ActionSupportThirdsTable.Create())
                    {
                        foreach (ActionThird actionThird in GetRecordableActionProdFacts<ActionThird, ActionSupportThird>(actionThirds))
                        {
                            if (!GuidHelper.IsEqual(actionId, actionThird.ActionId))
                            {
                                currentOrder = 0;
                                actionId = actionThird.ActionId;
                            }
                            // Support items of this one third are filtered by
                            // GetRecordableActionSupportProdFacts. The counter runs over all of
                            // them within the current ActionId.
                            foreach (ActionSupportThird actionSupportThird in GetRecordableActionSupportProdFacts(actionThird.ActionSupportProdFacts))
                            {
                                ActionSupportThirdsData actionSupportThirdData = new ActionSupportThirdsData();
                                actionSupportThirdData.DomainId = SqlQueryService.GetCurrentDomainId();
                                actionSupportThirdData.ActionId = actionThird.ActionId;
                                actionSupportThirdData.SupportId = actionSupportThird.SupportId;
                                actionSupportThirdData.ThirdId = actionSupportThird.ProdFactId;
                                // Quantity feeds Duration, while PieceWorkQuantity goes into the
                                // table type column that the INSERT copies into
                                // ActionSupport_Third.Quantity.
                                actionSupportThirdData.Duration = actionSupportThird.Quantity;
                                actionSupportThirdData.PieceWorkQuantity = actionSupportThird.PieceWorkQuantity;
                                // Example: for one action with Order values 2 and null, the rows
                                // get 2 and 1, because the counter already advanced past the first
                                // row.
                                actionSupportThirdData.SupportOrder = actionSupportThird.Order.HasValue ? actionSupportThird.Order.Value : currentOrder;
                                ActionSupportThirdsTable.Insert(dt, actionSupportThirdData);
                                currentOrder++;
                            }
                        }

                        if (dt.Rows.Count > 0)
                        {
                            using (var command = acs.CreateSqlCommand(insertActionSupportThirdText))
                            {
                                command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionSupportThirdsTable",
                                    "PV.ActionSupport_ThirdTableType", dt));

                                using (DataAccessNonQueryResult result = command.ExecuteNonQuery())
                                {
                                    // ActionSupportProdFact en double
                                    IEnumerable<ActionSupportProdFact> actionSupportThirds = GetRecordableActionSupportProdFacts<ActionThird, ActionSupportThird>(actionThirds);

                                    // Violations are matched against the recordable support items
                                    // of every third in the sorted list, and the outcome is
                                    // written into returnedBR.
                                    ASPFSqlExcHandler.Analyze(result.Violations, actionSupportThirds.ToList(), returnedBR);
                                }
                            }
                        }
                    }
                    // Complete runs whenever returnedBR is still successful, including when no row
                    // was built and no command ran.
                    if (returnedBR.IsSuccess) { acs.Complete(); }
                }
            }
            return returnedBR;
        }

        /// <summary>
        /// Enregistrer les fournitures des prestations
        /// </summary>
        /// <param name="actionSupplies">Liste des fournitures des prestations</param>
        /// <param name="actionFilter"></param>
        /// <param name="unitConversions"></param>
        /// <param name="connect"></param>
        /// <returns>Business résult</returns>
        private BusinessResult InsertActionSupplies(List<ActionSupply> actionSupplies, ActionFilter actionFilter, Dictionary<Guid, decimal> unitConversions, Connect connect)
        {
            // A null list is rejected before any filtering.
            ParameterHelper.CheckNullParameter(actionSupplies, "actionSupplies");
            BusinessResult returnedBR = new BusinessResult();

            //filtrage sur les actions sans fournitures pour ne pas enregistrer un actionSupply avec SupplyId et TreatmentKindId a null
            actionSupplies = actionSupplies.Except(actionSupplies.Where(item => GuidHelper.IsNullOrEmpty(item.ProdFactId))).ToList();

            // Except returns distinct elements, so it drops supplies with a null or empty
            // ProdFactId and also merges entries that compare equal. If nothing remains, the
            // method returns a successful result without touching the database.
            if (EnumerableHelper.IsEmpty(actionSupplies))
                return returnedBR;

            // The column lists of the INSERT and SELECT must stay aligned with each other and with
            // PV.ActionSupplyTableType.
            const string insertActionSuppliesText = @"
                INSERT INTO PV.ActionSupply (ActionId, SupplyId, TargetId, TreatmentKindId, Pmg, Comment, DomainId, FertilizerApplicationMethodId, R10Waste, SludgeApplication, ProducerId, TreatmentOriginId, TreatmentDate, EffluentTreatmentId, DelayAfterApplication)
                SELECT ActionId, SupplyId, TargetId, TreatmentKindId, Pmg, Comment, DomainId, FertilizerApplicationMethodId, R10Waste, SludgeApplication, ProducerId, TreatmentOriginId, TreatmentDate, EffluentTreatmentId, DelayAfterApplication
                FROM @actionSuppliesTable
                ";

            // The session's exception handler is SqlDataExceptionHandlerActionSupply; its Items
            // are set to the filtered supplies before the command runs.
            using (var acs = new DataAccessSession<SqlDataExceptionHandlerActionSupply>(connect, returnedBR))
            {
                using (var dt = ActionSuppliesTable.Create())
                {
                    // FillActionSuppliesTable builds the rows using the session connection. Its
                    // result is merged, and the insert below runs regardless, while Complete still
                    // depends on it.
                    returnedBR.Merge(FillActionSuppliesTable(actionSupplies, acs.Connection, dt));

                    using (var command = acs.CreateSqlCommand(insertActionSuppliesText))
                    {
                        // The handler receives the same filtered list that produced the table
                        // rows.
                        acs.ExceptionHandler.Items = actionSupplies;
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionSuppliesTable",
                                                                                    "PV.ActionSupplyTableType", dt));

                        using (DataAccessNonQueryResult result = command.ExecuteNonQuery())
                        {
                            // A separate SqlDataExceptionHandlerActionSupportProdFact analyses the
                            // command's violations and writes them into returnedBR.
                            new SqlDataExceptionHandlerActionSupportProdFact().Analyze(result.Violations, returnedBR);
                        }
                    }
                    // The supply rows are completed before the dependent inserts below start their
                    // own calls.
                    if (returnedBR.IsSuccess)
                        acs.Complete();
                }
            }

            // Batch numbers are written only after the supply session succeeded, and are skipped
            // when the filter marks an import launch. This line reads actionFilter directly, so a
            // non-null filter is required here.
            if (returnedBR.IsSuccess && !actionFilter.IsLaunchImport)
            {
                returnedBR.Merge(InsertActionSupplyBatchNumbers(actionSupplies, connect));
            }

            if (returnedBR.IsSuccess)
            {
                // Support supply rows are written last and receive the same filter and
                // unitConversions. Their result is merged into the one returned here.
                returnedBR.Merge(InsertActionSupportSupplies(actionSupplies, actionFilter, unitConversions, connect));
            }
            return returnedBR;
        }


        #endregion

        #endregion
    }
}
