/*
 * Loads and saves the supplies consumed by each equipment maintenance, together with the batch
 * numbers linked to each supply. Load reads supply rows with their unit and converts quantities
 * from the reference unit. It groups them by maintenance id in SupplyOrder, then fills batch
 * number ids through a second query on the same session. Merge clears the batch number links for
 * the given maintenances and stages the supplies in #EMSup with quantities converted back. It then
 * merges them into PV.EquipmentMaintenanceSupply and reinserts the links from the input. Each
 * public method completes its session only if BR reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Callers set BR and Connect before use; Merge also builds a second instance of this class
    /// over its own session's connection.
    /// </summary>
    public class EquipmentMaintenanceSupplyDAL
    {
        public BusinessResult BR { get; set; }
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Inserts one staged supply; GetTempTable runs it once per supply, and MergeQuery reads
        /// the resulting #EMSup.
        /// </summary>
        private const string PopulateTempTable = @"
INSERT INTO #EMSup
(EquipmentMaintenanceId, DomainId, OtherSupplyId, Quantity, SupplyOrder, Comment)
VALUES (@EquipmentMaintenanceId, @DomainId, @OtherSupplyId, @Quantity, @SupplyOrder, @Comment);";

        /// <summary>
        /// Rows match on domain, maintenance id and supply id. Listed supplies are updated in
        /// place, new ones are inserted, and stored supplies of a listed maintenance id that are
        /// absent from #EMSup are deleted. For example, stored {A: X, Y} merged with input {A: Y,
        /// Z} updates Y, inserts Z and deletes X.
        /// </summary>
        private const string MergeQuery = @"
MERGE INTO PV.EquipmentMaintenanceSupply WITH (HOLDLOCK) EMS
USING #EMSup AS SOURCE
ON (SOURCE.DomainId = EMS.DomainId AND SOURCE.EquipmentMaintenanceId = EMS.EquipmentMaintenanceId AND SOURCE.OtherSupplyId = EMS.OtherSupplyId)
WHEN NOT MATCHED BY TARGET THEN
    INSERT (EquipmentMaintenanceId, OtherSupplyId, DomainId, Quantity, SupplyOrder, Comment)
    VALUES (EquipmentMaintenanceId, OtherSupplyId, DomainId, Quantity, SupplyOrder, Comment)
WHEN MATCHED THEN
    UPDATE SET
    Quantity = SOURCE.Quantity,
    SupplyOrder = SOURCE.SupplyOrder,
    Comment = SOURCE.Comment
WHEN NOT MATCHED BY SOURCE AND EMS.EquipmentMaintenanceId IN (SELECT Id FROM @Ids) THEN
    DELETE
;";

        #region Public Access

        /// <summary>
        /// Removes the supply rows of the given maintenance ids in the current domain; an empty
        /// sequence returns before a session is opened. Batch number links live in another table
        /// and are removed by DeleteSupplyBatchNumbers.
        /// </summary>
        public void Delete(IEnumerable<Guid> ids)
        {
            if (!ids.Any())
            {
                return;
            }

            var query = @"DELETE FROM PV.EquipmentMaintenanceSupply
                            WHERE EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
                            AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupply>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Removes every batch number link of the given maintenance ids in the current domain,
        /// whatever the supply; Merge calls this first so the links can be rebuilt from its input.
        /// </summary>
        public void DeleteSupplyBatchNumbers(IEnumerable<Guid> ids)
        {
            if (!ids.Any())
            {
                return;
            }

            var query = @"DELETE FROM PV.EquipmentMaintenanceSupply_SupplyBatchNumber
                            WHERE EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
                            AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupply>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", ids));
                    command.ExecuteNonQuery();
                }
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// For each maintenance id that has stored supplies, returns those supplies in SupplyOrder
        /// order; ids with none are absent from the result. Each supply's SupplyBatchNumberIds list
        /// is created empty here and filled by LoadSupplyBatchNumberIds after the reader is closed.
        /// </summary>
        public Dictionary<Guid, List<EquipmentMaintenanceSupply>> Load(IEnumerable<Guid> ids)
        {
            var suppsGroupedbyMaintenanceDic = new Dictionary<Guid, List<EquipmentMaintenanceSupply>>();
            var query = BuildLoadQuery();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupply>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    BuildLoadCommandParameters(command, ids);
                    // The conversion table is fetched before ExecuteReader opens a reader on the
                    // same session connection.
                    var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Consumption, session.Connection as Progiciel.Data.Connect, BR);

                    using (var result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            var equipmentMaintenanceSupply = new EquipmentMaintenanceSupply();

                            equipmentMaintenanceSupply.SupplyId = result.GetGuidValue("OtherSupplyId");
                            equipmentMaintenanceSupply.UnitId = result.GetGuidValue("UnitId");

                            // Quantities are stored in the reference unit. They are converted to
                            // the supply's unit only when the supply has a unit and the quantity
                            // is not null; otherwise the stored value, or null, is kept as it is.
                            decimal? qty = result.GetNullableValue<decimal>("Quantity");
                            if (!equipmentMaintenanceSupply.UnitId.IsNullOrEmpty() && qty.HasValue)
                            {
                                qty = CommonUnitRuleDalService.ConvertFromReferenceUnit(equipmentMaintenanceSupply.UnitId, qty, unitConversions);
                            }
                            equipmentMaintenanceSupply.Quantity = qty;

                            equipmentMaintenanceSupply.Order = result.GetValue<short>("SupplyOrder");
                            equipmentMaintenanceSupply.Comment = result.GetStringValue("Comment");
                            equipmentMaintenanceSupply.SupplyBatchNumberIds = new List<Guid>();

                            var equipmentMaintenanceId = result.GetGuidValue("EquipmentMaintenanceId");

                            // Rows arrive ordered by maintenance id and then SupplyOrder (see
                            // BuildLoadQuery), so appending keeps each list in stored order.
                            if (suppsGroupedbyMaintenanceDic.ContainsKey(equipmentMaintenanceId))
                            {
                                suppsGroupedbyMaintenanceDic[equipmentMaintenanceId].Add(equipmentMaintenanceSupply);
                            }
                            else
                            {
                                suppsGroupedbyMaintenanceDic.Add(
                                    equipmentMaintenanceId,
                                    new List<EquipmentMaintenanceSupply>() { equipmentMaintenanceSupply });
                            }
                        }
                    }
                }

                // Runs on the same session once the reader is disposed; the returned dictionary is
                // the same instance, with batch number ids added to its supplies.
                suppsGroupedbyMaintenanceDic = LoadSupplyBatchNumberIds(suppsGroupedbyMaintenanceDic, session);

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return suppsGroupedbyMaintenanceDic;
        }

        /// <summary>
        /// Sends every (maintenance, supply) pair of the dictionary as a table-valued parameter and
        /// appends each linked batch number id to the matching supply. Pairs with no link receive
        /// nothing, so their list stays empty.
        /// </summary>
        private static Dictionary<Guid, List<EquipmentMaintenanceSupply>> LoadSupplyBatchNumberIds(
            Dictionary<Guid, List<EquipmentMaintenanceSupply>> suppliesDic,
            DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupply> session)
        {
            var query = BuildLoadBatchNumberQuery();
            var suppliesDictionary = suppliesDic;

            using (var table = EquipmentMaintenanceSupplyBatchNumberTable.Create())
            {
                var domainId = SqlQueryService.GetCurrentDomainId();
                // The table type has a SupplyBatchNumberId column, but the lookup query joins only
                // on maintenance id, supply id and domain, so one random Guid fills that column
                // for every row.
                var temporarySupplyBatchNumberId = Guid.NewGuid();

                foreach (var kvp in suppliesDic)
                {
                    foreach (var equipMainSupp in kvp.Value)
                    {
                        EquipmentMaintenanceSupplyBatchNumberTable.Insert(table, domainId, kvp.Key, equipMainSupp.SupplyId, temporarySupplyBatchNumberId);
                    }
                }

                // When the dictionary holds no supplies, the query is not sent at all.
                if (table.Rows.Count > 0)
                {
                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter(
                            "@MaintenanceSupplyTable",
                            "PV.EquipmentMaintenanceSupplySupplyBatchNumberTableType",
                            table));

                        using (var result = command.ExecuteReader())
                        {
                            while (result.Read())
                            {
                                var equipmentMaintenanceId = SqlQueryService.GetGuidFromDataReader(result, "EquipmentMaintenanceId");
                                var supplyId = SqlQueryService.GetGuidFromDataReader(result, "OtherSupplyId");

                                List<EquipmentMaintenanceSupply> equipmentMaintenanceSupplies;
                                // Result rows for a maintenance id that is not in the dictionary
                                // are ignored.
                                suppliesDictionary.TryGetValue(equipmentMaintenanceId, out equipmentMaintenanceSupplies);
                                if (equipmentMaintenanceSupplies != null)
                                {
                                    // The supply is looked up by SupplyId within its maintenance's
                                    // list, and the first supply with that id receives the batch
                                    // number.
                                    var equipmentMaintenanceSupply = equipmentMaintenanceSupplies.First(item => item.SupplyId == supplyId);
                                    if (equipmentMaintenanceSupply != null)
                                    {
                                        equipmentMaintenanceSupply.SupplyBatchNumberIds.Add(SqlQueryService.GetGuidFromDataReader(result, "SupplyBatchNumberId"));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return suppliesDictionary;
        }

        #endregion Public Access

        #region Tools

        private static string BuildLoadBatchNumberQuery()
        {
            var query = new StringBuilder();

            query.AppendLine("SELECT EMSBN.EquipmentMaintenanceId, EMSBN.OtherSupplyId, EMSBN.SupplyBatchNumberId");
            query.AppendLine("FROM PV.EquipmentMaintenanceSupply_SupplyBatchNumber EMSBN");
            query.AppendLine("INNER JOIN @MaintenanceSupplyTable MST ON EMSBN.EquipmentMaintenanceId = MST.EquipmentMaintenanceId AND EMSBN.OtherSupplyId = MST.SupplyId AND EMSBN.DomainId = MST.DomainId");
            query.AppendLine("INNER JOIN PV.SupplyBatchNumber SBN ON EMSBN.OtherSupplyId = SBN.SupplyId AND EMSBN.SupplyBatchNumberId = SBN.Id AND EMSBN.DomainId = SBN.DomainId");
            query.AppendLine("ORDER BY SBN.Code ; ");

            return query.ToString();
        }

        private static void BuildLoadCommandParameters(DataAccessCommand command, IEnumerable<Guid> ids)
        {
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MaintenanceIds", ids));
        }

        /// <summary>
        /// The inner join to PV.Supply provides each supply's UnitId for the quantity conversion
        /// and leaves out rows without a matching supply. The ORDER BY gives the per-maintenance
        /// order that Load relies on.
        /// </summary>
        private static string BuildLoadQuery()
        {
            var query = new StringBuilder();

            query.AppendLine("SELECT EMS.EquipmentMaintenanceId, EMS.OtherSupplyId, EMS.Quantity, EMS.SupplyOrder, EMS.Comment, S.UnitId ");
            query.AppendLine("FROM PV.EquipmentMaintenanceSupply EMS");
            query.AppendLine("INNER JOIN PV.Supply S ON EMS.OtherSupplyId = S.Id");
            query.AppendLine(" WHERE EMS.EquipmentMaintenanceId IN (SELECT Id FROM @MaintenanceIds)");
            query.AppendLine(" ORDER BY EMS.EquipmentMaintenanceId, EMS.SupplyOrder");
            query.Append(";");

            return query.ToString();
        }

        /// <summary>
        /// Creates #EMSup on the session's connection and stages every supply of every maintenance;
        /// the caller disposes the returned TempTable after the merge. Each quantity is converted
        /// from the supply's unit to the reference unit with the conversions Merge fetched, the
        /// inverse of what Load does.
        /// </summary>
        private static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupply> session, Dictionary<Guid, IEnumerable<EquipmentMaintenanceSupply>> equipmentMaintenanceSupplies, Dictionary<Guid, decimal> unitConversions)
        {
            var tempTable = new TempTable(
                session.Connection,
                "#EMSup",
                @"
EquipmentMaintenanceId uniqueidentifier
, DomainId int
, OtherSupplyId uniqueidentifier
, Quantity decimal(18,7)
, SupplyOrder smallint
, Comment nvarchar(2000)
");

            using (var command = session.CreateSqlCommand(PopulateTempTable))
            {
                short order;

                foreach (var equipMainSupp in equipmentMaintenanceSupplies)
                {
                    // SupplyOrder restarts at 0 for each maintenance and follows the order of its
                    // input sequence, so supplies [X, Y, Z] are stored as 0, 1 and 2; the supply
                    // objects' Order values are not used here.
                    order = 0;
                    foreach (var supply in equipMainSupp.Value)
                    {
                        // The single command is reused, so its parameters are cleared before each
                        // supply's set is added.
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentMaintenanceId", equipMainSupp.Key));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OtherSupplyId", supply.SupplyId));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Quantity", CommonUnitRuleDalService.ConvertToReferenceUnit(supply.UnitId, supply.Quantity, unitConversions)));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@SupplyOrder", order));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", supply.Comment, false));
                        command.ExecuteNonQuery();
                        order++;
                    }
                }
            }

            return tempTable;
        }

        #endregion Tools

        #region Creation of Temp Table

        /// <summary>
        /// Brings the stored supplies and batch number links of the dictionary's keys in line with
        /// the dictionary. All steps run on one session in this order: clear the links, fetch unit
        /// conversions, stage and merge the supplies, then reinsert the links. This order makes the
        /// links written exactly those given in the input.
        /// </summary>
        public void Merge(Dictionary<Guid, IEnumerable<EquipmentMaintenanceSupply>> equipmentMaintenanceSupplies)
        {
            using (var tempTableSession = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupply>(Connect, BR))
            {
                // We want to be sure the table EquipmentMaintenanceSupply_SupplyBatchNumber is empty before merging
                new EquipmentMaintenanceSupplyDAL() { Connect = tempTableSession.Connection, BR = BR }.DeleteSupplyBatchNumbers(equipmentMaintenanceSupplies.Keys);

                // Conversions are fetched once here and passed to GetTempTable for use on every
                // supply.
                var unitConversions = CommonUnitRuleDalService.GetUnitConversions(
                    UnitUsageKinds.Consumption,
                    (Progiciel.Data.Connect)tempTableSession.Connection,
                    BR);

                // The temp table lives until the merge command has run and is disposed before the
                // batch number links are inserted.
                using (GetTempTable(tempTableSession, equipmentMaintenanceSupplies, unitConversions))
                {
                    using (var mergeCommand = tempTableSession.CreateSqlCommand(MergeQuery))
                    {
                        mergeCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", equipmentMaintenanceSupplies.Keys));
                        mergeCommand.ExecuteNonQuery();
                    }
                }

                // Links are reinserted after the merge, so each one refers to a supply row that
                // the merge has just written.
                InsertSupplyBatchNumbers(equipmentMaintenanceSupplies, tempTableSession);

                if (BR.IsSuccess)
                {
                    tempTableSession.Complete();
                }
            }
        }

        /// <summary>
        /// Flattens the input into one row per (maintenance, supply, batch number id) and inserts
        /// all of them with a single statement reading the table-valued parameter. Supplies with a
        /// null or empty SupplyBatchNumberIds contribute no rows, and nothing is sent when no rows
        /// result. For example, maintenance A with supply X linked to batches B1 and B2 gives two
        /// rows.
        /// </summary>
        private void InsertSupplyBatchNumbers(Dictionary<Guid, IEnumerable<EquipmentMaintenanceSupply>> suppliesDic, DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupply> session)
        {
            if (suppliesDic.Any())
            {
                var query = @"INSERT INTO PV.EquipmentMaintenanceSupply_SupplyBatchNumber (EquipmentMaintenanceId, OtherSupplyId, SupplyBatchNumberId, DomainId)
                                    SELECT EquipmentMaintenanceId, SupplyId, SupplyBatchNumberId, DomainId
                                    FROM @maintenanceSupplyTable;";

                using (var table = EquipmentMaintenanceSupplyBatchNumberTable.Create())
                {
                    var domainId = SqlQueryService.GetCurrentDomainId();

                    foreach (var kvp in suppliesDic)
                    {
                        foreach (var maintenanceSupply in kvp.Value)
                        {
                            if (maintenanceSupply.SupplyBatchNumberIds != null && maintenanceSupply.SupplyBatchNumberIds.Any())
                            {
                                foreach (var supplyBatchNumberId in maintenanceSupply.SupplyBatchNumberIds)
                                {
                                    EquipmentMaintenanceSupplyBatchNumberTable.Insert(table, domainId, kvp.Key, maintenanceSupply.SupplyId, supplyBatchNumberId);
                                }
                            }
                        }
                    }

                    if (table.Rows.Count > 0)
                    {
                        using (var command = session.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDataTableParameter(
                                "@maintenanceSupplyTable",
                                "PV.EquipmentMaintenanceSupplySupplyBatchNumberTableType",
                                table));

                            // The execution result's Violations are analyzed into BR by the supply
                            // exception handler, so Merge sees any reported violation through
                            // BR.IsSuccess before completing the session.
                            using (var result = command.ExecuteNonQuery())
                            {
                                new SqlDataExceptionHandlerEquipmentMaintenanceSupply().Analyze(result.Violations, BR);
                                return;
                            }
                        }
                    }
                }
            }
        }

        #endregion Creation of Temp Table
    }
}
