/*
 * Reads and writes PV.ActionTrackerNotification rows, each keyed by domain, user and harvest year
 * and holding the oldest action date. It can also map farm groups to their users through
 * PV.FarmLabor and PV.Third. Callers set Connect and BusinessResult first, and every method passes
 * both to SqlQueryService. Most methods return at once when given an empty collection.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action.Tracker;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Action.Tracker
{
    public class TrackerDal
    {
        #region Public data

        public BusinessResult BusinessResult { get; set; }

        public ConnectBase Connect { get; set; }

        #endregion

        /// <summary>
        /// Retourne une liste de tuples contenant en 1er item l'élément de <paramref name="farmGroupIds"/>, et en 2ème la liste des id
        /// des recoltants rattachés à cet élément.
        /// </summary>
        /// <param name="farmGroupIds">La liste des farmGroupId pour lesquel il faut récupérer le recoltant.</param>
        public List<Tuple<Guid, List<Guid>>> GetUserIds(IReadOnlyCollection<Guid> farmGroupIds)
        {
            // No farm groups means no round trip and an empty list.
            if (farmGroupIds.Count == 0)
            {
                return new List<Tuple<Guid, List<Guid>>>();
            }
            // Rows with a null or empty UserId are dropped. The rows are then grouped by farm
            // group. For example, rows (G1,U1), (G1,U2), (G2,U3) become [(G1,[U1,U2]), (G2,[U3])].
            // A farm group with no matching user does not appear in the result.
            return SqlQueryService
                .ExecuteReader(@"
SELECT Ids.Id AS FarmGroupId, T.UserId
FROM @FarmGroupIds Ids
    INNER JOIN PV.FarmLabor FL ON Ids.Id = FL.FarmGroupId AND FL.DomainId = @DomainId
        INNER JOIN PV.Third T ON FL.DomainId = T.DomainId AND FL.FarmLaborId = T.Id
WHERE T.UserId IS NOT NULL AND T.UserId <> '00000000-0000-0000-0000-000000000000'
ORDER BY Ids.Id
",
                    r => Tuple.Create(r.GetValue<Guid>("FarmGroupId"), r.GetValue<Guid>("UserId")),
                    Connect,
                    BusinessResult,
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds))
                .GroupBy(item => item.Item1, item => item.Item2)
                .Select(group => Tuple.Create(group.Key, group.ToList()))
                .ToList();
        }

        public void Save(IReadOnlyCollection<ActionTrackerNotification> notifications)
        {
            if (notifications.Count == 0)
            {
                return;
            }
            // The three lists are joined on N, so the k-th user, harvest year and date form one
            // source row. An unknown key is inserted. An existing key is updated only when the
            // incoming date is older, so the stored date can only move earlier: a stored day 10
            // becomes day 5, but stays day 10 against day 20.
            SqlQueryService.ExecuteNonQuery(@"
MERGE INTO PV.ActionTrackerNotification WITH(HOLDLOCK) Dst
USING (
    SELECT
        @DomainId AS DomainId, UserIds.Value1 AS UsersId, HarvestYearIds.Value1 AS HarvestYearId, LastActionDates.Value1 AS OldestActionDateUtc
    FROM @UserIds UserIds
        INNER JOIN @HarvestYearIds HarvestYearIds ON UserIds.N = HarvestYearIds.N
        INNER JOIN @LastActionDates LastActionDates ON UserIds.N = LastActionDates.N) Src
ON Src.DomainId = Dst.DomainId AND Src.UsersId = Dst.UsersId AND Src.HarvestYearId = Dst.HarvestYearId
WHEN NOT MATCHED THEN INSERT (DomainId, UsersId, HarvestYearId, OldestActionDateUtc) VALUES (Src.DomainId, Src.UsersId, Src.HarvestYearId, Src.OldestActionDateUtc)
WHEN MATCHED AND Src.OldestActionDateUtc < Dst.OldestActionDateUtc THEN UPDATE SET OldestActionDateUtc=Src.OldestActionDateUtc
;",
                Connect,
                BusinessResult,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateNListParameter("@UserIds", notifications.Select(item => item.UserId)),
                SqlQueryService.CreateNListParameter("@HarvestYearIds", notifications.Select(item => item.HarvestYearId)),
                SqlQueryService.CreateNListParameter("@LastActionDates", notifications.Select(item => item.OldestActionDateUtc)));
        }
        /// <summary>
        /// The three public wrappers below each fill exactly one filter of the private Delete and
        /// leave the others null.
        /// </summary>
        public void DeleteFromThirds(IReadOnlyCollection<Guid> thirdIds)
        {
            if (thirdIds.Count == 0)
            {
                return;
            }
            Delete(thirdIds, null, null);
        }

        public void DeleteFromUsers(IReadOnlyCollection<Guid> userIds)
        {
            if (userIds.Count == 0)
            {
                return;
            }
            Delete(null, userIds, null);
        }

        public void DeleteFromHarvestYears(IReadOnlyCollection<Guid> harvestYearIds)
        {
            if (harvestYearIds.Count == 0)
            {
                return;
            }
            Delete(null, null, harvestYearIds);
        }

        public void Delete(Guid userId, IReadOnlyCollection<Guid> harvestYearIds)
        {
            if (harvestYearIds.Count == 0)
            {
                return;
            }
            // The single user becomes a one-element list, so only that user's rows for the given
            // years are removed.
            Delete(null, userId.Yield().ToList(), harvestYearIds);
        }

        /// <summary>
        /// Starts from every notification in the domain whose user appears in PV.Third. Each
        /// non-null collection then adds one AND condition, while null means no filter on that
        /// column. For example, Delete(null, [U], [Y1, Y2]) removes U's rows for Y1 or Y2.
        /// Notifications whose user has no PV.Third row are never removed here.
        /// </summary>
        private void Delete(IReadOnlyCollection<Guid>? thirdIds, IReadOnlyCollection<Guid>? userIds, IReadOnlyCollection<Guid>? harvestYearIds)
        {
            const string CommonDeleteSql = @"
DELETE ATN
FROM PV.ActionTrackerNotification ATN
    INNER JOIN PV.Third T ON T.DomainId = ATN.DomainId AND T.UserId = ATN.UsersId
WHERE ATN.DomainId = @DomainId";
            string deleteSql = CommonDeleteSql;
            var sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(SqlQueryService.CreateDomainIdParameter());
            if (thirdIds != null)
            {
                deleteSql += @"
    AND T.Id IN (SELECT Id FROM @ThirdIds)";
                sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
            }
            if (userIds != null)
            {
                deleteSql += @"
    AND ATN.UsersId IN (SELECT Id FROM @UserIds)";
                sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@UserIds", userIds));
            }
            if (harvestYearIds != null)
            {
                deleteSql += @"
    AND ATN.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
                sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
            }
            SqlQueryService.ExecuteNonQuery(deleteSql, Connect, BusinessResult, null, sqlParameters);
        }

        /// <summary>
        /// Always filtered by domain and user. A null harvestYearIds adds no year filter and
        /// returns the user's rows for every year.
        /// </summary>
        public List<ActionTrackerNotification> Load(Guid userId, IReadOnlyCollection<Guid>? harvestYearIds)
        {
            const string CommonSql = @"
SELECT ATN.UsersId, ATN.HarvestYearId, ATN.OldestActionDateUtc
FROM PV.ActionTrackerNotification ATN
WHERE
    ATN.DomainId = @DomainId
    AND ATN.UsersId = @UserId";
            string sql = CommonSql;
            var sqlParameters = new List<SqlParameter>();
            sqlParameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlParameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
            if (harvestYearIds != null)
            {
                sql += @"
    AND ATN.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
                sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
            }
            return SqlQueryService.ExecuteReader(sql, Read, Connect, BusinessResult, sqlParameters);
        }

        /// <summary>
        /// The stored column is named UsersId, and it maps to UserId.
        /// </summary>
        private static ActionTrackerNotification Read(DataAccessReaderResult r)
        {
            return new ActionTrackerNotification
            {
                UserId = r.GetValue<Guid>("UsersId"),
                HarvestYearId = r.GetValue<Guid>("HarvestYearId"),
                OldestActionDateUtc = r.GetValue<DateTime>("OldestActionDateUtc")
            };
        }
    }
}
