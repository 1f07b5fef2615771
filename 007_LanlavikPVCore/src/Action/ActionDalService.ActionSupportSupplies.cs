/*
 * Prepares and writes the supply data of actions: per-action supply links, batch numbers for each
 * action supply, and support-supply rows that carry quantities and per-element fertilizer figures.
 * InsertActionSupportSupplies sorts its input by action and resolves unit ids through
 * GetSupplyUnitIds and GetFertilizerUnitIds. It converts quantities and contents to reference
 * units when the filter asks for it or is null, builds rows through InsertDataTable, and sends
 * them in one INSERT ... SELECT as a table-valued parameter. FillActionSuppliesTable only fills a
 * table owned by the caller and skips links already stored, while InsertActionSupplyBatchNumbers
 * runs its own bulk insert. The inserts and both unit lookups each open a DataAccessSession on the
 * given connection and complete it only while the merged BusinessResult is still a success.
 * AddActionGuidances copies guidances for duplicated plots, and InvalidateActions runs action,
 * economic and TFI invalidation for a set of actions.
 */
namespace Lanlavik.PV.Core.Action
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.Diagnostics.Tracing;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Guidance;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Rules;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Third.MergeFarmGroup;
    using Lanlavik.PV.Common.Tfi;
    using Lanlavik.PV.Core.Action.Invalidater;
    using Lanlavik.PV.Core.Fertilizing;
    using Lanlavik.PV.Core.Guidance;
    using Lanlavik.PV.Core.Tfi.Invalidater;
    using Lanlavik.PV.Engine.Entities;

    /// <summary>
    /// The ActionDalService class
    /// </summary>
    public partial class ActionDalService
    {
        /// <summary>
        /// Filling the ActionSupply table before inserting it 
        /// </summary>
        /// <param name="actionSupplies">List of ActionSupply to insert</param>
        /// <param name="connect">Data access connection</param>
        /// <param name="actionSuppliesTable">actionSuppliesTable to fill</param>
        /// <returns>BusinessResult</returns>
        private static BusinessResult FillActionSuppliesTable(List<ActionSupply> actionSupplies, ConnectBase connect, DataTable actionSuppliesTable)
        {
            // The result collects the outcome of every duplicate check; a failed check is merged
            // here, but the loop still goes on over the remaining supplies.
            BusinessResult returnedBR = new BusinessResult();

            ////check if these datas are already inserted - duplication datas detected on PTQV in v2014
            foreach (ActionSupply actionSupply in actionSupplies)
            {
                // Asks whether the pair of action id and supply id (ProdFactId) is already linked,
                // so a supply sent twice is not written a second time.
                BusinessResult<bool> result = ActionRuleService.CheckLinkedActionSupply(actionSupply.ActionId, actionSupply.ProdFactId, connect);
                returnedBR.Merge(result);

                // Only a false value adds a row; when the link already exists the table is left
                // untouched for this supply, so the table can end up with fewer rows than supplies
                // passed in.
                if (result.Value == false)
                {
                    // Each kept supply becomes one row, stamped with the current domain id.
                    ActionSuppliesData actionSuppliesData = new ActionSuppliesData();
                    actionSuppliesData.DomainId = SqlQueryService.GetCurrentDomainId();
                    actionSuppliesData.ActionId = actionSupply.ActionId;
                    actionSuppliesData.SupplyId = actionSupply.ProdFactId;
                    actionSuppliesData.TargetId = actionSupply.TargetId;

                    // Empty guids and absent optional values are not copied, here and for the
                    // producer and treatment fields below, so those properties keep whatever
                    // ActionSuppliesData starts with.
                    if (!GuidHelper.IsNullOrEmpty(actionSupply.TreatmentKindId))
                    {
                        actionSuppliesData.TreatmentKindId = actionSupply.TreatmentKindId;
                    }

                    actionSuppliesData.Pmg = actionSupply.Pmg;
                    actionSuppliesData.Comment = actionSupply.Comment;
                    actionSuppliesData.FertilizerApplicationMethodId = actionSupply.FertilizerApplicationMethodId;
                    actionSuppliesData.R10Waste = actionSupply.R10Waste;
                    actionSuppliesData.SludgeApplication = actionSupply.SludgeApplication.GetNullableBoolValue("ES");

                    if (!GuidHelper.IsNullOrEmpty(actionSupply.ProducerId))
                    {
                        actionSuppliesData.ProducerId = actionSupply.ProducerId;
                    }

                    if (actionSupply.TreatmentOriginId.HasValue)
                    {
                        actionSuppliesData.TreatmentOriginId = actionSupply.TreatmentOriginId;
                    }

                    if (actionSupply.EffluentTreatmentId.HasValue)
                    {
                        actionSuppliesData.EffluentTreatmentId = actionSupply.EffluentTreatmentId;
                    }

                    if (actionSupply.TreatmentDate.HasValue)
                    {
                        actionSuppliesData.TreatmentDate = actionSupply.TreatmentDate;
                    }

                    if (actionSupply.DelayAfterApplication.HasValue)
                    {
                        actionSuppliesData.DelayAfterApplication = actionSupply.DelayAfterApplication;
                    }

                    // The row is only appended to the caller's DataTable; nothing is sent to the
                    // database here, and the caller owns the table and its insert.
                    ActionSuppliesTable.Insert(actionSuppliesTable, actionSuppliesData);
                }
            }

            return returnedBR;
        }

        /// <summary>
        /// Inserts the action supply batch numbers.
        /// </summary>
        /// <param name="actionSupplies">The action supplies.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>A business result</returns>
        private static BusinessResult InsertActionSupplyBatchNumbers(List<ActionSupply> actionSupplies, Progiciel.Data.Connect connect)
        {
            BusinessResult returnedBR = new BusinessResult();

            // An empty list returns a plain success without opening a data access session.
            if (actionSupplies.Any())
            {
                // The session is bound to returnedBR, so errors it handles are recorded on the
                // result this method returns.
                using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, returnedBR);
                // INSERT ... SELECT matches columns by position, so the two column lists must stay
                // in the same order.
                var insertQuery = @"INSERT INTO PV.ActionSupply_SupplyBatchNumber (ActionId, SupplyId, SupplyBatchNumberId, DomainId)
                                                                 SELECT ActionId, SupplyId, SupplyBatchNumberId, DomainId
                                                                 FROM @actionSupplyTable ; ";
                // Rows are one per batch number: a supply with three batch number ids adds three
                // rows, all sharing its action id, supply id and domain id.
                using (var supplyBatchNumberTable = ActionSupplySupplyBatchNumberTable.Create())
                {
                    // The domain id is read once and reused for every row.
                    var domainId = SqlQueryService.GetCurrentDomainId();
                    foreach (var actionSupply in actionSupplies)
                    {
                        // A null batch number list means the supply adds no rows.
                        if (actionSupply.ActionSupplyBatchNumberIds != null)
                        {
                            var actionId = actionSupply.ActionId;
                            var supplyId = actionSupply.ProdFactId;
                            foreach (var supplyBatchNumberId in actionSupply.ActionSupplyBatchNumberIds)
                            {
                                ActionSupplySupplyBatchNumberTable.Insert(supplyBatchNumberTable, domainId, actionId, supplyId, supplyBatchNumberId);
                            }
                        }
                    }

                    // When no supply carried batch numbers the command is never run, and the
                    // untouched successful result still lets the session complete below.
                    if (supplyBatchNumberTable.Rows.Count > 0)
                    {
                        using var command = dataAccessSession.CreateSqlCommand(insertQuery);
                        command.Parameters.Clear();
                        // The table goes in as a structured parameter of the SQL table type
                        // PV.ActionSupplySupplyBatchNumberTableType, whose columns must match
                        // those made by ActionSupplySupplyBatchNumberTable.Create.
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionSupplyTable", "PV.ActionSupplySupplyBatchNumberTableType", supplyBatchNumberTable));

                        using var result = command.ExecuteNonQuery();
                        // Violations reported by the execution are handed to this handler, which
                        // records them on returnedBR.
                        var exceptionHandler = new SqlDataExceptionHandlerActionSupportProdFact();
                        exceptionHandler.Analyze(result.Violations, returnedBR);
                    }
                }

                // Completion happens only while no error has been merged, so a reported violation
                // leaves the session uncompleted.
                if (returnedBR.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return returnedBR;
        }

        /// <summary>
        ///  Add trace to record
        /// </summary>
        /// <param name="actionSupplies">List of ActionSupply to record</param>
        /// <param name="actionFilter">User filter</param>
        private static void AddTraceToInsertActionSupportSupplies(IEnumerable<ActionSupply> actionSupplies, ActionFilter actionFilter)
        {
            // Both inputs are written as JSON into the event; a null filter becomes the literal
            // text null, so the property is set in every case.
            TraceEventParameters eventParams = new TraceEventParameters();
            eventParams.SetProperty("actionSupplies", JSONHelper.SerializeToString(actionSupplies));
            eventParams.SetProperty("actionFilter", actionFilter != null ? JSONHelper.SerializeToString(actionFilter) : "null");
            // The event name states the case this trace serves: a supply whose
            // ActionSupportProdFacts list is null.
            Lanlavik.Diagnostics.Trace.TrackEvent("InsertActionSupportSupplies - ActionSupportProdFacts is null", eventParams);
        }

        /// <summary>
        /// For each ActionSupply in input, insert the supports and supplies linked.
        /// </summary>
        /// <param name="actionSupplies">List of ActionSupply to record</param>
        /// <param name="actionFilter">User filter</param>
        /// <param name="unitConversions">Dictionary of conversions associated to unit Ids</param>
        /// <param name="connect">Data access connection</param>
        /// <returns>BusinessResult</returns>
        private BusinessResult InsertActionSupportSupplies(IEnumerable<ActionSupply> actionSupplies, ActionFilter actionFilter, Dictionary<Guid, decimal> unitConversions, Progiciel.Data.Connect connect)
        {
            // A null collection is rejected before any work; an empty one still reaches the INSERT
            // with a table of no rows.
            ParameterHelper.CheckNullParameter(actionSupplies, "actionSupplies");
            // unitId lives outside both loops and is passed into and back out of GetUnitId for
            // each support supply.
            Guid unitId = Guid.Empty;
            BusinessResult returnedBR = new BusinessResult();
            Guid previousActionId = Guid.Empty;
            int supportOrder = 0;

            // We maintain a specialized order for the insertion to avoid has silenting huge loading times on insert (because of constraint recheks). See more in JIRA-23124
            // We need to be carefull to let the insert order of the different action support supply intact after insert, so we need to keep this order way of doing it
            actionSupplies = actionSupplies.OrderBy(x => x.ActionId).ToList();
            var statement = @"
            INSERT INTO PV.ActionSupport_Supply (ActionId, SupportId, SupplyId, DomainId, Quantity, SupportOrder, RemainsAfterWinterCoef,
                AutumnAppCoeffUse";

            // The fertilizer element columns come from the same four templates for the INSERT list
            // here and the SELECT list below, so both lists line up; they must also match the
            // column names InsertDataTable writes and the PV.ActionSupport_SupplyTableType table
            // type.
            statement += ActionRule.ConcatFertiElement(new List<string>() { "ActionOrganicIntakeDose{0}", "ActionMineralIntakeDose{0}", "FertilizerEquivalenceCoeff{0}", "Fertilizer{0}Content" });

            statement += @", UseApparentCoeffN, NeutralizingContentCa, IntakeDoseBeforeWinterN, Persistence, PostTreatmentQuantity) 
            SELECT ActionId, SupportId, SupplyId, DomainId, Quantity, SupportOrder, RemainsAfterWinterCoef, AutumnAppCoeffUse";

            statement += ActionRule.ConcatFertiElement(new List<string>() { "ActionOrganicIntakeDose{0}", "ActionMineralIntakeDose{0}", "FertilizerEquivalenceCoeff{0}", "Fertilizer{0}Content" });

            statement += @", UseApparentCoeffN, NeutralizingContentCa, IntakeDoseBeforeWinterN, Persistence, PostTreatmentQuantity
            FROM @actionSupportSuppliesTable";

            // The session reports into returnedBR, which also collects the results of the unit
            // lookups made inside the loop.
            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, returnedBR);
            using (var actionSupportSuppliesTable = ActionSupportSuppliesTable.Create())
            {
                foreach (ActionSupply actionSupply in actionSupplies)
                {
                    // check the action id to initialize the supportOrder of the actions
                    if (!GuidHelper.IsEqual(previousActionId, actionSupply.ActionId))
                    {
                        // Because the input is sorted, this reset happens once per distinct
                        // action. Example: action A with two supplies holding two and one support
                        // supplies gets orders 0, 1 and 2, then action B starts again at 0.
                        supportOrder = 0;
                        previousActionId = actionSupply.ActionId;
                    }

                    // A supply with no support supplies adds no rows and leaves the counter as it
                    // is; the whole input and the filter are traced instead.
                    if (actionSupply.ActionSupportProdFacts == null)
                    {
                        AddTraceToInsertActionSupportSupplies(actionSupplies, actionFilter);
                    }
                    else
                    {
                        // Only support supplies without their own unit need the unit stored on
                        // PV.Supply; the HashSet drops repeated supply ids before the query.
                        var supplyIds = actionSupply.ActionSupportProdFacts
                                                            .Where(ass => ass.UnitId.IsNullOrEmpty())
                                                            .Select(ass => ass.ProdFactId);

                        // Each action supply with support supplies triggers two lookups, each in
                        // its own data access session.
                        BusinessResult<Dictionary<Guid, Guid>> unitsBr = GetSupplyUnitIds(new HashSet<Guid>(supplyIds), connect);
                        returnedBR.Merge(unitsBr);

                        // Fertilizer units are looked up for every support supply, because content
                        // conversion uses the unit of the supply kind, not the quantity unit.
                        var fertilizerIds = actionSupply.ActionSupportProdFacts
                                                            .Select(ass => ass.ProdFactId);

                        BusinessResult<Dictionary<Guid, Guid>> fertilizerUnitsBr = GetFertilizerUnitIds(new HashSet<Guid>(fertilizerIds), connect);
                        returnedBR.Merge(fertilizerUnitsBr);

                        foreach (ActionSupportSupply actionSupportSupply in actionSupply.ActionSupportProdFacts)
                        {
                            // Takes the support supply's own unit when set, otherwise the unit
                            // read for its supply id.
                            unitId = GetUnitId(unitId, returnedBR, unitsBr, actionSupportSupply);
                            ActionSupportSuppliesData actionSupportSuppliesData = new ActionSupportSuppliesData();

                            actionSupportSuppliesData.DomainId = SqlQueryService.GetCurrentDomainId();
                            actionSupportSuppliesData.ActionId = actionSupply.ActionId;
                            actionSupportSuppliesData.ActionSupportSupply = actionSupportSupply;
                            // An explicit SupportOrder on the action supply is written to all of
                            // its rows, while the counter still increases so later supplies of the
                            // same action continue after it.
                            actionSupportSuppliesData.SupportOrder = actionSupply.SupportOrder.HasValue ? actionSupply.SupportOrder.Value : supportOrder;

                            var quantity = actionSupportSupply.Quantity;
                            // With no filter the quantity is converted; with a filter only the
                            // ToReferenceUnit mode converts, and any other mode stores the
                            // quantity as entered. The same flag decides inside InsertDataTable
                            // whether fertilizer contents are converted.
                            bool shouldConvertToReferenceUnit = actionFilter is null || actionFilter.UnitConversionMode == UnitConversionMode.ToReferenceUnit;

                            if (shouldConvertToReferenceUnit)
                            {
                                // The conversion uses the resolved unitId and the caller's map of
                                // conversion factors keyed by unit id.
                                quantity = CommonUnitRuleDalService.ConvertToReferenceUnit(unitId, actionSupportSupply.Quantity, unitConversions).Value;
                            }

                            actionSupportSuppliesData.Quantity = quantity;

                            // A supply with no entry from GetFertilizerUnitIds gets no fertilizer
                            // unit, which also leaves its element contents unconverted.
                            if (fertilizerUnitsBr.Value.ContainsKey(actionSupportSupply.ProdFactId))
                            {
                                actionSupportSuppliesData.FertilizerUnitId = fertilizerUnitsBr.Value[actionSupportSupply.ProdFactId];
                            }

                            InsertDataTable(actionSupportSuppliesTable, actionSupportSuppliesData, shouldConvertToReferenceUnit, unitConversions);
                            // The counter advances once per row written, not once per action
                            // supply.
                            supportOrder += 1;
                        }
                    }
                }

                // The statement runs once for the whole table, after every action supply has been
                // turned into rows.
                using (var command = dataAccessSession.CreateSqlCommand(statement))
                {
                    command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@actionSupportSuppliesTable", "PV.ActionSupport_SupplyTableType", actionSupportSuppliesTable));

                    using (var result = command.ExecuteNonQuery())
                    {
                        // The handler receives the violations together with the recordable support
                        // product facts taken from the same sorted input, and records the outcome
                        // on returnedBR.
                        IEnumerable<ActionSupportProdFact> recordableActionSupportProdFacts = GetRecordableActionSupportProdFacts<ActionSupply, ActionSupportSupply>(actionSupplies);
                        ASPFSqlExcHandler.Analyze(result.Violations, recordableActionSupportProdFacts.ToList(), returnedBR);
                    }
                }

                // Completion is skipped once any lookup, the INSERT or the violation analysis has
                // put an error on returnedBR.
                if (returnedBR.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return returnedBR;
        }

        /// <summary>
        /// Picks the unit for one support supply: its own UnitId when set, else the unit of its
        /// supply from unitsBr, else the unitId passed in, returned unchanged.
        /// </summary>
        private static Guid GetUnitId(Guid unitId, BusinessResult returnedBR, BusinessResult<Dictionary<Guid, Guid>> unitsBr, ActionSupportSupply actionSupportSupply)
        {
            if (!actionSupportSupply.UnitId.IsNullOrEmpty())
            {
                unitId = actionSupportSupply.UnitId;
            }
            else
            {
                // The lookup map is read only while no error has been merged; after a failure the
                // incoming unitId is kept. The indexer needs the supply id to be among the ids
                // GetSupplyUnitIds returned.
                if (returnedBR.IsSuccess)
                {
                    unitId = unitsBr.Value[actionSupportSupply.ProdFactId];
                }
            }

            return unitId;
        }

        /// <summary>
        /// Gets the supply unit ids.
        /// </summary>
        /// <param name="supplyIds">The supply ids.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>BusinessResult with data as Dictionary<Guid, Guid> where data keys are supply ids and values are unit ids</returns>
        private static BusinessResult<Dictionary<Guid, Guid>> GetSupplyUnitIds(HashSet<Guid> supplyIds, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, Guid>> returnedBR = new BusinessResult<Dictionary<Guid, Guid>>();
            // Sized for the requested ids; supplies not found in the current domain are simply
            // absent from the map.
            Dictionary<Guid, Guid> result = new Dictionary<Guid, Guid>(supplyIds.Count);

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, returnedBR))
            {
                var query = @"SELECT Id, UnitId 
                                                FROM PV.Supply 
                                                WHERE Id IN (SELECT Id FROM @SupplyIds)
                                                AND DomainId = @DomainId;";

                using (var command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    // The ids go in as a guid table parameter, so the whole set is matched in one
                    // query.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid productId = reader.GetGuidValue("Id");
                            Guid unitId = reader.GetGuidValue("UnitId");
                            result.Add(productId, unitId);
                        }
                    }
                }

                // Value is assigned after this check even when an error was merged, so callers get
                // a dictionary that may be empty or partial.
                if (returnedBR.IsSuccess)
                {
                    dataAccessSession.Complete();
                }

                returnedBR.Value = result;
            }

            return returnedBR;
        }

        /// <summary>
        /// Gets the fertilizer unit ids.
        /// </summary>
        /// <param name="supplyIds">The supply ids.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>BusinessResult with data as Dictionary<Guid, Guid> where data keys are supply ids and values are unit ids</returns>
        private static BusinessResult<Dictionary<Guid, Guid>> GetFertilizerUnitIds(HashSet<Guid> supplyIds, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, Guid>> returnedBR = new BusinessResult<Dictionary<Guid, Guid>>();
            // Keys are supply ids and values are the component data unit of each supply's kind;
            // ids with no match are left out.
            Dictionary<Guid, Guid> result = new Dictionary<Guid, Guid>(supplyIds.Count);

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, returnedBR))
            {
                // The supply must belong to the user's domain, while its kind is read from the
                // shared domain given by the LanlavikDomainId parameter.
                var query = @"
                                                SELECT S.Id, SK.ComponentDataUnitId
                                                FROM PV.Supply S
                                                    INNER JOIN PV_System.SupplyKind SK ON S.SupplyKindId = SK.Id
                                                WHERE S.Id IN (SELECT Id FROM @SupplyIds)
                                                    AND S.DomainId = @DomainId
                                                    AND SK.DomainId = @LanlavikDomainId;";

                using (var command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // Two domain parameters are bound, the current domain for the supply and the
                    // shared one for its kind, matching the two DomainId filters in the query.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid productId = reader.GetGuidValue("Id");
                            Guid unitId = reader.GetGuidValue("ComponentDataUnitId");
                            // Supplies whose kind has no row in the shared domain drop out of the
                            // inner join and get no entry.
                            result.Add(productId, unitId);
                        }
                    }
                }

                if (returnedBR.IsSuccess)
                {
                    dataAccessSession.Complete();
                }

                // As in GetSupplyUnitIds, Value is set whatever the outcome, so a failed read
                // yields an empty or partial map.
                returnedBR.Value = result;
            }

            return returnedBR;
        }

        /// <summary>
        /// Convert an ActionSupportSupplies filled entity to a DataRow to be inserted afterwards in a DataTable
        /// </summary>
        /// <param name="tbl">DataTable to insert</param>
        /// <param name="data">ActionSupportSuppliesData to insert</param>
        /// <param name="shouldConvertToReferenceUnit">Whether quantities must be converted to reference unit or not</param>
        /// <param name="unitConversions">Dictionary of conversions associated to unit Ids</param>
        private static void InsertDataTable(DataTable tbl, ActionSupportSuppliesData data, bool shouldConvertToReferenceUnit, Dictionary<Guid, decimal> unitConversions)
        {
            // Builds one row per support supply; every column named here must exist in the table
            // from ActionSupportSuppliesTable.Create, or the DataRow indexer throws.
            DataRow dr = tbl.NewRow();
            dr["DomainId"] = data.DomainId;
            dr["ActionId"] = data.ActionId;
            dr["SupportId"] = data.ActionSupportSupply.SupportId;
            dr["SupplyId"] = data.ActionSupportSupply.ProdFactId;

            dr["SupportOrder"] = data.SupportOrder;
            dr["Quantity"] = data.Quantity;

            // Each fertilizer element adds four columns, each named from a template used in the
            // INSERT statement plus the element code from GetFertiElementCode.
            foreach (var fertiElement in FertilizingHelper.GetAllFertiElements())
            {
                var suffix = FertilizingHelper.GetFertiElementCode(fertiElement);

                var organicActionIntakeDose = ActionRule.GetOrganicActionIntakeDose(fertiElement, data.ActionSupportSupply);
                dr[string.Format(System.Globalization.CultureInfo.CurrentCulture, "ActionOrganicIntakeDose{0}", suffix)] = SqlQueryService.GetDataTableParameter<decimal>(organicActionIntakeDose);

                var mineralActionIntakeDose = ActionRule.GetMineralActionIntakeDose(fertiElement, data.ActionSupportSupply);
                dr[string.Format(System.Globalization.CultureInfo.CurrentCulture, "ActionMineralIntakeDose{0}", suffix)] = SqlQueryService.GetDataTableParameter<decimal>(mineralActionIntakeDose);

                var fertilizerEquivalence = ActionRule.GetFertilizerEquivalenceCoeff(fertiElement, data.ActionSupportSupply);
                dr[string.Format(System.Globalization.CultureInfo.CurrentCulture, "FertilizerEquivalenceCoeff{0}", suffix)] = SqlQueryService.GetDataTableParameter<decimal>(fertilizerEquivalence);

                var content = ActionRule.GetFertilizerContent(fertiElement, data.ActionSupportSupply);

                // Content is converted only when it has a value, the supply kind gave a fertilizer
                // unit, and the same conversion flag used for the quantity is set; otherwise the
                // value is stored as read.
                if (content.HasValue && !data.FertilizerUnitId.IsNullOrEmpty() && shouldConvertToReferenceUnit)
                {
                    content = CommonUnitRuleDalService.ConvertToReferenceUnit(data.FertilizerUnitId.Value, content, unitConversions);
                }

                dr[string.Format(System.Globalization.CultureInfo.CurrentCulture, "Fertilizer{0}Content", suffix)] = SqlQueryService.GetDataTableParameter<decimal>(content);
            }

            // The remaining coefficients of the support supply are copied without unit conversion.
            dr["UseApparentCoeffN"] = SqlQueryService.GetDataTableParameter<decimal>(data.ActionSupportSupply.UseApparentCoeffN);
            dr["RemainsAfterWinterCoef"] = SqlQueryService.GetDataTableParameter<decimal>(data.ActionSupportSupply.RemainsAfterWinterCoef);
            dr["AutumnAppCoeffUse"] = SqlQueryService.GetDataTableParameter<decimal>(data.ActionSupportSupply.AutumnAppCoeffUse);
            dr["NeutralizingContentCa"] = SqlQueryService.GetDataTableParameter<decimal>(data.ActionSupportSupply.NeutralizingContentCa);
            dr["IntakeDoseBeforeWinterN"] = SqlQueryService.GetDataTableParameter<decimal>(data.ActionSupportSupply.IntakeDoseBeforeWinterN);
            dr["Persistence"] = SqlQueryService.GetDataTableParameter<int>(data.ActionSupportSupply.Persistence);

            // A zero post-treatment quantity is stored as NULL, so once written a zero and a
            // missing value look the same.
            if (data.ActionSupportSupply.PostTreatmentQuantity == decimal.Zero)
            {
                dr["PostTreatmentQuantity"] = DBNull.Value;
            }
            else
            {
                dr["PostTreatmentQuantity"] = SqlQueryService.GetDataTableParameter<decimal>(data.ActionSupportSupply.PostTreatmentQuantity);
            }

            // The row joins the table only after every column has been set.
            tbl.Rows.Add(dr);
        }

        /// <summary>
        /// Inserts guidances for the actions passed in argument.
        /// </summary>
        /// <param name="actions">The actions.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>The business result.</returns>
        private static BusinessResult AddActionGuidances(ActionCollection actions, Progiciel.Data.Connect connect)
        {
            // Collects the copied guidances for every action plot marked as a duplicate.
            var returnedBr = new BusinessResult();
            var guidances = new GuidanceCollection();
            foreach (var action in actions)
            {
                foreach (var actionPlot in action.ActionPlots)
                {
                    if (!actionPlot.DuplicateGuidanceId.IsNullOrEmpty())
                    {
                        // Copies the guidance named by DuplicateGuidanceId under the plot's
                        // GuidanceId, so GuidanceId must have a value for such a plot.
                        var addedGuidanceBr = GuidanceDalService.CopyGuidance(actionPlot.DuplicateGuidanceId.Value, actionPlot.GuidanceId.Value, null, connect);

                        returnedBr.Merge(addedGuidanceBr);

                        // The check is on the accumulated result, so once one copy fails no later
                        // copy is collected, even a successful one.
                        if (returnedBr.IsSuccess)
                        {
                            guidances.Add(addedGuidanceBr.Value);
                        }
                    }
                }
            }

            // Geometries of the collected guidances are read and passed with them to AddGuidances
            // in one call, which runs even when the collection is empty.
            var guidanceService = new GuidanceDalService();
            var guidanceParams = guidanceService.GetGuidanceParameters(guidances);
            var addResult = guidanceService.AddGuidances(new GuidanceFilter(), guidances, guidanceParams.GuidanceGeometries, guidanceParams.ReferenceLineGeometries, guidanceParams.GuidancePointGeometries, Guid.Empty, false, connect);

            returnedBr.Merge(addResult);

            return returnedBr;
        }

        private BusinessResult InvalidateActions(ActionFilter actionFilter, ActionCollection actions, Progiciel.Data.Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();

            // Action and economic invalidation need a filter that allows invalidation and merges
            // at day level; in any other case control goes straight to the TFI step.
            if (actionFilter is not null && !actionFilter.NoInvalidation && actionFilter.MergeLevel == MergeLevel.Day)
            {
                ActionInvalidater invalidater = new ActionInvalidater(businessResult, connect);
                // The invalidater is given the actions already loaded by this service instance.
                invalidater.LoadedActions = this.LoadedActions;
                invalidater.UpdateExecute(actions);
                InvalidateEconomic(actions.Select(item => item.Id), connect, businessResult);
            }

            // A failure in the first step returns here, before any TFI invalidation.
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            if (actions.IsNotNullOrEmpty())
            {
                // TFI invalidation covers only actions whose status is in the managed set, runs
                // whether or not the first step ran, and is called only when at least one such
                // action exists.
                var managedActionStatusIds = MinistryTfiHelper.GetManagedActionStatusIds();
                var managedActions = actions.Where(item => managedActionStatusIds.Contains(item.ActionDescription.ActionStatusId));
                if (managedActions.Any())
                {
                    TfiInvalidater.Execute(managedActions, connect);
                }
            }

            return businessResult;
        }
    }
}
