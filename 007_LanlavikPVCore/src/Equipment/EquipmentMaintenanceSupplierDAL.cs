/*
 * Reads, replaces and deletes the single supplier-and-cost record attached to each equipment
 * maintenance in PV.EquipmentMaintenanceSupplier, with every query bound to the current domain
 * through a DomainId parameter. Load returns a dictionary keyed by maintenance id. Merge stages
 * the incoming dictionary in the #EMS temp table, one insert per entry that has a supplier. It
 * then runs a single MERGE that inserts, updates or deletes target rows for the listed maintenance
 * ids. Each public method opens its own DataAccessSession over Connect and BR and completes it
 * only when BR still reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Callers set BR and Connect before calling any method; both are handed to every session the
    /// class opens.
    /// </summary>
    public class EquipmentMaintenanceSupplierDAL
    {
        public BusinessResult BR { get; set; }
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Inserts one staged row. GetTempTable executes it once per entry that has a supplier,
        /// rebuilding the parameters each time, before MergeQuery reads #EMS.
        /// </summary>
        private const string PopulateTempTable = @"
INSERT INTO #EMS
(EquipmentMaintenanceId, DomainId, ThirdId, Cost)
VALUES (@EquipmentMaintenanceId, @DomainId, @ThirdId, @Cost);";

        private const string MergeQuery = @"
MERGE INTO PV.EquipmentMaintenanceSupplier WITH (HOLDLOCK) EMS
USING #EMS AS SOURCE
ON (SOURCE.DomainId = EMS.DomainId AND SOURCE.EquipmentMaintenanceId = EMS.EquipmentMaintenanceId)
WHEN NOT MATCHED BY TARGET THEN
    INSERT (EquipmentMaintenanceId, DomainId, ThirdId, Cost)
    VALUES (EquipmentMaintenanceId, DomainId, ThirdId, Cost)
WHEN MATCHED THEN
    UPDATE SET
    ThirdId = SOURCE.ThirdId,
    Cost = SOURCE.Cost
WHEN NOT MATCHED BY SOURCE AND EMS.DomainId = @DomainId AND EMS.EquipmentMaintenanceId IN (SELECT Id FROM @Ids) THEN
    DELETE
;";

        #region Public Access

        /// <summary>
        /// Removes the supplier rows of the given maintenance ids in the current domain; an empty
        /// sequence returns before any session is opened.
        /// </summary>
        public void Delete(IEnumerable<Guid> ids)
        {
            if (!ids.Any())
            {
                return;
            }

            var query = @"DELETE FROM PV.EquipmentMaintenanceSupplier
                            WHERE EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
                            AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupplier>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", ids));
                    command.ExecuteNonQuery();
                }
                // Complete is called only when BR still reports success, so a failure recorded
                // during the delete leaves the session uncompleted when it is disposed.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Returns one EquipmentMaintenanceSupplier per maintenance id found in the current domain;
        /// ids with no stored row are absent from the dictionary rather than mapped to null.
        /// </summary>
        public Dictionary<Guid, EquipmentMaintenanceSupplier> Load(IEnumerable<Guid> ids)
        {
            var equipmentMaintenanceSuppliersDic = new Dictionary<Guid, EquipmentMaintenanceSupplier>();
            var query = BuildLoadQuery();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupplier>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    BuildLoadCommandParameters(command, ids);

                    using (var result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            var equipmentMaintenanceSupplier = new EquipmentMaintenanceSupplier();

                            // Supplier and cost are read as nullable, so a row with NULL ThirdId
                            // or Cost yields a record with that property null.
                            equipmentMaintenanceSupplier.SupplierId = SqlQueryService.GetNullableGuidFromDataReader(result, "ThirdId");
                            equipmentMaintenanceSupplier.Cost = SqlQueryService.GetNullableDecimalFromDataReader(result, "Cost");

                            var equipmentMaintenanceId = result.GetGuidValue("EquipmentMaintenanceId");

                            // If the reader returns the same maintenance id twice, the later row
                            // replaces the earlier one, so the last row read wins.
                            if (equipmentMaintenanceSuppliersDic.ContainsKey(equipmentMaintenanceId))
                            {
                                equipmentMaintenanceSuppliersDic[equipmentMaintenanceId] = equipmentMaintenanceSupplier;
                            }
                            else
                            {
                                equipmentMaintenanceSuppliersDic.Add(equipmentMaintenanceId, equipmentMaintenanceSupplier);
                            }
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return equipmentMaintenanceSuppliersDic;
        }

        #endregion Public Access

        #region Tools

        private static string BuildLoadQuery()
        {
            var query = new StringBuilder();

            query.AppendLine("SELECT EquipmentMaintenanceId, ThirdId, Cost ");
            query.AppendLine("FROM PV.EquipmentMaintenanceSupplier");
            // Like Delete and Merge, this query is limited to the current domain.
            query.AppendLine(" WHERE EquipmentMaintenanceId IN (SELECT Id FROM @MaintenanceIds)");
            query.AppendLine(" AND DomainId = @DomainId");
            query.Append(";");

            return query.ToString();
        }

        private static void BuildLoadCommandParameters(DataAccessCommand command, IEnumerable<Guid> ids)
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MaintenanceIds", ids));
        }

        /// <summary>
        /// Creates #EMS on the session's connection and fills it from the dictionary. The caller
        /// must keep the returned TempTable alive until the merge has read it and then dispose it,
        /// as Merge does with using. Cost is staged as decimal(18,7).
        /// </summary>
        private static TempTable GetTempTable(
            DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupplier> session,
            Dictionary<Guid, EquipmentMaintenanceSupplier> equipmentMaintenanceSuppliers)
        {
            var tempTable = new TempTable(
                session.Connection,
                "#EMS",
                @"
EquipmentMaintenanceId uniqueidentifier
, DomainId int
, ThirdId uniqueidentifier
, Cost decimal(18,7)
");

            using (var command = session.CreateSqlCommand(PopulateTempTable))
            {
                foreach (var equipMainEquip in equipmentMaintenanceSuppliers)
                {
                    // Entries whose SupplierId is null or empty, as IsNullOrEmpty judges it, are
                    // not staged, so Merge's delete branch removes their stored row. For example,
                    // {A: supplier S, B: no supplier} stages only A: A is inserted or updated, and
                    // B's existing row is deleted.
                    if (!equipMainEquip.Value.SupplierId.IsNullOrEmpty())
                    {
                        // The same command is reused for every entry, so its parameters are
                        // cleared before each set is added again.
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentMaintenanceId", equipMainEquip.Key));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", equipMainEquip.Value.SupplierId));
                        command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Cost", equipMainEquip.Value.Cost));
                        command.ExecuteNonQuery();
                    }
                }
            }

            return tempTable;
        }

        #endregion Tools

        #region Creation of Temp Table

        /// <summary>
        /// Makes the stored supplier rows of the dictionary's keys match the dictionary in one
        /// MERGE statement; staging, merging and completion all run on the one tempTableSession.
        /// </summary>
        public void Merge(Dictionary<Guid, EquipmentMaintenanceSupplier> equipmentMaintenanceSuppliers)
        {
            using (var tempTableSession = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceSupplier>(Connect, BR))
            {
                // The temp table stays alive through this using block so the MERGE can read #EMS,
                // and it is disposed before the session is completed.
                using (GetTempTable(tempTableSession, equipmentMaintenanceSuppliers))
                {
                    using (var mergeCommand = tempTableSession.CreateSqlCommand(MergeQuery))
                    {
                        mergeCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Every key is passed in @Ids, including keys skipped when staging, so
                        // those keys fall into the delete branch.
                        mergeCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", equipmentMaintenanceSuppliers.Keys));
                        mergeCommand.ExecuteNonQuery();
                    }
                }

                if (BR.IsSuccess)
                {
                    tempTableSession.Complete();
                }
            }
        }

        #endregion Creation of Temp Table
    }
}
