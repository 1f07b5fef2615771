/*
 * Reads, upserts and deletes the harvest-year count that serves as the depreciation setting of
 * equipment maintenances, scoped to the current domain. Each operation has a static helper that
 * builds a short-lived instance from a connection and a business result, then calls the matching
 * instance method. The instance methods return early on an empty id list. Otherwise they open a
 * data access session, run one SQL statement fed by list parameters, and complete the session only
 * while Br still reports success. Save treats a missing or zero count as a request to remove the
 * stored row.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Lanlavik.PV.Core.Equipment
{
    public class EquipmentMaintenanceDepreciationDal
    {
        /// <summary>
        /// Collects errors raised during the session. The instance methods read Br.IsSuccess after
        /// each command, so it must be set before any of them is called.
        /// </summary>
        public BusinessResult Br { get; set; }

        public ConnectBase Conn { get; set; }

        public static List<Tuple<Guid, EquipmentMaintenanceDepreciation>> Load(IList<Guid> maintenanceIds, ConnectBase conn, BusinessResult br)
        {
            return new EquipmentMaintenanceDepreciationDal() { Conn = conn, Br = br }.Load(maintenanceIds);
        }

        /// <summary>
        /// Returns one tuple per stored row, pairing the maintenance id with a new depreciation
        /// that carries only HarvestYearCount. Ids with no row are simply absent, and an empty list
        /// returns an empty result without opening a session.
        /// </summary>
        public List<Tuple<Guid, EquipmentMaintenanceDepreciation>> Load(IList<Guid> maintenanceIds)
        {
            List<Tuple<Guid, EquipmentMaintenanceDepreciation>> result = new List<Tuple<Guid, EquipmentMaintenanceDepreciation>>();

            if (maintenanceIds.Count == 0)
            {
                return result;
            }

            const string query = @"
SELECT 
    PV.EquipmentMaintenanceDeprec.EquipmentMaintenanceId,
    PV.EquipmentMaintenanceDeprec.HarvestYearCount
FROM PV.EquipmentMaintenanceDeprec
WHERE 
    PV.EquipmentMaintenanceDeprec.DomainId = @DomainId
    AND PV.EquipmentMaintenanceDeprec.EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Conn, Br))
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // All ids travel in one table parameter, so the IN subquery handles any number of
                // them in a single statement.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", maintenanceIds));
                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        EquipmentMaintenanceDepreciation item = new EquipmentMaintenanceDepreciation();
                        // Read as a nullable int, so a NULL column stays null instead of becoming
                        // 0.
                        item.HarvestYearCount = SqlQueryService.GetNullableIntFromDataReader(reader, "HarvestYearCount");
                        Guid id = reader.GetGuidValue("EquipmentMaintenanceId");
                        result.Add(Tuple.Create(id, item));
                    }
                }

                // If the read reported an error into Br, the session is disposed without Complete.
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        public static void Save(IList<Tuple<Guid, EquipmentMaintenanceDepreciation>> depreciations, ConnectBase conn, BusinessResult br)
        {
            new EquipmentMaintenanceDepreciationDal() { Conn = conn, Br = br }.Save(depreciations);
        }

        /// <summary>
        /// Each tuple pairs a maintenance id with its wanted depreciation. The MERGE inserts or
        /// updates when the count is non-null and non-zero, and deletes an existing row when it is
        /// null or 0. For example, (A, 3) with no row inserts 3, (B, 0) with a row deletes it, and
        /// (C, null) with no row does nothing.
        /// </summary>
        public void Save(IList<Tuple<Guid, EquipmentMaintenanceDepreciation>> depreciations)
        {

            if (depreciations.Count == 0)
            {
                return;
            }

            const string query = @"
MERGE INTO PV.EquipmentMaintenanceDeprec Dst
USING (
    SELECT 
        EmIds.Value1 AS EquipmentMaintenanceId, 
        Hyc.Value1 AS HarvestYearCount,
        CASE 
            WHEN 
                ISNULL(Hyc.Value1, 0) = 0
            THEN 0 
            ELSE 1 
        END AS NeedStore
    FROM @EquipmentMaintenanceIds EmIds
        INNER JOIN @HarvestYearCount Hyc ON EmIds.N = Hyc.N
    ) Src
ON Dst.DomainId = @DomainId AND Dst.EquipmentMaintenanceId = Src.EquipmentMaintenanceId
WHEN NOT MATCHED AND Src.NeedStore = 1 THEN INSERT (DomainId, EquipmentMaintenanceId, HarvestYearCount) VALUES (@DomainId, Src.EquipmentMaintenanceId, Src.HarvestYearCount)
WHEN MATCHED AND Src.NeedStore = 1 THEN UPDATE SET HarvestYearCount=Src.HarvestYearCount
WHEN MATCHED AND Src.NeedStore = 0 THEN DELETE
;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Conn, Br))
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The MERGE joins the id list and the count list on N, so both are projected from
                // depreciations in the same order to keep each id next to its own count.
                command.Parameters.Add(SqlQueryService.CreateNListParameter<Guid>("@EquipmentMaintenanceIds", depreciations.Select(item => item.Item1).ToList()));
                // The null-conditional turns a null depreciation into a null count, which the
                // MERGE handles as a delete.
                command.Parameters.Add(SqlQueryService.CreateNListParameter("@HarvestYearCount", depreciations.Select(item => item.Item2?.HarvestYearCount).ToList()));

                command.ExecuteNonQuery();

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        public static void Delete(IList<Guid> maintenanceIds, ConnectBase conn, BusinessResult br)
        {
            new EquipmentMaintenanceDepreciationDal() { Conn = conn, Br = br }.Delete(maintenanceIds);
        }

        /// <summary>
        /// Removes every depreciation row of the given maintenances in the current domain. Ids with
        /// no row are ignored, and an empty list does nothing.
        /// </summary>
        public void Delete(IList<Guid> maintenanceIds)
        {
            if (maintenanceIds.Count == 0)
            {
                return;
            }

            const string query = @"
DELETE FROM PV.EquipmentMaintenanceDeprec
WHERE 
    DomainId = @DomainId
    AND EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Conn, Br))
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", maintenanceIds));

                command.ExecuteNonQuery();

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
