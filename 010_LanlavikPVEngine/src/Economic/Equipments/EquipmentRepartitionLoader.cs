/*
 * Builds EquipmentRepartitions, the percentage of each equipment assigned to each farm per harvest
 * year, for one or more farm groups. The private Load sends a single SQL batch. It reads the
 * group's farms, optionally the group's equipment ids, and then the repartition rows, in that
 * order. It registers the group, then applies each row. Both public overloads end with
 * ApplyManagedFarm, which fetches farm data for all collected farm ids.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    public class EquipmentRepartitionLoader
    {
        /// <summary>
        /// Both properties are passed explicitly to ApplyManagedFarm, which is static.
        /// </summary>
        public BusinessResult BusinessResult { get; set; }

        public ConnectBase Connect { get; set; }

        public EquipmentRepartitionLoader(BusinessResult businessResult, ConnectBase connect)
        {
            BusinessResult = businessResult;
            Connect = connect;
        }

        /// <summary>
        /// Loads one farm group. equipmentIds is passed through unchanged; a null list makes the
        /// private Load read every equipment of the group.
        /// </summary>
        public EquipmentRepartitions Load(Guid farmGroupId, List<Guid> harvestYearIds, List<Guid> equipmentIds)
        {
            EquipmentRepartitions repartitions = new ();
            Load(repartitions, farmGroupId, harvestYearIds, equipmentIds);
            ApplyManagedFarm(repartitions, Connect, BusinessResult);
            return repartitions;
        }

        private void Load(EquipmentRepartitions repartitions, Guid farmGroupId, List<Guid> harvestYearIds,
                          List<Guid>? equipmentIds)
        {
            const string sqlFarms =
                @"
SELECT PV.Farm.FarmId 
FROM PV.Farm
WHERE 
    PV.Farm.FarmGroupId = @FarmGroupId
    AND PV.Farm.DomainId = @DomainId;
";
            // Left empty when ids are given. The batch then yields two result sets instead of
            // three, and the reader skips the equipment step to match.
            string sqlEquipmentIds = @"";
            if (equipmentIds == null)
                sqlEquipmentIds = @"
SELECT PV.Equipment.Id as EquipmentId FROM PV.Equipment
WHERE PV.Equipment.FarmGroupId = @FarmGroupId
    AND PV.Equipment.DomainId = @DomainId;";

            const string sqlRepartitions =
                @"
SELECT
    PV.EquipmentRepartition.EquipmentId,
    PV.EquipmentRepartition.FarmId,
    PV.EquipmentRepartition.HarvestYearId,
    PV.EquipmentRepartition.Percentage
FROM PV.EquipmentRepartition
INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.EquipmentRepartition.EquipmentId
                            AND PV.EquipmentRepartition.DomainId = PV.Equipment.DomainId
WHERE PV.Equipment.FarmGroupId = @FarmGroupId
    AND PV.Equipment.DomainId = @DomainId";

            // The order of statements fixes the order of result sets that the reader walks: farms,
            // optional equipment ids, then repartitions.
            string sql = sqlFarms + sqlEquipmentIds + sqlRepartitions;
            // Both filters extend the last statement's WHERE. The harvest-year filter is always
            // added and ends the batch with a semicolon.
            if (equipmentIds != null)
                sql += " AND PV.EquipmentRepartition.EquipmentId IN (SELECT Id FROM @EquipmentIds) ";
            sql += " AND PV.EquipmentRepartition.HarvestYearId IN(SELECT Id FROM @HarvestYearIds); ";

            var farmIds = new List<Guid>();

            using (var dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var cmd = dalSession.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@FarmGroupId", farmGroupId);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    // One domain parameter serves all statements in the batch.
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if (equipmentIds != null)
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            farmIds.Add(reader.GetGuidValue("FarmId"));
                        }

                        // Equipement Ids
                        if (equipmentIds == null)
                        {
                            equipmentIds = new List<Guid>();

                            // Moves to the equipment-id result set, which exists only when
                            // equipmentIds was null.
                            reader.NextResult();
                            while (reader.Read())
                            {
                                equipmentIds.Add(reader.GetGuidValue("EquipmentId"));
                            }
                        }

                        // Called once farms and equipment ids are known, and before any
                        // repartition row is applied.
                        repartitions.AddFarmGroup(farmGroupId, farmIds, equipmentIds);

                        reader.NextResult();
                        while (reader.Read())
                        {
                            var farmId = reader.GetGuidValue("FarmId");
                            var equipmentId = reader.GetGuidValue("EquipmentId");
                            var harvestYearId = reader.GetGuidValue("HarvestYearId");
                            // A missing Percentage falls back to zero.
                            var percentage = reader.GetValue("Percentage", decimal.Zero);

                            repartitions.Update(farmId, equipmentId, harvestYearId, percentage);
                        }
                    }
                }

                // Completion happens after the command and reader are disposed, and only if no
                // error was recorded.
                if (BusinessResult.IsSuccess)
                    dalSession.Complete();
            }
        }

        /// <summary>
        /// Groups the given equipments by farm group, then runs the private Load once per group
        /// into one shared result. For example, E1 and E2 in G1 with E3 in G2 give {G1:[E1,E2],
        /// G2:[E3]} and two batches. Ids not found in the domain are dropped.
        /// </summary>
        public EquipmentRepartitions Load(List<Guid> harvestYearIds, List<Guid> equipmentIds)
        {
            const string sqlFarmGroupIds =
                @"
SELECT 
    PV.Equipment.FarmGroupId,
    PV.Equipment.Id
FROM PV.Equipment
WHERE PV.Equipment.Id IN (SELECT Id FROM @EquipmentIds)
AND PV.Equipment.DomainId = @DomainId;
";
            var farmGroupIds = new Dictionary<Guid, List<Guid>>();

            using (var dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var cmd = dalSession.CreateSqlCommand(sqlFarmGroupIds))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var farmGroupId = reader.GetGuidValue("FarmGroupId");
                            // The first row for a group creates its list.
                            if (!farmGroupIds.ContainsKey(farmGroupId))
                                farmGroupIds[farmGroupId] = new ();

                            farmGroupIds[farmGroupId].Add(reader.GetGuidValue("Id"));
                        }
                    }
                    if (BusinessResult.IsSuccess)
                        dalSession.Complete();
                }
            }

            var repartitions = new EquipmentRepartitions();

            foreach (var pair in farmGroupIds)
            {
                Load(repartitions, pair.Key, harvestYearIds, pair.Value);
            }

            // Farm data is attached once, after all groups are loaded, so it covers every farm id
            // collected.
            ApplyManagedFarm(repartitions, Connect, BusinessResult);
            return repartitions;
        }

        private static void ApplyManagedFarm(EquipmentRepartitions repartitions, ConnectBase connect, BusinessResult br)
        {
            // Returns without loading anything when there are no repartitions.
            if (repartitions == null)
                return;

            var farmLoader = new Economic.Utility.FarmLoader(br, connect);
            // Farm records are fetched for every farm id in the repartitions, then handed back to
            // it.
            var farms = farmLoader.GetFarms(repartitions.FarmIds);
            repartitions.SetManagedFarms(farms);
        }
    }
}
