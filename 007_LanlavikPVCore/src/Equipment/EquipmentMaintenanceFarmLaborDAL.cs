/*
 * Stores the ordered list of farm labors attached to each equipment maintenance. Merge fills a
 * session temp table #EMFL with one row per labor, numbering the order from 0 within each
 * maintenance. It then runs a MERGE that upserts by domain, maintenance and farm labor, and
 * deletes stored labors of the listed maintenances that are absent from the temp table. The effect
 * is that each given maintenance's whole list is replaced. Load groups the rows per maintenance in
 * stored order, and Delete clears the lists of the given maintenances. Instances need BR and
 * Connect set, and each method completes its session only while BR reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;

namespace Lanlavik.PV.Core.Equipment
{
    public class EquipmentMaintenanceFarmLaborDAL
    {
        /// <summary>
        /// Inserts one temp row per execution. GetTempTable runs it once for each labor.
        /// </summary>
        private const string PopulateTempTable = @"
INSERT INTO #EMFL
(EquipmentMaintenanceId, DomainId, FarmlaborId, Duration, FarmLaborOrder)
VALUES (@EquipmentMaintenanceId, @DomainId, @FarmlaborId, @Duration, @FarmLaborOrder);";

        private const string MergeQuery = @"
MERGE INTO PV.EquipmentMaintenanceFarmLabor WITH (HOLDLOCK) EMFL
USING #EMFL AS SOURCE
ON (SOURCE.DomainId = EMFL.DomainId AND SOURCE.EquipmentMaintenanceId = EMFL.EquipmentMaintenanceId AND SOURCE.FarmLaborId = EMFL.FarmLaborId)
WHEN NOT MATCHED BY TARGET THEN
    INSERT (EquipmentMaintenanceId, FarmLaborId, DomainId, Duration, FarmLaborOrder)
    VALUES (EquipmentMaintenanceId, FarmLaborId, DomainId, Duration, FarmLaborOrder)
WHEN MATCHED THEN
    UPDATE SET
    Duration = SOURCE.Duration,
    FarmLaborOrder = SOURCE.FarmLaborOrder
WHEN NOT MATCHED BY SOURCE AND EMFL.EquipmentMaintenanceId IN (SELECT Id FROM @Ids) THEN
    DELETE
;";

        public BusinessResult BR { get; set; }

        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Deletes all labor rows of the given maintenances in the current domain. An empty
        /// sequence returns before a session is opened.
        /// </summary>
        public void Delete(IEnumerable<Guid> ids)
        {
            if (!ids.Any())
            {
                return;
            }

            string query = @"DELETE FROM PV.EquipmentMaintenanceFarmLabor
                            WHERE EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
                            AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceFarmLabor>(Connect, BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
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
        /// Unlike Delete, this method runs the query even for an empty sequence, which then yields
        /// an empty dictionary. The ORDER BY makes each list follow FarmLaborOrder, and
        /// maintenances without labors get no key.
        /// </summary>
        public Dictionary<Guid, List<EquipmentMaintenanceFarmLabor>> Load(IEnumerable<Guid> ids)
        {
            var result = new Dictionary<Guid, List<EquipmentMaintenanceFarmLabor>>();

            string query = BuildLoadQuery();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceFarmLabor>(Connect, BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    BuildLoadCommandParameters(command, ids);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            EquipmentMaintenanceFarmLabor equipmentMaintenanceFarmLabor = new EquipmentMaintenanceFarmLabor();
                            equipmentMaintenanceFarmLabor.FarmLaborId = reader.GetGuidValue("FarmLaborId");
                            equipmentMaintenanceFarmLabor.Duration = reader.GetNullableValue<int>("Duration");
                            // The column is smallint, hence the short read.
                            equipmentMaintenanceFarmLabor.Order = reader.GetValue<short>("FarmLaborOrder");

                            Guid id = reader.GetGuidValue("EquipmentMaintenanceId");
                            // Appends to the existing list of this maintenance or starts a new
                            // one.
                            if (result.ContainsKey(id))
                            {
                                result[id].Add(equipmentMaintenanceFarmLabor);
                            }
                            else
                            {
                                result.Add(id, new List<EquipmentMaintenanceFarmLabor> { equipmentMaintenanceFarmLabor });
                            }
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

        private static void BuildLoadCommandParameters(DataAccessCommand command, IEnumerable<Guid> ids)
        {
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MaintenanceIds", ids));
        }

        private static string BuildLoadQuery()
        {
            var builder = new StringBuilder();
            builder.AppendLine("SELECT EquipmentMaintenanceId, FarmlaborId, Duration, FarmLaborOrder");
            builder.AppendLine("FROM PV.EquipmentMaintenanceFarmLabor");
            builder.AppendLine(" WHERE EquipmentMaintenanceId IN (SELECT Id FROM @MaintenanceIds)");
            builder.AppendLine(" ORDER BY EquipmentMaintenanceId, FarmLaborOrder");
            builder.Append(";");
            return builder.ToString();
        }

        /// <summary>
        /// Creates #EMFL on the session's connection and inserts rows one command execution at a
        /// time. The order counter restarts at 0 for every maintenance and counts up in enumeration
        /// order, so M with [X, Y, Z] stores 0, 1 and 2, whatever Order the items carry. The caller
        /// owns the returned table and keeps it alive around the MERGE.
        /// </summary>
        private static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceFarmLabor> session, Dictionary<Guid, IEnumerable<EquipmentMaintenanceFarmLabor>> equipmentMaintenanceFarmLabors)
        {
            var tempTable = new TempTable(session.Connection,
                                          "#EMFL",
                                          @"
EquipmentMaintenanceId uniqueidentifier
, DomainId int
, FarmlaborId uniqueidentifier
, Duration int
, FarmLaborOrder smallint
"
);

            using (var command = session.CreateSqlCommand(PopulateTempTable))
            {
                foreach (var maintenanceFarmLabors in equipmentMaintenanceFarmLabors)
                {
                    short order = 0;
                    foreach (var equipmentMaintenanceFarmLabor in maintenanceFarmLabors.Value)
                    {
                        // The same command is reused for every row, so the parameters of the
                        // previous row are removed first.
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentMaintenanceId", maintenanceFarmLabors.Key));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmlaborId", equipmentMaintenanceFarmLabor.FarmLaborId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@Duration", equipmentMaintenanceFarmLabor.Duration));
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@FarmLaborOrder", order));

                        command.ExecuteNonQuery();
                        order ++;
                    }
                }
            }

            return tempTable;
        }

        public void Merge(Dictionary<Guid, IEnumerable<EquipmentMaintenanceFarmLabor>> equipmentMaintenanceFarmLabors)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenanceFarmLabor>(Connect, BR))
            {
                using (GetTempTable(session, equipmentMaintenanceFarmLabors))
                {
                    using (var command = session.CreateSqlCommand(MergeQuery))
                    {
                        // The keys scope the delete branch of the MERGE to the maintenances being
                        // saved.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", equipmentMaintenanceFarmLabors.Keys));

                        command.ExecuteNonQuery();
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
