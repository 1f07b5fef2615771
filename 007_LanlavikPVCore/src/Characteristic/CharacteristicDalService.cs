/*
 * Reads and writes characteristics, each stored across several tables: PV.Variable,
 * PV.Characteristic and PV.VariableExtended, plus list items, botanical-species links, label
 * variables and grid-format columns, with values per harvest movement. The public Add, Update and
 * Delete methods call private per-table steps in a fixed order, check the shared BR after each
 * step and stop at the first failure. Loading fills a dictionary keyed by variable id, starting
 * from PV.Characteristic and then adding variable, species and item-list data to those entries.
 * Each step opens its own DataAccessSession over Connect and BR and scopes its SQL to a domain id
 * from SqlQueryService. Connect must be set before any data call.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Action;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Holds no state besides BR and Connect, so one instance can serve several calls. Every step
    /// reports into the same BR, so once a call has recorded a failure, later calls on the same
    /// instance stop calling Complete on their sessions until BR is replaced.
    /// </summary>
    public class CharacteristicDalService:ICharacteristicDataAccess
    {
        /// <summary>
        /// Backing field for BR. It stays null until the getter first creates a BusinessResult.
        /// </summary>
        private BusinessResult _br;

        /// <summary>
        /// Inserts one row into the #MovementCharacteristics temporary table. GetTempTable runs it
        /// once per characteristic after the TempTable constructor has created the table on the
        /// same connection. NeedStore is set to 0 or 1 there and decides which MERGE branch applies
        /// in MergeMovementCharacteristics.
        /// </summary>
        private const string PopulateTempTable = @"
INSERT INTO #MovementCharacteristics
(CharacteristicVariableId, ActionSupport_HarvestMovementId, DomainId, Value, NeedStore)
VALUES (@CharacteristicVariableId, @ActionSupport_HarvestMovementId, @DomainId, @Value, @NeedStore);";

        /// <summary>
        /// The getter creates an empty BusinessResult on first use, so code that reads BR gets an
        /// object even when no caller assigned one. Setting BR to null clears the field, and the
        /// next read creates a fresh result.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null)
                {
                    _br = new BusinessResult();
                }
                return _br;
            }
            set
            {
                if (_br != value)
                {
                    _br = value;
                }
            }
        }

        /// <summary>
        /// Every session and every command in this class is built from this connection, so it has
        /// to be assigned before any data method runs.
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Removes the dependent rows before the parent rows: list items, species links, extended
        /// info, format columns, characteristic rows, label variables, and PV.Variable last. An
        /// empty id list returns before any session opens. Each step completes its own session, so
        /// a failure stops the chain but leaves the steps before it already completed.
        /// </summary>
        public void Delete(IEnumerable<Guid> ids)
        {
            if (!ids.Any())
            {
                return;
            }
            DeleteItemsList(ids);
            if (!BR.IsSuccess)
            {
                return;
            }
            DeleteBotanicalSpeciesLinks(ids);
            if (!BR.IsSuccess)
            {
                return;
            }
            DeleteExtendedInfos(ids);
            if (!BR.IsSuccess)
            {
                return;
            }
            DeleteFormats(ids);
            if (!BR.IsSuccess)
            {
                return;
            }
            DeleteCharacteristics(ids);
            if (!BR.IsSuccess)
            {
                return;
            }
            DeleteLabelVariables(ids);
            if (!BR.IsSuccess)
            {
                return;
            }
            DeleteVariables(ids);
        }

        private void DeleteItemsList(IEnumerable<Guid> ids)
        {
            const string query = @"DELETE FROM PV.ItemListVariable
WHERE CharacteristicVariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId;";

            // Complete is called only while BR still reports success, so a failure recorded in BR
            // during the command leaves this session uncompleted. Every other session in the class
            // follows the same pattern.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the links between the given characteristics and their botanical species within
        /// the current domain.
        /// </summary>
        private void DeleteBotanicalSpeciesLinks(IEnumerable<Guid> ids)
        {
            const string query = @"DELETE FROM PV.Characteristic_BotanicalSpecies
WHERE CharacteristicVariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the PV.VariableExtended rows (lengths, decimals, unit, bounds) whose VariableId
        /// is among the given ids.
        /// </summary>
        private void DeleteExtendedInfos(IEnumerable<Guid> ids)
        {
            const string query = @"DELETE FROM PV.VariableExtended
WHERE VariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the grid-format columns that show these characteristics. CompleteFormatToConcept
        /// inserts these rows when a characteristic is added for one of the three input concepts.
        /// </summary>
        private void DeleteFormats(IEnumerable<Guid> ids)
        {
            const string query = @"DELETE FROM PV.Format_Characteristic
WHERE CharacteristicId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the movement values attached to the given actions by joining
        /// Movement_Characteristic to ActionSupport_HarvestMovement and then to Action. DomainId
        /// must match at every join, so rows from another domain are not affected.
        /// </summary>
        public void DeleteHarvestMovementCharacteristicValues(List<Guid> actionIds)
        {
            const string query = @"DELETE MC FROM PV.Movement_Characteristic MC
	                            INNER JOIN PV.ActionSupport_HarvestMovement AHM on AHM.Id = MC.ActionSupport_HarvestMovementId AND AHM.DomainId = MC.DomainId
	                            INNER JOIN PV.Action A on A.Id = AHM.ActionId AND A.DomainId = AHM.DomainId
                                    WHERE A.Id IN (SELECT Id FROM @ActionIds) AND A.DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = Connect.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        public List<LookupItemListVariable> LoadLookupItemListVariables(LookupCharacteristicValueFilter filter)
        {
            var lookupResults = new List<LookupItemListVariable>();
            string query = BuildLoadLookupItemListQuery(filter);

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // These branches must stay in step with BuildLoadLookupItemListQuery. A
                    // parameter that is added without its clause, or a clause without its
                    // parameter, makes the command inconsistent.
                    if (filter.LoadingLevel == LoadingLevel.Detail && filter.IdsToLoad != null && filter.IdsToLoad.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.IdsToLoad));
                    }
                    else if (filter.LoadingLevel == LoadingLevel.Unique)
                    {
                        // For LoadingLevel.Unique, IdsToLoad must be non-null and non-empty, or
                        // First throws before the query runs. Any ids after the first are ignored.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", filter.IdsToLoad.First()));
                    }
                    else if (!GuidHelper.IsNullOrEmpty(filter.CharacteristicId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", filter.CharacteristicId));
                    }
                    
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var lookupItemListVariable = new LookupItemListVariable();
                            
                            lookupItemListVariable.Id = dataReader.GetGuidValue("Id");
                            lookupItemListVariable.Name = dataReader.GetStringValue("Name");
                            lookupItemListVariable.CharacteristicId = dataReader.GetGuidValue("CharacteristicVariableId");

                            lookupResults.Add(lookupItemListVariable);
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return lookupResults;
        }

        /// <summary>
        /// Deletes the PV.Characteristic rows. Delete runs this after the format and link rows and
        /// before PV.Variable.
        /// </summary>
        private void DeleteCharacteristics(IEnumerable<Guid> ids)
        {
            const string query = @"DELETE FROM PV.Characteristic
WHERE VariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// The last step of Delete. It removes the base PV.Variable rows after every table keyed on
        /// the variable id has been cleared.
        /// </summary>
        private void DeleteVariables(IEnumerable<Guid> ids)
        {
            const string query = @"DELETE FROM PV.Variable
WHERE Id IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Public, so it can also be called on its own. The ids are characteristic ids, because
        /// AddLabelVariables uses the characteristic id as LabelVariableId. Description rows are
        /// deleted before label rows, in the same batch.
        /// </summary>
        public void DeleteLabelVariables(IEnumerable<Guid> ids)
        {
            const string query = @"
DELETE FROM PV.LabelVariableDescription
WHERE LabelVariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId;

DELETE FROM PV.LabelVariable
WHERE LabelVariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Inserts one stored value per entry, reusing a single command by clearing and setting its
        /// parameters on each pass. A null or empty sequence returns before any session opens. Each
        /// entry's Value must be non-null, because it is converted with ToString.
        /// </summary>
        public void AddCharacteristicValues(IEnumerable<CharacteristicValue> characteristicValues)
        {
            if (characteristicValues == null || !characteristicValues.Any())
            {
                return;
            }

            const string query = @"INSERT INTO PV.Movement_Characteristic (CharacteristicVariableId, ActionSupport_HarvestMovementId, DomainId, Value)
                        VALUES (@CharacteristicVariableId, @ActionSupport_HarvestMovementId, @DomainId, @Value);";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristicValues)
                    {
                        command.ClearParams();
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@CharacteristicVariableId", characteristic.CharacteristicId);
                        command.SetParam("@ActionSupport_HarvestMovementId", characteristic.MovementId);
                        command.SetParam("@Value", characteristic.Value.ToString());
                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Creates new characteristics, parent rows first: Variable, Characteristic,
        /// VariableExtended, list items, species links, label variables, then format columns, which
        /// is the reverse of Delete. Concept only affects the last two steps. An empty sequence
        /// returns at once, and the first failing step ends the chain.
        /// </summary>
        public void Add(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics, Concept concept)
        {
            if (!characteristics.Any())
            {
                return;
            }

            AddVariables(characteristics);
            if (!BR.IsSuccess)
            {
                return;
            }
            AddCharacteristics(characteristics);
            if (!BR.IsSuccess)
            {
                return;
            }
            AddExtendedInfos(characteristics);
            if (!BR.IsSuccess)
            {
                return;
            }
            AddItemsList(characteristics);
            if (!BR.IsSuccess)
            {
                return;
            }
            AddBotanicalSpecies(characteristics);
            if (!BR.IsSuccess)
            {
                return;
            }
            AddLabelVariables(characteristics, concept);

            if (!BR.IsSuccess)
            {
                return;
            }
            CompleteFormatToConcept(characteristics, concept);
        }

        /// <summary>
        /// Adds a grid column for each new characteristic to every format of the form tied to the
        /// concept. Only FarmInput, PlotInput and SpreadingInput have a form here. Any other
        /// concept returns before opening a session.
        /// </summary>
        private void CompleteFormatToConcept(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics, Concept concept)
        {
            // The same width is written for every inserted column, sent as a decimal parameter.
            const int width = 160;
            string idForm;
            switch (concept)
            {
                case Concept.FarmInput:
                    idForm = "xInputFarmForm";
                    break;

                case Concept.PlotInput:
                    idForm = "xInputPlotForm";
                    break;

                case Concept.SpreadingInput:
                    idForm = "xInputSpreadingUnitFormat";
                    break;

                default:
                    return;
            }

            // Returns one row per format with the highest order among its data-grid columns and
            // among its characteristic columns. The INNER JOIN on Format_DataGridColumn drops
            // formats that have no grid column, so those formats receive no characteristic
            // columns. The LEFT JOIN makes MaxCharacteristicOrder null when a format has no
            // characteristic columns yet.
            const string dataCharacteristicsQuery =
                @"SELECT F.Id, F.DomainId, MAX(F_DGC.FormatDataGridColumnOrder) As MaxDataGridColumnOrder, MAX(F_C.FormatDataGridColumnOrder) AS MaxCharacteristicOrder
FROM PV.Format F
    INNER JOIN PV_System.Form ON Form.Id = F.FormId
    INNER JOIN PV.Format_DataGridColumn F_DGC ON F_DGC.FormatId = F.Id AND F_DGC.DomainId = F.DomainId
	LEFT OUTER JOIN PV.Format_Characteristic F_C ON F_C.FormatId = F.Id AND F_C.DomainId = F.DomainId
WHERE Form.IdForm = @IdForm AND F.DomainId = @DomainId
GROUP BY F.Id, F.DomainId ";

            // Maps format id to a pair: the domain id read from that format's row and the order
            // after which new columns are numbered. The insert below reuses that domain id instead
            // of the current one.
            var dict = new Dictionary<Guid, Tuple<int, int>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var dataCharacteristicsCommand = session.CreateSqlCommand(dataCharacteristicsQuery))
                {
                    dataCharacteristicsCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@IdForm", idForm, false));
                    dataCharacteristicsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                    using (DataAccessReaderResult dataCharacteristicsResult = dataCharacteristicsCommand.ExecuteReader())
                    {
                        while (dataCharacteristicsResult.Read())
                        {
                            var id = SqlQueryService.GetGuidFromDataReader(dataCharacteristicsResult, "Id");
                            var domainId = SqlQueryService.GetIntFromDataReader(dataCharacteristicsResult, "DomainId");
                            var maxDataGridColumnOrder = SqlQueryService.GetIntFromDataReader(dataCharacteristicsResult, "MaxDataGridColumnOrder");
                            var maxCharacteristicOrder = SqlQueryService.GetNullableIntFromDataReader(dataCharacteristicsResult, "MaxCharacteristicOrder");
                            // Numbering starts after the larger of the two maxima. For example, a
                            // grid maximum of 12 and a characteristic maximum of 15 give 15. A
                            // null characteristic maximum falls back to 12.
                            var orderToUse = maxCharacteristicOrder.HasValue && (maxCharacteristicOrder.Value > maxDataGridColumnOrder)
                                ? maxCharacteristicOrder.Value
                                : maxDataGridColumnOrder;
                            dict.Add(id, Tuple.Create(domainId, orderToUse));
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Stops when the read failed or when no format of this form exists in the domain. In
            // either case there is nothing to insert.
            if (!BR.IsSuccess || dict.IsNullOrEmpty())
            {
                return;
            }

            const string query = @"INSERT INTO PV.Format_Characteristic
           (FormatId, DomainId, CharacteristicId, Width, IsVisible, IsSort, FormatDataGridColumnOrder, OrderSort)
     VALUES
           (@FormatId, @DomainId, @CharacteristicId, @Width, @IsVisible, @IsSort, @FormatDataGridColumnOrder, @OrderSort);";

            // The inserts run in a second session, opened after the read session has been
            // completed.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var pair in dict)
                    {
                        // The counter restarts for each format, so every format numbers its new
                        // columns independently from its own maximum.
                        int characteristicOrder = pair.Value.Item2;
                        foreach (var characteristic in characteristics)
                        {
                            // Incremented before use, so with a starting order of 15 the first
                            // characteristic gets 16, the second 17, and so on in the order the
                            // sequence yields them.
                            characteristicOrder++;

                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", pair.Value.Item1));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FormatId", pair.Key));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicId", characteristic.Id));
                            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Width", width));
                            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsVisible", characteristic.IsVisibleInMaster));
                            // IsSort and OrderSort get the same fixed values for every inserted
                            // column.
                            command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSort", 2));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@FormatDataGridColumnOrder", characteristicOrder));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@OrderSort", 0));

                            command.ExecuteNonQuery();
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Inserts one link row for each pair of characteristic and botanical species. Every
        /// characteristic must have a non-null BotanicalSpecies list. An empty list adds no rows
        /// for that characteristic.
        /// </summary>
        private void AddBotanicalSpecies(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            const string query = @"INSERT INTO PV.Characteristic_BotanicalSpecies
           (CharacteristicVariableId, BotanicalSpeciesId, DomainId)
     VALUES
           (@CharacteristicVariableId, @BotanicalSpeciesId, @DomainId);";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        foreach (var botanicalSpecy in characteristic.BotanicalSpecies)
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", characteristic.Id));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpecy.Id));

                            command.ExecuteNonQuery();
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Creates label-variable rows only when the concept is SpreadingInput. Any other concept
        /// returns before a session opens. The label id is the characteristic id, which is what
        /// DeleteLabelVariables and UpdateLabelVariables look up. For each kind, the formatter code
        /// and the SQL expression come from CharacteristicRuleService.
        /// </summary>
        private void AddLabelVariables(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics, Concept concept)
        {
            const string query = @"
INSERT INTO PV.LabelVariable 
(
	LabelVariableId, 
	DomainId, 
	SqlExpression, 
	FormatterCode, 
	SheetBusinessKindKindId, 
	DefaultVisibilityOrder
)
VALUES
(
	@LabelVariableId, 
	@DomainId, 
	@SqlExpression, 
	@FormatterCode, 
	@SheetBusinessKindKindId, 
	@DefaultVisibilityOrder
)";

            // Alias passed to every CharacteristicRuleService SQL-expression builder below. It is
            // set together with the sheet kind in the concept switch.
            string variableAlias;

            SheetBusinessKindKind sheetBusinessKindKind;
            switch (concept)
            {
                case Concept.SpreadingInput:
                    sheetBusinessKindKind = SheetBusinessKindKind.SpreadingUnit;
                    variableAlias = "SpreadingUnit";
                    break;
                default:
                    return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@LabelVariableId", characteristic.Id));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        string formatterCode;
                        string sqlExpression;

                        // Each supported kind pairs a formatter code with an SQL expression.
                        // Numeric and Boolean formatter codes are computed from the characteristic
                        // itself, while the other kinds use fixed codes from
                        // CharacteristicRuleService.
                        switch (characteristic.Kind)
                        {
                            case CharacteristicKind.Alphanumeric:

                                formatterCode = CharacteristicRuleService.DefaultFormatterCode;

                                sqlExpression = CharacteristicRuleService.GetSqlExpressionToAlphanumeric(characteristic.Id, variableAlias);
                                break;
                            case CharacteristicKind.Numeric:

                                formatterCode = CharacteristicRuleService.GetFormatterCodeToNumeric(characteristic);
                                sqlExpression = CharacteristicRuleService.GetSqlExpressionToNumeric(characteristic.Id, variableAlias);
                                break;
                            case CharacteristicKind.Date:
                                formatterCode = CharacteristicRuleService.FormatterCodeToDate;

                                sqlExpression = CharacteristicRuleService.GetSqlExpressionToDate(characteristic.Id, variableAlias);
                                break;
                            case CharacteristicKind.Boolean:
                                formatterCode = CharacteristicRuleService.GetFormatterCodeToBoolean(characteristic.Name);

                                sqlExpression = CharacteristicRuleService.GetSqlExpressionToBoolean(characteristic.Id, variableAlias);
                                break;
                            case CharacteristicKind.List:
                                formatterCode = CharacteristicRuleService.DefaultFormatterCode;
                                sqlExpression = CharacteristicRuleService.GetSqlExpressionToList(characteristic.Id, variableAlias);
                                break;
                            default:
                                // A kind outside the five cases skips this characteristic without
                                // inserting a row. The other characteristics are still processed.
                                continue;
                        }

                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@SqlExpression", sqlExpression, false));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@FormatterCode", formatterCode, false));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SheetBusinessKindKindId",
                            (int)sheetBusinessKindKind));
                        // DefaultVisibilityOrder is stored as null for every label created here.
                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@DefaultVisibilityOrder", null));

                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Hides characteristics without deleting any data. Both visibility flags are cleared and
        /// the label descriptions are removed, in a single batch. The PV.LabelVariable rows and any
        /// stored values stay in place.
        /// </summary>
        public void SetInvisible(IEnumerable<Guid> ids)
        {
            const string query =
                @"
UPDATE PV.Characteristic
SET IsVisible = 0,
IsVisibleInMaster = 0
WHERE VariableId IN (SELECT Id FROM @VariableIds)
AND DomainId = @DomainId;

DELETE PV.LabelVariableDescription
WHERE LabelVariableId IN (SELECT Id FROM @VariableIds) AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VariableIds", ids));

                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Only List-kind characteristics get item rows. Item ids come from the caller rather than
        /// being generated here, so later diffs in UpdateItemsList can match them by Id.
        /// </summary>
        private void AddItemsList(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            const string query = @"INSERT INTO PV.ItemListVariable
           (Id, DomainId, CharacteristicVariableId, Name)
     VALUES
           (@Id, @DomainId, @CharacteristicVariableId, @Name);";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics.Where(item => item.Kind == CharacteristicKind.List))
                    {
                        foreach (var item in characteristic.ItemLists)
                        {
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", characteristic.Id));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", item.Name, false));
                            
                            command.ExecuteNonQuery();
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Writes one PV.VariableExtended row for every characteristic, whatever its kind.
        /// UpdateExtendedInfos and LoadVariables depend on this row existing.
        /// </summary>
        private void AddExtendedInfos(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            const string query = @"INSERT INTO PV.VariableExtended
           (VariableId, DomainId, MaxLength, DecimalNumber, IntegerNumber, UnitName, MinValue, MaxValue)
     VALUES
           (@VariableId, @DomainId, @MaxLength, @DecimalNumber, @IntegerNumber, @UnitName, @MinValue, @MaxValue);";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", characteristic.Id));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@MaxLength", characteristic.MaxLength));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalNumber", characteristic.DecimalNumber));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IntegerNumber", characteristic.IntegerNumber));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitName", characteristic.UnitName, false));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinValue", characteristic.MinValue));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MaxValue", characteristic.MaxValue));

                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// IsVisible and IsSystem are written as integers 1 or 0, while IsVisibleInMaster is
        /// written as a bool. ReadCharacteristic reads the first two back as short compared with 1
        /// and the third as bool, so the column types must stay consistent with both methods.
        /// </summary>
        private void AddCharacteristics(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            const string query = @"INSERT INTO PV.Characteristic
           (VariableId, DomainId, CharacteristicOrder, IsVisible, IsSystem, Tooltip, IsVisibleInMaster)
     VALUES
           (@VariableId, @DomainId, @CharacteristicOrder, @IsVisible, @IsSystem, @Tooltip, @IsVisibleInMaster);";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", characteristic.Id));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CharacteristicOrder", characteristic.Order));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", characteristic.IsVisible ? 1 : 0));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSystem", characteristic.IsSystem ? 1 : 0));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Tooltip", characteristic.Tooltip, false));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsVisibleInMaster", characteristic.IsVisibleInMaster));

                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Only Id, ConceptId, Name and VariableTypeKindId come from the characteristic. The other
        /// columns are fixed to null or 0 in the SQL. The kind is stored as its enum integer, and
        /// ReadVariable turns it back into the enum with EnumValueOf.
        /// </summary>
        private void AddVariables(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            const string query = @"INSERT INTO PV.Variable
           (Id, MainVariableId, ResourceId, ConceptId, DomainId, Name, IEIsAssociable, Code, IsNaming, IsKeptInTraceMode, MaxLength, AliasCode, VariableTypeKindId, UnitVariableId, ComputedRightId, IEIsRequired)
     VALUES
           (@Id, null, null, @ConceptId, @DomainId, @Name, 0, null, 0, 0, null, null, @VariableTypeKindId, null, null, 0);";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", characteristic.Id));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", (int)characteristic.Concept));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", characteristic.Name, false));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@VariableTypeKindId", (int)characteristic.Kind));

                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Updates existing characteristics. Before the list items and species links are diffed,
        /// their current state is read from the database into oldList. Concept, kind and IsSystem
        /// are not changed by any of these steps. An empty sequence returns before anything runs.
        /// </summary>
        public void Update(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            if (!characteristics.Any())
            {
                return;
            }

            // One placeholder per id, with empty lists for the loaders to fill. A duplicate id in
            // the input makes Dictionary.Add throw before any SQL runs.
            var oldList = new Dictionary<Guid, Lanlavik.PV.Common.Characteristic.Characteristic>();
            foreach (var id in characteristics.Select(item => item.Id))
            {
                oldList.Add(id, new Lanlavik.PV.Common.Characteristic.Characteristic()
                {
                    Id = id,
                    BotanicalSpecies = new List<BotaSpe>(),
                    ItemLists = new List<ItemListVariable>()
                });
            }

            UpdateVariables(characteristics);
            if (!BR.IsSuccess)
            {
                return;
            }

            UpdateCharacteristics(characteristics);
            if (!BR.IsSuccess)
            {
                return;
            }
            UpdateExtendedInfos(characteristics);
            if (!BR.IsSuccess)
            {
                return;
            }

            // Fills oldList with the list items currently stored. The earlier steps do not touch
            // PV.ItemListVariable, so this is still the state from before the update, and
            // UpdateItemsList diffs against it.
            LoadItemLists(oldList);
            UpdateItemsList(characteristics, oldList.Values.ToList());
            if (!BR.IsSuccess)
            {
                return;
            }

            // Reads the species links now stored so UpdateBotanicalSpeciesLink can work out which
            // links to add and which to remove.
            LoadBotanicalSpeciesLink(oldList);
            UpdateBotanicalSpeciesLink(characteristics, oldList.Values.ToList());
            // Only numeric characteristics have their formatter code recomputed from the
            // characteristic. Other kinds keep the label rows written when they were added.
            UpdateLabelVariables(characteristics.Where(c => c.Kind == CharacteristicKind.Numeric));
            
        }

        /// <summary>
        /// Only the name changes. The concept and the type kind keep the values written by
        /// AddVariables.
        /// </summary>
        private void UpdateVariables(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            const string query = @"UPDATE PV.Variable
SET Name = @Name
WHERE Id = @Id
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", characteristic.Id));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", characteristic.Name, false));
                        
                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private void UpdateCharacteristics(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            const string query = @"
UPDATE PV.Characteristic
SET
    CharacteristicOrder = @CharacteristicOrder,
    IsVisible = @IsVisible,
    Tooltip = @Tooltip,
    IsVisibleInMaster = @IsVisibleInMaster
WHERE VariableId = @VariableId AND DomainId = @DomainId;

DELETE PV.LabelVariableDescription
WHERE @IsVisible = 0 AND LabelVariableId = @VariableId AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", characteristic.Id));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CharacteristicOrder", characteristic.Order));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", characteristic.IsVisible ? 1 : 0));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Tooltip", characteristic.Tooltip, false));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsVisibleInMaster", characteristic.IsVisibleInMaster));

                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// The key is the characteristic id and the value is the new master flag. The IsVisible = 1
        /// condition leaves hidden characteristics unchanged even when the dictionary asks for
        /// true.
        /// </summary>
        public void UpdateCharacteristicsVisibilityInMaster(Dictionary<Guid, bool> characteristicsVisibility)
        {
            const string query =
                @"
UPDATE PV.Characteristic
SET IsVisibleInMaster = @IsVisibleInMaster
WHERE VariableId = @VariableId
AND DomainId = @DomainId
AND IsVisible = 1 ;";
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var visibility in characteristicsVisibility)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", visibility.Key));
                        command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsVisibleInMaster", visibility.Value));

                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Only updates an existing PV.VariableExtended row. If a characteristic has no such row,
        /// the UPDATE affects nothing and no row is created.
        /// </summary>
        private void UpdateExtendedInfos(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            const string query = @"UPDATE PV.VariableExtended
SET MaxLength = @MaxLength, 
DecimalNumber = @DecimalNumber, 
IntegerNumber = @IntegerNumber, 
UnitName = @UnitName,
MinValue = @MinValue,
MaxValue = @MaxValue
WHERE VariableId = @VariableId
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", characteristic.Id));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@MaxLength", characteristic.MaxLength));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalNumber", characteristic.DecimalNumber));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IntegerNumber", characteristic.IntegerNumber));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitName", characteristic.UnitName, false));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinValue", characteristic.MinValue));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MaxValue", characteristic.MaxValue));

                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// An empty sequence returns before any session opens. Characteristics that have no label
        /// row, such as those added under a concept other than SpreadingInput, are matched by no
        /// row, so the UPDATE changes nothing for them.
        /// </summary>
        private void UpdateLabelVariables(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            if (!characteristics.Any())
            {
                return;
            }

            const string query = @"UPDATE PV.LabelVariable
SET FormatterCode = @FormatterCode
WHERE LabelVariableId = @Id
AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var characteristic in characteristics)
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", characteristic.Id));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@FormatterCode", CharacteristicRuleService.GetFormatterCodeToNumeric(characteristic), false));

                        command.ExecuteNonQuery();
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Diffs each characteristic's new items against the stored ones by Id, all in one session.
        /// For example, stored {A, B} and new {B, C} renames B, inserts C, deletes A, and removes
        /// stored values equal to A's id text. A characteristic with no entry in oldCharacteristics
        /// is skipped.
        /// </summary>
        private void UpdateItemsList(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics, List<Lanlavik.PV.Common.Characteristic.Characteristic> oldCharacteristics)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                foreach (var characteristic in characteristics)
                {
                    var oldCharacteristic = oldCharacteristics.FirstOrDefault(item => Equals(item.Id, characteristic.Id));
                    if (oldCharacteristic?.ItemLists != null)
                    {
                        // These Where sequences are deferred and are enumerated when the helpers
                        // iterate them. deletedItemLists is enumerated twice, but both passes read
                        // only in-memory lists, so they yield the same items.
                        var updatedItemLists = characteristic.ItemLists.Where(item => oldCharacteristic.ItemLists.Select(item2 => item2.Id).Contains(item.Id));
                        var insertedItemLists = characteristic.ItemLists.Where(item => !oldCharacteristic.ItemLists.Select(item2 => item2.Id).Contains(item.Id));
                        var deletedItemLists = oldCharacteristic.ItemLists.Where(item => !characteristic.ItemLists.Select(item2 => item2.Id).Contains(item.Id));

                        UpdateItemsList(updatedItemLists, session);
                        InsertItemsList(insertedItemLists, characteristic.Id, session);
                        DeleteItemsList(deletedItemLists, session);
                        // The stored value of a list characteristic is the item id as a string.
                        // Rows in the four value tables whose Value equals a deleted item's id
                        // text are removed, matched on that text and the domain only.
                        DeleteUsedCharacteristicValues(deletedItemLists.Select(item => item.Id.ToString()), session);
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Like the other static helpers, it runs on the caller's session and does not complete it.
        /// Completing the session is left to the calling method.
        /// </summary>
        private static void DeleteUsedCharacteristicValues(IEnumerable<string> deletedValueIds, DataAccessSession<SqlDataExceptionHandlerCharacteristic> session)
        {
            const string query = @"
DELETE FROM PV.Movement_Characteristic
WHERE Value IN (SELECT code FROM @ValueIds)
AND DomainId = @DomainId ;

DELETE FROM PV.Plot_Characteristic
WHERE Value IN (SELECT code FROM @ValueIds)
AND DomainId = @DomainId ;

DELETE FROM PV.Farm_Characteristic
WHERE Value IN (SELECT code FROM @ValueIds)
AND DomainId = @DomainId ;

DELETE FROM PV.SpreadingUnit_Characteristic
WHERE Value IN (SELECT code FROM @ValueIds)
AND DomainId = @DomainId ;";

            using (var command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@ValueIds", deletedValueIds));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Renames items that exist both in the database and in the new list. Ids and
        /// characteristics stay the same.
        /// </summary>
        private static void UpdateItemsList(IEnumerable<ItemListVariable> updatedItemLists, DataAccessSession<SqlDataExceptionHandlerCharacteristic> session)
        {
            const string query = @"UPDATE PV.ItemListVariable
SET Name = @Name
WHERE Id = @Id
AND DomainId = @DomainId;";

            using (var command = session.CreateSqlCommand(query))
            {
                foreach (var item in updatedItemLists)
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", item.Name, false));
                                            
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes items one at a time by Id. The values that pointed at them are cleared
        /// separately by DeleteUsedCharacteristicValues.
        /// </summary>
        private static void DeleteItemsList(IEnumerable<ItemListVariable> deletedItemLists, DataAccessSession<SqlDataExceptionHandlerCharacteristic> session)
        {
            const string query = @"DELETE FROM PV.ItemListVariable
WHERE Id = @Id
AND DomainId = @DomainId;";

            using (var command = session.CreateSqlCommand(query))
            {
                foreach (var item in deletedItemLists)
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                                            
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts the new items under the given characteristic id, keeping the Ids supplied by the
        /// caller.
        /// </summary>
        private static void InsertItemsList(IEnumerable<ItemListVariable> insertedItemLists, Guid id, DataAccessSession<SqlDataExceptionHandlerCharacteristic> session)
        {
            const string query = @"INSERT INTO PV.ItemListVariable
(Id, DomainId, CharacteristicVariableId, Name)
VALUES
(@Id, @DomainId, @CharacteristicVariableId, @Name);";

            using (var command = session.CreateSqlCommand(query))
            {
                foreach (var item in insertedItemLists)
                {
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", id));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", item.Name, false));
                    
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Diffs species links by species Id, one characteristic at a time. A link carries no other
        /// data, so links are only inserted or deleted, never updated. For each removed species,
        /// the movement values of this characteristic recorded on harvests of that species are also
        /// deleted.
        /// </summary>
        private void UpdateBotanicalSpeciesLink(IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics, List<Lanlavik.PV.Common.Characteristic.Characteristic> oldCharacteristics)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                foreach (var characteristic in characteristics)
                {
                    var oldCharacteristic = oldCharacteristics.FirstOrDefault(item => Equals(item.Id, characteristic.Id));

                    if (oldCharacteristic?.BotanicalSpecies != null)
                    {
                        var insertedIds = characteristic.BotanicalSpecies.Where(item => !oldCharacteristic.BotanicalSpecies.Select(item2 => item2.Id).Contains(item.Id));
                        var deletedIds = oldCharacteristic.BotanicalSpecies.Where(item => !characteristic.BotanicalSpecies.Select(item2 => item2.Id).Contains(item.Id));

                        InsertBotaSpe(insertedIds, characteristic.Id, session);
                        DeleteBotaSpe(deletedIds, characteristic.Id, session);
                        // Reuses the deferred deletedIds sequence. It is built from in-memory
                        // lists, so it yields the same species as in the link deletion above.
                        DeleteHarvestMovementCharacteristicValues(deletedIds, characteristic.Id, session);
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Adds links for the species that are new to this characteristic.
        /// </summary>
        private static void InsertBotaSpe(IEnumerable<BotaSpe> insertedBotaSpe, Guid id, DataAccessSession<SqlDataExceptionHandlerCharacteristic> session)
        {
            const string query = @"INSERT INTO PV.Characteristic_BotanicalSpecies
(CharacteristicVariableId, BotanicalSpeciesId, DomainId)
VALUES
(@CharacteristicVariableId, @BotanicalSpeciesId, @DomainId);";

            using (var command = session.CreateSqlCommand(query))
            {
                foreach (var botanicalSpecy in insertedBotaSpe)
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpecy.Id));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", id));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes the links for species that are no longer in the characteristic's list.
        /// </summary>
        private static void DeleteBotaSpe(IEnumerable<BotaSpe> deletedBotaSpe, Guid id, DataAccessSession<SqlDataExceptionHandlerCharacteristic> session)
        {
            const string query = @"DELETE FROM PV.Characteristic_BotanicalSpecies
WHERE CharacteristicVariableId = @CharacteristicVariableId
AND BotanicalSpeciesId = @BotanicalSpeciesId
AND DomainId = @DomainId;";

            using (var command = session.CreateSqlCommand(query))
            {
                foreach (var botanicalSpecy in deletedBotaSpe)
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", id));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpecy.Id));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes values only where the movement's harvest has the removed species. For example,
        /// removing species 7 from characteristic X deletes X's values on species-7 harvests and
        /// keeps X's values on other harvests.
        /// </summary>
        private static void DeleteHarvestMovementCharacteristicValues(IEnumerable<BotaSpe> deletedBotaSpe, Guid id, DataAccessSession<SqlDataExceptionHandlerCharacteristic> session)
        {
            const string query = @"DELETE PV.Movement_Characteristic
FROM PV.Movement_Characteristic MC
INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON (MC.ActionSupport_HarvestMovementId = ASHM.Id AND MC.DomainId = ASHM.DomainId)
INNER JOIN PV.Harvest H ON (ASHM.HarvestId = H.Id AND ASHM.DomainId = H.DomainId)
WHERE MC.DomainId = @DomainId
AND MC.CharacteristicVariableId = @CharacteristicVariableId
AND H.BotanicalSpeciesId = @BotanicalSpeciesId;";

            using (var command = session.CreateSqlCommand(query))
            {
                foreach (var botanicalSpecy in deletedBotaSpe)
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", id));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpecy.Id));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same data as InternalLoad, but as a list sorted by Name.
        /// </summary>
        public List<Lanlavik.PV.Common.Characteristic.Characteristic> Load(CharacteristicFilter filter)
        {
            return InternalLoad(filter).Values.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Loads in stages. LoadCharacteristics decides which ids exist, and the later stages only
        /// fill in the entries it created. After the first failure the method returns the
        /// dictionary as filled so far.
        /// </summary>
        public Dictionary<Guid, Lanlavik.PV.Common.Characteristic.Characteristic> InternalLoad(CharacteristicFilter filter)
        {
            var dic = new Dictionary<Guid, Lanlavik.PV.Common.Characteristic.Characteristic>();

            // The third argument is true only while a sync action other than None is running for
            // the Characteristic concept. LoadCharacteristics then forces Standard loading mode
            // for the duration of the call.
            LoadCharacteristics(dic, 
                filter,
                SyncSqlQueryService.GetSyncAction() != SyncAction.None && SyncSqlQueryService.CurrentSyncContext.SyncConcept == SyncConcept.Characteristic);

            if (!BR.IsSuccess)
            {
                return dic;
            }

            LoadVariables(dic, filter);
            if (!BR.IsSuccess)
            {
                return dic;
            }

            LoadBotanicalSpeciesLink(dic);
            if (!BR.IsSuccess)
            {
                return dic;
            }

            LoadItemLists(dic);
            return dic;
        }

        /// <summary>
        /// Maps each movement to the visible Intake characteristics linked to the botanical species
        /// of its harvest. For example, a movement whose harvest has species 7 receives every
        /// loaded characteristic whose species list contains 7. Movements with no harvest row are
        /// left out of the result. Duplicate movement ids would make result.Add throw.
        /// </summary>
        public Dictionary<Guid,List<Lanlavik.PV.Common.Characteristic.Characteristic>> LoadFromMovements(IEnumerable<Guid> movementIds)
        {
            var movementBotanicalSpeciesIds = GetBotanicalSpeciesIds(movementIds);

            var characteristicFilter = new CharacteristicFilter() { LoadingLevel = LoadingLevel.FullDetailed, Concept = Concept.Intake, //Concept à mettre en dur pour la construction du filtre
                BotanicalSpeciesIds = movementBotanicalSpeciesIds.Values.ToList(), GetVisiblesOnly = true };

            var characteristics = InternalLoad(characteristicFilter);
            var result = new Dictionary<Guid, List<Lanlavik.PV.Common.Characteristic.Characteristic>>();

            foreach (var movementId in movementIds)
            {
                // Movements that GetBotanicalSpeciesIds did not return are left out of the result
                // rather than mapped to an empty list.
                if (movementBotanicalSpeciesIds.TryGetValue(movementId, out int botanicalSpeciesId))
                {
                    result.Add(movementId, characteristics.Values
                        .Where(item => item.BotanicalSpecies.Select(bota => bota.Id).Contains(botanicalSpeciesId)).ToList());
                }
            }
            return result;
        }

        /// <summary>
        /// Pairs each movement's characteristic definitions with its stored values. Value is null
        /// when the movement has no stored value for a characteristic. The ItemLists property is
        /// assigned the loaded characteristic's own list object.
        /// </summary>
        internal Dictionary<Guid, List<Lanlavik.PV.Common.Harvest.Characteristic.MovementCharacteristic>> LoadFromMovements(IList<Guid> movementIds)
        {
            var result = new Dictionary<Guid, List<Lanlavik.PV.Common.Harvest.Characteristic.MovementCharacteristic>>();
            // A HashSet is not an IList, so this call goes to the public overload that takes
            // IEnumerable. Building the set also removes duplicate movement ids.
            var characteristicsByMovements = LoadFromMovements(new HashSet<Guid>(movementIds));

            var movementCharacteristicValues =
                new HarvestMovementDalLoader(BR, Connect).LoadCharacteristicValues(new HashSet<Guid>(movementIds), true);

            foreach (var pair in characteristicsByMovements)
            {
                var movementId = pair.Key;
                // A movement with no stored values gets an empty list, so every characteristic for
                // it ends up with a null Value.
                if (!movementCharacteristicValues.TryGetValue(movementId, out var characteristicValues))
                {
                    characteristicValues = new List<CharacteristicValue>();
                }

                var movementCharacteristics = new List<MovementCharacteristic>();
                foreach (var characteristic in pair.Value)
                {
                    var movementCharacteristic = new MovementCharacteristic();
                    movementCharacteristic.CharacteristicId = characteristic.Id;
                    movementCharacteristic.DecimalNumber = characteristic.DecimalNumber;
                    movementCharacteristic.IntegerNumber = characteristic.IntegerNumber;
                    movementCharacteristic.Kind = characteristic.Kind;
                    movementCharacteristic.MaxLength = characteristic.MaxLength;
                    movementCharacteristic.MovementId = movementId;
                    movementCharacteristic.Name = characteristic.Name;
                    movementCharacteristic.UnitName = characteristic.UnitName;
                    movementCharacteristic.ItemLists = characteristic.ItemLists;
                    movementCharacteristic.IsVisible = characteristic.IsVisible;

                    var value = characteristicValues.FirstOrDefault(item => item.CharacteristicId == characteristic.Id);
                    movementCharacteristic.Value = value?.Value;

                    movementCharacteristics.Add(movementCharacteristic);
                }
                result.Add(movementId, movementCharacteristics);
            }
            return result;
        }

        /// <summary>
        /// Maps each movement id to the botanical species of the harvest it belongs to, through the
        /// join on HarvestId and DomainId.
        /// </summary>
        private Dictionary<Guid, int> GetBotanicalSpeciesIds(IEnumerable<Guid> movementIds)
        {
            const string query = @"SELECT H.BotanicalSpeciesId, ASHM.Id
FROM PV.ActionSupport_HarvestMovement ASHM
INNER JOIN PV.Harvest H ON(ASHM.HarvestId = H.Id AND ASHM.DomainId = H.DomainId)
WHERE H.DomainId = @DomainId
AND ASHM.Id IN (SELECT Id FROM @Ids)";

            var result = new Dictionary<Guid, int>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", movementIds));

                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            result.Add(dataReader.GetGuidValue("Id"), dataReader.GetValue<int>("BotanicalSpeciesId"));
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Counts the characteristics of the domain given by CreateLanlavikDomainIdParameter, not
        /// the current domain. The session is completed before the value is returned from inside
        /// the using block.
        /// </summary>
        public int CountReferentialData()
        {
            const string query = @"SELECT COUNT(1) FROM PV.Characteristic C WHERE C.DomainId = @DomainId";

            int result = 0;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    result = (int)command.ExecuteScalar().CommandResultAsInt;

                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
                return result;
            }
        }

        /// <summary>
        /// Reads the PV.Characteristic rows selected by the filter. When isStandard is true, the
        /// sync context's loading mode is switched to Standard and restored in the finally block,
        /// even if an exception is thrown. A duplicate VariableId in the results would make the
        /// dictionary Add throw.
        /// </summary>
        private void LoadCharacteristics(Dictionary<Guid, Lanlavik.PV.Common.Characteristic.Characteristic> characteristicDic, CharacteristicFilter filter, bool isStandard)
        {
            var loadingMode = LoadingMode.Standard;
            try
            {
                if (isStandard)
                {
                    loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Standard;
                }

                // Stays 0 unless the filter keeps all data. In that case it is the threshold value
                // for characteristics, and any error from reading it is merged into BR.
                var lastId = 0;
                if (filter.FilterInfoLevels == FilterInfoLevels.KeepAllData)
                {
                    var result = new BusinessResult();
                    lastId = ThresholdService.GetThresholdValue(ThresholdConcept.Characteristic, null, result);
                    BR.Merge(result);
                }
                var characteristicQuery = BuildLoadCharacteristicQuery(filter);

                using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
                {
                    using (var command = session.CreateSqlCommand(characteristicQuery))
                    {
                        SetLoadCharacteristicsCommandParameters(command, filter);
                        // SqlQueryService receives the table, alias, key column, lastId and filter
                        // and finishes the command before it is executed.
                        SqlQueryService.CompleteQuery(command, "PV.Characteristic", "C", "VariableId", lastId, filter);

                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                Lanlavik.PV.Common.Characteristic.Characteristic characteristic;

                                // During a delete sync only the id is read. The other properties
                                // keep their defaults and the lists stay null.
                                if (SyncSqlQueryService.GetSyncAction() == SyncAction.Delete)
                                {
                                    characteristic = new Lanlavik.PV.Common.Characteristic.Characteristic()
                                    {
                                        Id = dataReader.GetGuidValue("VariableId")
                                    };
                                }
                                else
                                {
                                    characteristic = ReadCharacteristic(dataReader);
                                }
                                characteristicDic.Add(characteristic.Id, characteristic);
                            }

                            if (filter.FilterInfoLevels == FilterInfoLevels.KeepAllData)
                            {
                                // Under KeepAllData, the loaded ids are handed to SaveLastEntityId
                                // together with the threshold read at the start.
                                SyncSqlQueryService.SaveLastEntityId(characteristicDic.Values.ToList(), item => item.Id, lastId);
                            }
                        }
                    }
                    if (BR.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            finally
            {
                if (isStandard)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;
                }
            }
        }

        /// <summary>
        /// Copies the name, kind and numeric settings into entries that already exist. The query
        /// selects only ids that are keys of the dictionary. The INNER JOIN on VariableExtended
        /// means a characteristic without an extended row keeps its defaults. The domain is chosen
        /// the same way as in LoadCharacteristics.
        /// </summary>
        private void LoadVariables(Dictionary<Guid, Lanlavik.PV.Common.Characteristic.Characteristic> characteristicDic, CharacteristicFilter filter)
        {
            string query = BuildLoadVariablesQuery();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    SetLoadVariablesCommandParameters(command, characteristicDic.Keys.ToList(), filter);

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Lanlavik.PV.Common.Characteristic.Characteristic characteristic = ReadVariable(dataReader);

                            characteristicDic[characteristic.Id].IntegerNumber = characteristic.IntegerNumber;
                            characteristicDic[characteristic.Id].DecimalNumber = characteristic.DecimalNumber;
                            characteristicDic[characteristic.Id].Kind = characteristic.Kind;
                            characteristicDic[characteristic.Id].MaxLength = characteristic.MaxLength;
                            characteristicDic[characteristic.Id].Name = characteristic.Name;
                            characteristicDic[characteristic.Id].UnitName = characteristic.UnitName;
                            characteristicDic[characteristic.Id].MinValue = characteristic.MinValue;
                            characteristicDic[characteristic.Id].MaxValue = characteristic.MaxValue;
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// IsVisible and IsSystem are read as short and compared with 1. A null ConceptId becomes 0
        /// and is passed to EnumValueOf as its invariant-culture string. The lists start empty so
        /// the later loaders can add to them.
        /// </summary>
        private static Lanlavik.PV.Common.Characteristic.Characteristic ReadCharacteristic(DataAccessReaderResult reader)
        {
            return new Lanlavik.PV.Common.Characteristic.Characteristic()
            {
                Id = reader.GetGuidValue("VariableId"),
                IsVisible = reader.GetValue<short>("IsVisible") == 1,
                IsVisibleInMaster = reader.GetValue<bool>("IsVisibleInMaster"),
                IsSystem = reader.GetValue<short>("IsSystem") == 1,
                Order = reader.GetValue<int>("CharacteristicOrder"),
                Tooltip = reader.GetStringValue("Tooltip"),
                Concept = EnumHelperPV.EnumValueOf<Concept>(reader.GetNullableValue<int>("ConceptId").GetValueOrDefault().ToString(CultureInfo.InvariantCulture)),
                BotanicalSpecies = new List<BotaSpe>(),
                ItemLists = new List<ItemListVariable>()
            };
        }
        /// <summary>
        /// Builds a temporary object. LoadVariables copies only some of its fields into the
        /// existing dictionary entry.
        /// </summary>
        private static Lanlavik.PV.Common.Characteristic.Characteristic ReadVariable(DataAccessReaderResult reader)
        {
            return new Lanlavik.PV.Common.Characteristic.Characteristic()
            {
                Id = reader.GetGuidValue("Id"),
                DecimalNumber = reader.GetNullableValue<short>("DecimalNumber"),
                IntegerNumber = reader.GetNullableValue<short>("IntegerNumber"),
                Kind = EnumHelperPV.EnumValueOf<CharacteristicKind>(reader.GetValue<int>("VariableTypeKindId").ToString(CultureInfo.InvariantCulture)),
                MaxLength = reader.GetNullableValue<short>("MaxLength"),
                Name = reader.GetStringValue("Name"),
                UnitName = reader.GetStringValue("UnitName"),
                MinValue = reader.GetNullableValue<decimal>("MinValue"),
                MaxValue = reader.GetNullableValue<decimal>("MaxValue"),
                BotanicalSpecies = new List<BotaSpe>(),
                ItemLists = new List<ItemListVariable>()
            };

        }

        private void SetLoadCharacteristicsCommandParameters(DataAccessCommand command, CharacteristicFilter filter)
        {
            if (((int)filter.DataKinds & (int)DataKinds.Global) == (int)DataKinds.Global)
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }
            if (filter.LoadingLevel == LoadingLevel.Detail && filter.Ids.Any())
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.Ids));
            }

            if (filter.BotanicalSpeciesIds != null && filter.BotanicalSpeciesIds.Any())
            {
                // Resolves the species filter to a set of characteristic ids with a separate
                // query, opening its own session while the outer one is still open.
                var charactIdsForFilter = BotanicalSpeciesFilter(filter.BotanicalSpeciesIds);
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FilterIds", charactIdsForFilter));
            }

            if (filter.DisplayOnlyUsedBotanicalSpecies)
            {
                var charactIdsWithBotaSpeUsed = OnlyUsedBotanicalSpecies();
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OnlyUsedIds", charactIdsWithBotaSpeUsed));
            }

            if (filter.Concept != Concept.None)
            {
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", (int)filter.Concept));
            }
        }

        /// <summary>
        /// Chooses the domain with the same Global-bit test as
        /// SetLoadCharacteristicsCommandParameters, so both stages read from the same domain.
        /// </summary>
        private static void SetLoadVariablesCommandParameters(DataAccessCommand command, List<Guid> ids, CharacteristicFilter filter)
        {
            if (((int)filter.DataKinds & (int)DataKinds.Global) == (int)DataKinds.Global)
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
        }

        /// <summary>
        /// Optional clauses are added under the same conditions as their parameters.
        /// GetVisiblesOnly adds a visibility filter only when it is true. Null and false both load
        /// hidden and visible characteristics alike.
        /// </summary>
        private static string BuildLoadCharacteristicQuery(CharacteristicFilter filter)
        {
            StringBuilder bldr = new StringBuilder();
            bldr.AppendLine("@SELECT C.VariableId, C.CharacteristicOrder, C.IsSystem, C.IsVisible, C.IsVisibleInMaster, C.Tooltip, V.ConceptId");
            bldr.AppendLine("@FROM PV.Characteristic C");
            bldr.AppendLine("INNER JOIN PV.Variable V ON (C.VariableId = V.Id AND C.DomainId = V.DomainId)");
            bldr.AppendLine("@WHERE C.DomainId = @DomainId");
            if (filter.LoadingLevel == LoadingLevel.Detail && filter.Ids.Any())
            {
                bldr.AppendLine("AND C.VariableId IN (SELECT Id FROM @Ids)");
            }

            if (filter.BotanicalSpeciesIds != null && filter.BotanicalSpeciesIds.Any())
            {
                bldr.AppendLine("AND C.VariableId IN (SELECT Id FROM @FilterIds)");
            }

            if (filter.DisplayOnlyUsedBotanicalSpecies)
            {
                bldr.AppendLine("AND C.VariableId IN (SELECT Id FROM @OnlyUsedIds)");
            }

            if (filter.GetVisiblesOnly != null)
            {
                if (filter.GetVisiblesOnly.Value) bldr.AppendLine("AND C.IsVisible = 1");
            }

            if (filter.Concept != Concept.None)
            {
                bldr.AppendLine("AND V.ConceptId = @ConceptId");
            }

            return bldr.ToString();
        }

        private static string BuildLoadVariablesQuery()
        {
            StringBuilder bldr = new StringBuilder();
            
            bldr.AppendLine("SELECT V.Id, V.Name, V.VariableTypeKindId, VE.DecimalNumber, VE.IntegerNumber, VE.MaxLength, VE.UnitName, VE.MinValue, VE.MaxValue");
            bldr.AppendLine("FROM PV.Variable V");
            bldr.AppendLine("INNER JOIN PV.VariableExtended VE ON (V.Id = VE.VariableId AND V.DomainId = VE.DomainId)");
            bldr.AppendLine("WHERE V.DomainId = @DomainId");
            bldr.AppendLine("AND V.Id IN (SELECT Id FROM @Ids)");
            
            return bldr.ToString();
        }

        /// <summary>
        /// Returns the characteristics linked to at least one botanical species that some harvest
        /// in the current domain uses.
        /// </summary>
        private HashSet<Guid> OnlyUsedBotanicalSpecies()
        {
            string query = $@"
SELECT DISTINCT CharacteristicVariableId 
FROM PV.Characteristic_BotanicalSpecies
INNER JOIN PV.Harvest ON PV.Harvest.BotanicalSpeciesId = PV.Characteristic_BotanicalSpecies.BotanicalSpeciesId
                     AND PV.Harvest.DomainId = PV.Characteristic_BotanicalSpecies.DomainId
WHERE PV.Characteristic_BotanicalSpecies.DomainId = @DomainId;
";
            HashSet<Guid> guids = new HashSet<Guid>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid guid = dataReader.GetGuidValue("CharacteristicVariableId");

                            guids.Add(guid);
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            return guids;
        }

        /// <summary>
        /// Returns the characteristics linked to any of the given species. The HashSet collapses a
        /// characteristic that matches several species into a single id.
        /// </summary>
        private HashSet<Guid> BotanicalSpeciesFilter(List<int> botanicalSpeciesIds)
        {
            string query = $@"
SELECT CharacteristicVariableId 
FROM PV.Characteristic_BotanicalSpecies
WHERE PV.Characteristic_BotanicalSpecies.BotanicalSpeciesId IN (SELECT Id FROM @BotanicalSpeciesIds)
AND PV.Characteristic_BotanicalSpecies.DomainId = @DomainId;
";
            HashSet<Guid> guids = new HashSet<Guid>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@BotanicalSpeciesIds", botanicalSpeciesIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid guid = dataReader.GetGuidValue("CharacteristicVariableId");

                            guids.Add(guid);
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            return guids;
        }

        /// <summary>
        /// Adds a BotaSpe holding only its Id to each listed characteristic. The entries'
        /// BotanicalSpecies lists must be non-null, which ReadCharacteristic and the Update
        /// placeholders ensure.
        /// </summary>
        private void LoadBotanicalSpeciesLink(Dictionary<Guid, Lanlavik.PV.Common.Characteristic.Characteristic> characteristicDic)
        {
            string query = BuildLoadBotanicalSpeciesLinkQuery();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    SetCommandParameters(command, characteristicDic.Keys.ToList());

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid characteristicId = dataReader.GetGuidValue("CharacteristicVariableId");
                            int botanicalSpeciesId = dataReader.GetValue<int>("BotanicalSpeciesId");

                            characteristicDic[characteristicId].BotanicalSpecies.Add(new BotaSpe() { Id = botanicalSpeciesId });
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Shared by the species and item loaders. Both filter on the current domain and on the
        /// dictionary keys.
        /// </summary>
        private static void SetCommandParameters(DataAccessCommand command, List<Guid> ids)
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
        }

        private static string BuildLoadBotanicalSpeciesLinkQuery()
        {
            StringBuilder bldr = new StringBuilder();
            bldr.AppendLine("SELECT CharacteristicVariableId, BotanicalSpeciesId");
            bldr.AppendLine("FROM PV.Characteristic_BotanicalSpecies");
            bldr.AppendLine("WHERE DomainId = @DomainId");
            bldr.AppendLine("AND CharacteristicVariableId IN (SELECT Id FROM @Ids);");

            return bldr.ToString();
        }

        /// <summary>
        /// Adds the stored list items to each characteristic entry. Update uses this to capture the
        /// state before its diff.
        /// </summary>
        private void LoadItemLists(Dictionary<Guid, Lanlavik.PV.Common.Characteristic.Characteristic> characteristicDic)
        {
            string query = BuildLoadItemListQuery();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    SetCommandParameters(command, characteristicDic.Keys.ToList());

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid characteristicId = dataReader.GetGuidValue("CharacteristicVariableId");
                            Guid id = dataReader.GetGuidValue("Id");
                            string name = dataReader.GetStringValue("Name");

                            characteristicDic[characteristicId].ItemLists.Add(new ItemListVariable() { Id = id, Name = name });
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private static string BuildLoadItemListQuery()
        {
            StringBuilder bldr = new StringBuilder();
            bldr.AppendLine("SELECT Id, CharacteristicVariableId, Name");
            bldr.AppendLine("FROM PV.ItemListVariable");
            bldr.AppendLine("WHERE DomainId = @DomainId");
            bldr.AppendLine("AND CharacteristicVariableId IN (SELECT Id FROM @Ids);");

            return bldr.ToString();
        }

        /// <summary>
        /// Applies the same precedence as LoadLookupItemListVariables: Detail with ids, then
        /// Unique, then CharacteristicId. Only one of the three clauses is ever added.
        /// </summary>
        private static string BuildLoadLookupItemListQuery(LookupCharacteristicValueFilter filter)
        {
            StringBuilder bldr = new StringBuilder();
            bldr.AppendLine("SELECT Id, CharacteristicVariableId, Name");
            bldr.AppendLine("FROM PV.ItemListVariable");
            bldr.AppendLine("WHERE DomainId = @DomainId");
            if (filter.LoadingLevel == LoadingLevel.Detail && filter.IdsToLoad != null && filter.IdsToLoad.Any())
            {
                bldr.AppendLine("AND Id IN (SELECT Id FROM @Ids)");
            }
            else if (filter.LoadingLevel == LoadingLevel.Unique)
            {
                bldr.AppendLine("AND Id = @Id");
            }
            else if (!GuidHelper.IsNullOrEmpty(filter.CharacteristicId))
            {
                bldr.AppendLine("AND CharacteristicVariableId = @CharacteristicVariableId");
            }
            
            bldr.AppendLine("ORDER BY CharacteristicVariableId, Name");

            return bldr.ToString();
        }

        public static string BuildIsExistingWithSameNameAndDifferentIdQuery()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("IF EXISTS (SELECT 1 FROM PV.Variable WHERE DomainId = @DomainId AND ConceptId = @ConceptId AND Name = @Name AND Id <> @Id)");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    SELECT 1 AS IsExisting");
            builder.AppendLine("END");
            builder.AppendLine("ELSE");
            builder.AppendLine("BEGIN");
            builder.AppendLine("    SELECT 0 AS IsExisting");
            builder.Append("END");
            return builder.ToString();
        }

        /// <summary>
        /// Checks, within the current domain and the given concept, whether another characteristic
        /// already uses this name, excluding the characteristic itself. Invalid arguments throw
        /// before any session opens. The result stays false if no row is read.
        /// </summary>
        public bool IsExistingWithSameNameAndDifferentId(Guid characId, string characName, Concept concept)
        {
            if (Equals(characId, Guid.Empty))
            {
                throw new ArgumentException("characId should not be empty !");
            }
            if (string.IsNullOrWhiteSpace(characName))
            {
                throw new ArgumentException("characName should not be null, empty or white space !");
            }
            if (concept.Equals(Concept.None))
            {
                throw new ArgumentException("concept should be set !");
            }
            if (BR == null)
            {
                throw new InvalidOperationException("BR should be set !");
            }

            bool result = false;
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(BuildIsExistingWithSameNameAndDifferentIdQuery()))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@ConceptId", concept.GetDataValue(), false));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", characName, false));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", characId));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        if (dataReader.Read())
                        {
                            result = SqlQueryService.GetInt32FromDataReader(dataReader, "IsExisting") > 0;
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the distinct names for the concept in ascending order. GROUP BY folds repeated
        /// names into one row, and the count column is not read. Errors in BR are merged into the
        /// returned result.
        /// </summary>
        public BusinessResult<List<string>> GetCharacteristicsName(Concept concept)
        {
            if (concept.Equals(Concept.None))
            {
                throw new ArgumentException("concept should be set !");
            }

            var result = new BusinessResult<List<string>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                string query = $@"SELECT V.Name AS Name, COUNT(1) AS Occurence FROM PV.Variable V WHERE V.ConceptId = @ConceptId AND V.DomainId = @DomainId GROUP BY V.Name ORDER BY Name ASC";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@ConceptId", concept.GetDataValue(), false));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        result.Value = new List<string>();

                        while (dataReader.Read())
                        {
                            result.Value.Add(dataReader.GetString(0));
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            result.Merge(BR);

            return result;
        }

        /// <summary>
        /// Copies every characteristic of the Lanlavik domain into the current domain under new
        /// ids. A table variable maps each old id to its new one, and the parent tables are filled
        /// before the dependent ones. List items also get new ids. The first four inserts have no
        /// column list, so their SELECT order must match each table's column order.
        /// </summary>
        public void DuplicateCharacteristics()
        {
            string query =
                $@"DECLARE @NewCaractIds TABLE (OldId uniqueidentifier, Id uniqueidentifier, DomainId int)

INSERT INTO @NewCaractIds
SELECT C.VariableId, NEWID(), @DomainId
FROM PV.Characteristic C
WHERE C.DomainId = @LanlavikDomainId

INSERT INTO PV.Variable
SELECT N.Id, V.MainVariableId, V.ResourceId, V.ConceptId, N.DomainId, {SqlQueryService.GetResourceString("V.ResourceId","Name")}, V.IEIsAssociable, V.Code, V.IsNaming, V.IsKeptInTraceMode, V.MaxLength
	, V.AliasCode, V.VariableTypeKindId, V.UnitVariableId, V.ComputedRightId, V.IEIsRequired
FROM PV.Variable V
INNER JOIN @NewCaractIds N ON V.Id = N.OldId

INSERT INTO PV.Characteristic
SELECT N.Id, N.DomainId, C.CharacteristicOrder, C.IsVisible, C.IsSystem, C.Tooltip, C.IsVisibleInMaster
FROM PV.Characteristic C
INNER JOIN @NewCaractIds N ON C.VariableId = N.OldId

INSERT INTO PV.VariableExtended
SELECT N.Id, N.DomainId, VE.MaxLength, VE.DecimalNumber, VE.IntegerNumber, VE.UnitName, VE.MinValue, VE.MaxValue
FROM PV.VariableExtended VE
INNER JOIN @NewCaractIds N ON VE.VariableId = N.OldId

INSERT INTO PV.Characteristic_BotanicalSpecies
SELECT N.Id, CBS.BotanicalSpeciesId, N.DomainId
FROM PV.Characteristic_BotanicalSpecies CBS
INNER JOIN @NewCaractIds N ON CBS.CharacteristicVariableId = N.OldId

INSERT INTO PV.ItemListVariable(Id, DomainId, CharacteristicVariableId, Name)
SELECT NEWID(), N.DomainId, N.Id, {SqlQueryService.GetResourceString("NameResourceId","Name")}
FROM PV.ItemListVariable ILV
INNER JOIN @NewCaractIds N ON ILV.CharacteristicVariableId = N.OldId

";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// The INNER JOIN means an id with no PV.Characteristic row in the domain returns no row.
        /// </summary>
        public static string BuildIsSystemQuery()
        {
            StringBuilder bldr = new StringBuilder();

            bldr.AppendLine("SELECT C.VariableId AS Id, C.IsSystem AS IsSystem");
            bldr.AppendLine("FROM PV.Characteristic C");
            bldr.AppendLine("INNER JOIN @Ids Temp ON C.VariableId = Temp.Id");
            bldr.Append("WHERE C.DomainId = @DomainId;");

            return bldr.ToString();
        }

        /// <summary>
        /// Every id starts as true and only rows that are found overwrite it. An id with no
        /// characteristic row is therefore reported as system. A duplicate id makes Dictionary.Add
        /// throw.
        /// </summary>
        public Dictionary<Guid, bool> IsSystem(IEnumerable<Guid> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException($"{ids} should be set !");
            }
            if (!ids.Any())
            {
                throw new ArgumentNullException($"{ids} should not be empty !");
            }

            Dictionary<Guid, bool> result = new Dictionary<Guid, bool>();
            foreach (Guid id in ids)
            {
                result.Add(id, true);
            }
            
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(BuildIsSystemQuery()))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            bool isSystem = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSystem") == 1;

                            result[id] = isSystem;
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Every id starts as false and becomes true as soon as any of the four value tables holds
        /// a value for it. UNION returns each id at most once.
        /// </summary>
        public Dictionary<Guid, bool> IsUsed(IEnumerable<Guid> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException($"{ids} should be set !");
            }
            if (!ids.Any())
            {
                throw new ArgumentNullException($"{ids} should not be empty !");
            }

            Dictionary<Guid, bool> result = new Dictionary<Guid, bool>();
            foreach (Guid id in ids)
            {
                result.Add(id, false);
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                string isUsedQuery = @"
SELECT CharacteristicVariableId AS Id
FROM PV.Movement_Characteristic
WHERE CharacteristicVariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId
UNION
SELECT CharacteristicVariableId AS Id
FROM PV.Plot_Characteristic
WHERE CharacteristicVariableId IN(SELECT Id FROM @Ids)
AND DomainId = @DomainId
UNION
SELECT CharacteristicVariableId AS Id
FROM PV.Farm_Characteristic
WHERE CharacteristicVariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId
UNION
SELECT CharacteristicVariableId AS Id
FROM PV.SpreadingUnit_Characteristic
WHERE CharacteristicVariableId IN (SELECT Id FROM @Ids)
AND DomainId = @DomainId
";

                using (var command = session.CreateSqlCommand(isUsedQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid characteristicId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            result[characteristicId] = true;
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a throwaway instance, so errors are reported to the supplied businessResult.
        /// </summary>
        public static void MergeMovementCharacteristics(IEnumerable<HarvestInvoiceLine> lines, ConnectBase connect, BusinessResult businessResult)
        {
            new CharacteristicDalService() { BR = businessResult, Connect = connect }.MergeMovementCharacteristics(lines);
        }

        /// <summary>
        /// Creates #MovementCharacteristics on the session's connection and adds one row per
        /// characteristic of every line. NeedStore is 0 for a null or empty value and 1 otherwise.
        /// The caller owns the returned TempTable and must keep it alive until the MERGE has run.
        /// </summary>
        private static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandlerCharacteristic> session ,IEnumerable<HarvestInvoiceLine> lines)
        {
            var tempTable = new TempTable(session.Connection, "#MovementCharacteristics", @"
CharacteristicVariableId uniqueidentifier,
ActionSupport_HarvestMovementId uniqueidentifier, 
DomainId int, 
Value nvarchar(40),
NeedStore smallint
");

            using (var command = session.CreateSqlCommand(PopulateTempTable))
            {
                foreach (var characteristic in lines.SelectMany(l => l.Characteristics))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", characteristic.CharacteristicId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionSupport_HarvestMovementId", characteristic.MovementId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // A null value is sent as a null string. Non-null values go into an
                    // nvarchar(40) column.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Value", (characteristic.Value != null) ? characteristic.Value.ToString() : null, false));

                    if (characteristic.Value == null || string.IsNullOrEmpty(characteristic.Value.ToString()))
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@NeedStore", 0));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@NeedStore", 1));
                    }
                    command.ExecuteNonQuery();
                }
            }
            return tempTable;
        }

        /// <summary>
        /// For each temp row: if no stored row exists and NeedStore is 1, a row is inserted; if a
        /// stored row exists and NeedStore is 1, its value is updated; if a stored row exists and
        /// NeedStore is 0, it is deleted; if no stored row exists and NeedStore is 0, nothing
        /// happens. SQL Server rejects a MERGE that touches one target row twice, so lines must not
        /// repeat a characteristic for the same movement.
        /// </summary>
        internal void MergeMovementCharacteristics(IEnumerable<HarvestInvoiceLine> lines)
        {
            const string mergeQuery = @"
MERGE INTO PV.Movement_Characteristic WITH (HOLDLOCK) Dst
USING #MovementCharacteristics AS Src
ON Dst.DomainId = Src.DomainId AND Dst.CharacteristicVariableId = Src.CharacteristicVariableId AND Dst.ActionSupport_HarvestMovementId = Src.ActionSupport_HarvestMovementId
WHEN NOT MATCHED AND Src.NeedStore = 1 THEN INSERT (CharacteristicVariableId, ActionSupport_HarvestMovementId, DomainId, Value) VALUES (Src.CharacteristicVariableId, Src.ActionSupport_HarvestMovementId, Src.DomainId, Src.Value)
WHEN MATCHED AND Src.NeedStore = 1 THEN UPDATE SET Value = Src.Value
WHEN MATCHED AND Src.NeedStore = 0 THEN DELETE
;
";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                // The temp table must outlive the MERGE command, so it is disposed only after the
                // command block has finished.
                using (var tempTable = GetTempTable(session, lines))
                {
                    using (var command = session.CreateSqlCommand(mergeQuery))
                    {
                        command.ExecuteNonQuery();

                        if (BR.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }
        }

        public BusinessResult<HashSet<Guid>> AreItemListUnexisting(IList<Lanlavik.PV.Common.Characteristic.DataCharacteristic> dataCharacteristics)
        {
            if (dataCharacteristics == null)
            {
                throw new ArgumentNullException($"{dataCharacteristics} should be set !");
            }
            if (!dataCharacteristics.Any())
            {
                throw new ArgumentNullException($"{dataCharacteristics} should not be empty !");
            }

            var result = new BusinessResult<HashSet<Guid>>();
            result.Value = new HashSet<Guid>();

            string areItemListUnexistingQuery = @"
SELECT C.ParentId AS Id
FROM @Characteristics C
LEFT JOIN PV.ItemListVariable ILV ON C.DomainId = ILV.DomainId AND C.PropertyId = ILV.Id AND C.ParentId = ILV.CharacteristicVariableId 
WHERE C.DomainId = @DomainId AND ILV.CharacteristicVariableId IS NULL ;";

            int domainId = SqlQueryService.GetCurrentDomainId();

            List<Tuple<Guid, Guid, int>> data = new List<Tuple<Guid, Guid, int>>();
            // Only List-kind characteristics with a non-empty value are checked. Other kinds and
            // empty values are never reported.
            foreach (var charac in dataCharacteristics.Where(charac => charac.Kind == CharacteristicKind.List && charac.Value != null && charac.Value.ToString() != string.Empty))
            {
                // Each tuple holds the selected item id, the characteristic id and the current
                // domain. The query joins PropertyId to the item Id and ParentId to its
                // CharacteristicVariableId, and reports ParentId.
                data.Add(new Tuple<Guid, Guid, int>(new Guid(charac.Value.ToString()), charac.CharacteristicId, domainId));
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(areItemListUnexistingQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidGuidDomainTableParameter("@Characteristics", data));


                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            result.Value.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "Id"));
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            result.Merge(BR);
            return result;
        }

        /// <summary>
        /// Returns the given ids that have no PV.Characteristic row in the current domain. For
        /// example, {A, B} where only A exists returns {B}. A duplicate id makes ToDictionary throw
        /// before the query runs.
        /// </summary>
        public BusinessResult<HashSet<Guid>> AreUnexisting(IEnumerable<Guid> characteristicIds)
        {
            if (characteristicIds == null)
            {
                throw new ArgumentNullException($"{characteristicIds} should be set !");
            }
            if (!characteristicIds.Any())
            {
                throw new ArgumentNullException($"{characteristicIds} should not be empty !");
            }

            var result = new BusinessResult<HashSet<Guid>>();
            result.Value = new HashSet<Guid>();

            string areUnexistingQuery = @"
SELECT I.Value AS Id
FROM @Ids I
LEFT JOIN PV.Characteristic C ON C.VariableId = I.Value AND C.DomainId = I.DomainId
WHERE I.DomainId = @DomainId AND C.VariableId IS NULL ;";

            int domainId = SqlQueryService.GetCurrentDomainId();
            var dictionary = characteristicIds.ToDictionary(item => item, item => domainId);
            using (var session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(areUnexistingQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidPerDomainTableParameter("@Ids", dictionary));


                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            result.Value.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "Id"));
                        }
                    }
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
            result.Merge(BR);
            return result;
        }
    }
}
