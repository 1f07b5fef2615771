/*
 * Reads, saves and deletes links between farms and specifications in PV.Specification_Farm, always
 * limited to the current domain. Loading sends the farm ids as a table parameter and groups the
 * ordered rows per farm. Saving treats each farm's list as complete, and deleting filters by
 * optional farm and specification lists. After a write, the affected farms in PV.Farm get a
 * self-assigning update through UpdateChangeTracking, or a domain-wide one. A last helper forwards
 * farm labor team deletion unless the business result already has violations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Linq;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLaborTeam;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.Farm
{
    public partial class FarmDalService : ThirdDalService, IFarmDataAccess
    {
        /// <summary>
        /// Returns one tuple per farm that has at least one link, so farms without links are left
        /// out rather than paired with an empty list. Grouping depends on ORDER BY SF.FarmId,
        /// because GroupAdjacent only merges consecutive rows: rows A, A, B give two groups, A with
        /// two specifications and B with one.
        /// </summary>
        private static List<Tuple<Guid, List<FarmSpecification>>> LoadSpecifications(
            IEnumerable<Guid> farmIds,
            ConnectBase conn,
            BusinessResult br
        )
        {
            // An empty id list returns at once and never reaches the database.
            if (!farmIds.Any())
            {
                return new List<Tuple<Guid, List<FarmSpecification>>>();
            }

            return SqlQueryService
                .ExecuteReader(
                    @"
SELECT SF.FarmId, SF.SpecificationId, SF.ContractNumber
FROM PV.Specification_Farm SF
    INNER JOIN @FarmIds FarmIds ON SF.FarmId = FarmIds.Id
WHERE DomainId = @DomainId
ORDER BY SF.FarmId, SF.SpecificationId
",
                    ReadFarmSpecification,
                    conn,
                    br,
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds)
                )
                .GroupAdjacent(item => item.Item1)
                .Select(group => Tuple.Create(group.Key, group.Select(item => item.Item2).ToList()))
                .ToList();
        }

        private static Tuple<Guid, FarmSpecification> ReadFarmSpecification(DataAccessReaderResult r)
        {
            var farmId = r.GetValue<Guid>("FarmId");

            var value = new FarmSpecification
            {
                SpecificationId = r.GetValue<Guid>("SpecificationId"),
                ContractNumber = r.GetValue<string>("ContractNumber", null),
            };

            return Tuple.Create(farmId, value);
        }

        public static void SaveSpecifications(IList<Common.Third.Farm.Farm> farms, ConnectBase conn, BusinessResult br)
        {
            const string sql = @"
DECLARE @UpdatedFarmIds TABLE (Id uniqueidentifier);

MERGE INTO PV.Specification_Farm Dst
USING (
    SELECT @DomainId AS DomainId, Ids.Value1 AS FarmId, Ids.Value2 AS SpecificationId, ContractNumbers.Value1 AS ContractNumber
    FROM @Ids Ids
        INNER JOIN @ContractNumbers ContractNumbers ON Ids.N = ContractNumbers.N
) Src
ON Dst.DomainId = Src.DomainId AND Dst.FarmId = Src.FarmId AND Dst.SpecificationId = Src.SpecificationId
WHEN NOT MATCHED THEN
    INSERT (DomainId, FarmId, SpecificationId, ContractNumber)
    VALUES (Src.DomainId, Src.FarmId, Src.SpecificationId, Src.ContractNumber)
WHEN MATCHED THEN
    UPDATE SET Dst.ContractNumber=Src.ContractNumber
OUTPUT INSERTED.FarmId INTO @UpdatedFarmIds
;

DELETE SF
OUTPUT DELETED.FarmId INTO @UpdatedFarmIds
FROM PV.Specification_Farm SF
LEFT OUTER JOIN @Ids Ids on SF.FarmId = Ids.Value1 and SF.SpecificationId = Ids.Value2
WHERE
    SF.DomainId = @DomainId
    AND Ids.Value1 IS NULL
    AND SF.FarmId IN (SELECT Id FROM @FarmIds)
;

SELECT DISTINCT Id FROM @UpdatedFarmIds;
";

            // ToList makes a new list, so dropping farms here does not change the caller's list.
            farms = farms.Where(item => item.Specifications != null).ToList();
            if (farms.Count == 0)
            {
                return;
            }

            var farmIds = farms.Select(item => item.Id).ToList();
            var specifications = farms
                .SelectMany(farm => farm.Specifications.Select(item => Tuple.Create(farm.Id, item.SpecificationId)))
                .ToList();
            // Both lists come from the same SelectMany order, so the Nth pair lines up with the
            // Nth contract number. The SQL joins @Ids and @ContractNumbers on N, so both lists
            // must keep the same order and length.
            var contractNumbers = farms.SelectMany(farm => farm.Specifications.Select(item => item.ContractNumber)).ToList();

            var updatedFarmIds = SqlQueryService
                .ExecuteReader<Guid>(
                    sql,
                    "Id",
                    conn,
                    br,
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds),
                    SqlQueryService.CreateNListParameter("@Ids", specifications),
                    SqlQueryService.CreateNListParameter("@ContractNumbers", contractNumbers)
                );

            UpdateChangeTracking(updatedFarmIds, conn, br);
        }

        /// <summary>
        /// A null list adds no filter on its column, so two nulls delete every link in the domain.
        /// A non-null empty list matches no rows and deletes nothing.
        /// </summary>
        public static void DeleteSpecifications(
            IList<Guid> farmIds,
            IList<Guid> specificationsIds,
            ConnectBase conn,
            BusinessResult br
        )
        {
            var query = @"
DELETE
FROM PV.Specification_Farm
WHERE DomainId = @DomainId";

            var parameters = new List<SqlParameter>();
            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (farmIds != null)
            {
                query += @"
    AND FarmId IN (SELECT Id FROM @FarmIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
            }

            if (specificationsIds != null)
            {
                query += @"
    AND SpecificationId IN (SELECT Id FROM @SpecificationIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", specificationsIds));
            }

            // The terminator is added after the optional filters so it closes whatever conditions
            // were appended.
            query += @"
;";

            SqlQueryService.ExecuteNonQuery(query, conn, br, SyncConcept, parameters);

            if (farmIds == null)
            {
                // Without a farm filter any farm of the domain may have lost links, so all are flagged.
                SqlQueryService.ExecuteNonQuery(
                    @"
UPDATE PV.Farm
SET DomainId = DomainId
WHERE DomainId = @DomainId;",
                    conn,
                    br,
                    SyncConcept,
                    SqlQueryService.CreateDomainIdParameter()
                );
                return;
            }

            // Every given farm is touched, even one that had no matching link.
            UpdateChangeTracking(farmIds, conn, br);
        }

        /// <summary>
        /// Called with the MERGE/DELETE output or with a caller's list, which may repeat ids.
        /// Distinct removes the repeats, and an empty list returns before any SQL runs.
        /// </summary>
        private static void UpdateChangeTracking(IList<Guid> farmIds, ConnectBase conn, BusinessResult br)
        {
            farmIds = farmIds.Distinct().ToList();
            if (farmIds.Count == 0)
            {
                return;
            }

            // The self-assignment changes no values but still counts as an update of each matched
            // Farm row.
            const string sql = @"
UPDATE PV.Farm
SET DomainId = DomainId
WHERE DomainId = @DomainId
    AND FarmId IN (SELECT Id FROM @Ids);";

            SqlQueryService.ExecuteNonQuery(
                sql,
                conn,
                br,
                SyncConcept,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@Ids", farmIds)
            );
        }

        private static void DeleteFarmLaborTeamFromFarmGroupIds(
            List<Guid> farmGroupIdsToDelete,
            BusinessResult br
        )
        {
            // Once violations exist, the labor team deletion is skipped and br is left as it is.
            if (br.HasViolations())
            {
                return;
            }

            br.Merge(FarmLaborTeamDalService.Delete(farmGroupIdsToDelete));
        }
    }
}
