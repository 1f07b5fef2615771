/*
 * Reads, saves and deletes characteristic values of farms, cultivated plots and spreading units,
 * mapping each concept to its table and key columns through GetSubQueryLabels. Loading runs one
 * query that pairs each requested item with every characteristic applicable to its concept and
 * domain, filtered by botanical species for plots. It then groups the ordered rows per item and
 * turns the stored text back into typed values. Saving strips empty values, writes the rest as
 * invariant text into a connection-scoped temp table, and merges that table into the concept's
 * value table, deleting stored rows that are no longer supplied. Each operation runs in a
 * DataAccessSession that reports errors through a BusinessResult and is completed only while that
 * result stays successful.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Characteristic
{
    public static class DataCharacteristicDalHelper
    {
        /// <summary>
        /// Returns, for each item id, its applicable characteristics sorted by Name. An id whose
        /// query yields no rows is absent from the dictionary. If br is no longer successful at the
        /// end, the session is left uncompleted.
        /// </summary>
        public static Dictionary<Guid, List<DataCharacteristic>> LoadDataCharacteristic(Concept concept, HashSet<Guid> ids, ConnectBase connect, BusinessResult br)
        {
            // Only CultivatedPlot restricts characteristics to the botanical species of the plot's
            // crop.
            var withBotanicalSpeciesFilter = concept == Concept.CultivatedPlot;
            var dataCharacteristics = new Dictionary<Guid, List<DataCharacteristic>>();

            var queryLabels = GetSubQueryLabels(concept);
            using (var session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
            {
                var commandText = GetDataCharacteristicQuery(queryLabels, withBotanicalSpeciesFilter);
                using (var command = session.CreateSqlCommand(commandText))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@ConceptId", (Int32)concept);
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                    using (var reader = command.ExecuteReader())
                    {
                        var characList = new List<DataCharacteristic>();
                        // The query orders rows by item key, so each item's rows are contiguous.
                        // dataId tracks the current group and starts as Guid.Empty, so the first
                        // row flushes nothing.
                        var dataId = Guid.Empty;
                        while (reader.Read())
                        {
                            var newDataId = reader.GetGuidValue(queryLabels.TableKey);
                            // A new key flushes the previous group. The Name sort replaces the
                            // CharacteristicOrder order of the query, and because groups are
                            // contiguous each key is added only once.
                            if (!newDataId.Equals(dataId))
                            {
                                if (!GuidHelper.IsNullOrEmpty(dataId))
                                {
                                    dataCharacteristics.Add(dataId, characList.OrderBy((c) => c.Name).ToList());
                                }
                                dataId = newDataId;
                                characList = new List<DataCharacteristic>();
                            }

                            // IsVisible is read as an Int16 and counts as true only when it equals
                            // 1, while IsVisibleInMaster is read directly as a Boolean.
                            var characteristic = new DataCharacteristic
                            {
                                CharacteristicId = reader.GetValue<Guid>("VariableId"),
                                DataId = newDataId,
                                Kind = (CharacteristicKind)reader.GetValue<Int32>("Kind"),
                                IntegerNumber = reader.GetNullableValue<Int16>("IntegerNumber"),
                                DecimalNumber = reader.GetNullableValue<Int16>("DecimalNumber"),
                                MaxLength = reader.GetNullableValue<Int16>("MaxLength"),
                                Name = reader.GetStringValue("CharacteristicName"),
                                UnitName = reader.GetStringValue("UnitName"),
                                MinValue = reader.GetNullableValue<decimal>("MinValue"),
                                MaxValue = reader.GetNullableValue<decimal>("MaxValue"),
                                IsVisible = (reader.GetValue<Int16>("IsVisible") == 1),
                                IsVisibleInMaster = reader.GetValue<Boolean>("IsVisibleInMaster")
                            };

                            // The parsing mirrors what GetTempTable writes. For example, a Numeric
                            // "12.5" becomes 12.5m, a Boolean "True" becomes true and any other
                            // Boolean text becomes false, and a List value becomes a Guid.
                            var value = reader.GetStringValue("Value");
                            if(!String.IsNullOrEmpty(value))
                            {
                                characteristic.Value = characteristic.Kind switch
                                {
                                    CharacteristicKind.Numeric => Decimal.Parse(value, CultureInfo.InvariantCulture),
                                    CharacteristicKind.Date => DateTime.Parse(value, CultureInfo.InvariantCulture),
                                    CharacteristicKind.Boolean => value == "True",
                                    CharacteristicKind.List => new Guid(value),
                                    _ => value
                                };
                            }
                            else if (characteristic.Kind == CharacteristicKind.Boolean)
                            {
                                // A Boolean with nothing stored reads as false, which matches the
                                // save path dropping false values instead of storing them. Other
                                // kinds with no stored value keep Value unset.
                                characteristic.Value = false;
                            }
                            characList.Add(characteristic);
                        }
                        // Flushes the last group, which no key change follows.
                        if (!GuidHelper.IsNullOrEmpty(dataId))
                        {
                            dataCharacteristics.Add(dataId, characList.OrderBy((c) => c.Name).ToList());
                        }
                    }
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
                return dataCharacteristics;
            }
        }

        static String GetDataCharacteristicQuery(SubQueryLabels labels, Boolean hasBotanicalSpeciesFilter)
        {
            var characJoin = String.Empty;
            var conceptJoin = String.Empty;
            var bsSelect = String.Empty;
            var bsWhere = "1=1";
            var bsJoin = String.Empty;
            var rpSelect = String.Empty;

            // Each plot takes the BotanicalSpeciesId of the Harvest whose Id equals its CropId,
            // and it pairs only with characteristics linked to that species.
            if (hasBotanicalSpeciesFilter)
            {
                characJoin = $@"
INNER JOIN PV.Characteristic_BotanicalSpecies CBS ON CBS.CharacteristicVariableId = C.VariableId AND CBS.DomainId = C.DomainId";
                conceptJoin = $@"
INNER JOIN PV.Harvest H ON H.Id = T.{labels.BotanicalSpeciesTableKey} AND H.DomainId = T.DomainId";
                bsSelect = " , CBS.BotanicalSpeciesId ";
                rpSelect = ",  H.BotanicalSpeciesId";
                bsWhere = "RC.BotanicalSpeciesId = RP.BotanicalSpeciesId";
                bsJoin = @"
INNER JOIN PV_System.BotanicalSpecies BS ON BS.Id = RC.BotanicalSpeciesId AND BS.Id = RP.BotanicalSpeciesId";
            }

            return $@"-- CTE pour pré-filtrer les caractéristiques applicables au concept et domaine
WITH RelevantCharacteristics AS (
    SELECT DISTINCT
        C.VariableId,
        C.DomainId,
        C.CharacteristicOrder,
        C.IsVisible,
        C.IsVisibleInMaster,
        V.Name AS CharacteristicName,
        V.VariableTypeKindId AS Kind,
        VE.IntegerNumber,
        VE.DecimalNumber,
        VE.MaxLength,
        VE.UnitName,
        VE.MinValue,
        VE.MaxValue{bsSelect}
    FROM PV.Characteristic C
    INNER JOIN PV.Variable V ON V.Id = C.VariableId AND V.DomainId = C.DomainId
    INNER JOIN PV.VariableExtended VE ON VE.VariableId = V.Id AND VE.DomainId = V.DomainId{characJoin}
    WHERE C.DomainId = @DomainId
      AND V.ConceptId = @ConceptId
),
-- CTE pour pré-filtrer les items du concept fourni
RelevantConceptItems AS (
    SELECT 
        T.{labels.TableKey}{rpSelect}
    FROM {labels.TableName} T
    INNER JOIN @Ids I ON I.id = T.{labels.TableKey}{conceptJoin}
    WHERE T.DomainId = @DomainId
)
SELECT 
    RC.VariableId,
    RP.{labels.TableKey},
    RC.CharacteristicName,
    TC.Value AS Value,                                                        
    RC.CharacteristicOrder AS CharacteristicOrder,
    RC.Kind,
    RC.IntegerNumber,
    RC.DecimalNumber,
    RC.MaxLength,
    RC.UnitName,
    RC.MinValue,
    RC.MaxValue,
    RC.IsVisible,
    RC.IsVisibleInMaster
FROM RelevantConceptItems RP
INNER JOIN RelevantCharacteristics RC ON {bsWhere}{bsJoin}
LEFT OUTER JOIN {labels.TableName}_Characteristic TC ON TC.CharacteristicVariableId = RC.VariableId 
    AND TC.{labels.TableDataKey} = RP.{labels.TableKey} 
    AND TC.DomainId = @DomainId
ORDER BY RP.{labels.TableKey}, RC.CharacteristicOrder";
        }

        /// <summary>
        /// Null lists return an empty successful result without touching the database. dataIds
        /// decides which items may lose stored rows, so it should cover every item in the lists.
        /// </summary>
        public static BusinessResult SaveDataCharacteristics(Concept concept, IEnumerable<List<DataCharacteristic>> dataCharacteristicLists, IEnumerable<Guid> dataIds, ConnectBase connect)
        {
            var br = new BusinessResult();
            if (dataCharacteristicLists == null)
            {
                return br;
            }
            foreach (var dataCharacList in dataCharacteristicLists)
            {
                if (dataCharacList != null)
                {
                    // Entries without a value are removed from the caller's own lists, so those
                    // lists are shorter after the call.
                    dataCharacList.RemoveAll(item => IsCharacteristicNoValue(item.Kind, item.Value));
                }
            }

            var labels = GetSubQueryLabels(concept);
            using (var session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
            {
                // The temp table is disposed only after the MERGE that reads it has run.
                using (var tempTable = GetTempTable(session, dataCharacteristicLists))
                {
                    // Matching rows are updated and new ones inserted. Stored rows of items listed
                    // in @Ids but absent from the source are deleted; for example, a Boolean set
                    // to false was stripped above, so any stored row for it is removed. HOLDLOCK
                    // applies serializable locking to the target for the statement.
                    var commandText = $@"
MERGE INTO {labels.TableName}_Characteristic WITH (HOLDLOCK) TC
USING {tempTable.TableName} AS SOURCE
ON (SOURCE.DomainId = TC.DomainId AND SOURCE.CharacteristicVariableId = TC.CharacteristicVariableId AND SOURCE.DataId = TC.{labels.TableDataKey})
WHEN MATCHED THEN
    UPDATE SET Value = SOURCE.Value
WHEN NOT MATCHED BY TARGET THEN
    INSERT (CharacteristicVariableId, {labels.TableDataKey}, DomainId, Value)
    VALUES (CharacteristicVariableId, DataId, DomainId, Value)
WHEN NOT MATCHED BY SOURCE AND TC.DomainId = @DomainId AND TC.{labels.TableDataKey} IN (SELECT Id FROM @Ids) THEN
    DELETE
;";

                    using (var command = session.CreateSqlCommand(commandText))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", dataIds));
                        command.ExecuteNonQuery();
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Treats null, empty text and a Boolean whose text is "False" as no value, so none of them
        /// is stored.
        /// </summary>
        static Boolean IsCharacteristicNoValue(CharacteristicKind kind, Object characDataValue)
        {
            if (characDataValue == null)
            {
                return true;
            }
            if (String.IsNullOrEmpty(characDataValue.ToString()))
            {
                return true;
            }
            if (kind == CharacteristicKind.Boolean && characDataValue.ToString() == "False")
            {
                return true;
            }
            return false;
        }

        static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandler<Object>> session, IEnumerable<List<DataCharacteristic>> dataCharacteristicLists)
        {
            // The "#" prefix makes a SQL Server local temporary table, visible only on this
            // connection. The Guid in "N" format adds 32 hex digits, giving each call its own
            // name.
            var tableName = "#TC_" + Guid.NewGuid().ToString("N");
            var tempTable = new TempTable(session.Connection, tableName, @"
CharacteristicVariableId  uniqueidentifier,
DataId uniqueidentifier,
DomainId int,
Value nvarchar(40)
");

            var commandInsertTempTable = $@"
INSERT INTO {tableName}
(CharacteristicVariableId, DataId, DomainId, Value)
VALUES (@CharacteristicVariableId, @DataId, @DomainId, @Value);";

            using (var commandInsert = session.CreateSqlCommand(commandInsertTempTable))
            {
                if (dataCharacteristicLists.IsNotNullOrEmpty())
                {
                    foreach (var dataCharacteristicList in dataCharacteristicLists)
                    {
                        if (!dataCharacteristicList.IsNullOrEmpty())
                        {
                            foreach (var dataCharacteristic in dataCharacteristicList)
                            {
                                if (dataCharacteristic.Value != null)
                                {
                                    // The same command is reused for every row, so its parameters
                                    // are cleared before each insert to keep them from piling up.
                                    commandInsert.Parameters.Clear();
                                    // Numbers are written in invariant form, so 12.50m gives
                                    // "12.50". Dates are cut to midnight and written in invariant
                                    // format. Other kinds use ToString, so Booleans give "True"
                                    // and list Guids give hyphenated text that new Guid can read
                                    // back.
                                    var value = dataCharacteristic.Kind switch
                                    {
                                        CharacteristicKind.Numeric => ((Decimal)dataCharacteristic.Value).ToString(CultureInfo.InvariantCulture),
                                        CharacteristicKind.Date => ((DateTime)dataCharacteristic.Value).Date.ToString(CultureInfo.InvariantCulture),
                                        _ => dataCharacteristic.Value.ToString()
                                    };
                                    commandInsert.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    commandInsert.Parameters.Add(SqlQueryService.CreateGuidParameter("@CharacteristicVariableId", dataCharacteristic.CharacteristicId));
                                    commandInsert.Parameters.Add(SqlQueryService.CreateGuidParameter("@DataId", dataCharacteristic.DataId));
                                    commandInsert.Parameters.Add(SqlQueryService.CreateStringParameter("@Value", value, false));
                                    commandInsert.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }

            return tempTable;
        }

        /// <summary>
        /// Removes every stored characteristic value of the given items in the current domain. It
        /// returns without a query when br has already failed or ids is empty.
        /// </summary>
        public static void DeleteDataCharacteristics(Concept concept, HashSet<Guid> ids, ConnectBase connect, BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(ids, nameof(ids));
            if (!br.IsSuccess)
            {
                return;
            }
            if (ids.Count == 0)
            {
                return;
            }

            var labels = GetSubQueryLabels(concept);
            var commandText = $@"
DELETE FROM {labels.TableName}_Characteristic
WHERE DomainId = @DomainId
AND {labels.TableDataKey} IN (SELECT Id FROM @Ids)
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
            {
                using (var command = session.CreateSqlCommand(commandText))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                    command.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// TableKey is the key column in the concept table, and TableDataKey the column in its
        /// _Characteristic table that refers to it. Only CultivatedPlot sets
        /// BotanicalSpeciesTableKey; concepts other than these three leave every label null.
        /// </summary>
        static SubQueryLabels GetSubQueryLabels(Concept concept)
        {
            var labels = new SubQueryLabels();
            switch (concept)
            {
                case Concept.Farm:
                    labels.TableName = "PV.Farm";
                    labels.TableKey = "FarmId";
                    labels.TableDataKey = "FarmId";
                    break;
                case Concept.CultivatedPlot:
                    labels.TableName = "PV.Plot";
                    labels.TableKey = "Id";
                    labels.TableDataKey = "PlotId";
                    labels.BotanicalSpeciesTableKey = "CropId";
                    break;
                case Concept.Spreading:
                    labels.TableName = "PV.SpreadingUnit";
                    labels.TableKey = "Id";
                    labels.TableDataKey = "SpreadingUnitId";
                    break;
            }

            return labels;
        }
    }
}
