/*
 * Collects the harvest-year and equipment ids that equipment pricing needs, and turns such id sets
 * into prices. Each query method opens its own DataAccessSession over the shared connection and
 * BusinessResult, and filters by the current domain id. It reads Guid columns into two HashSets,
 * so repeated rows collapse into one id. It then commits only if BusinessResult still reports
 * success. Load takes id sets like those returned here, loads settings when none are given, then
 * passes the loaded equipments and costs to EquipmentCostComputer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    public class EquipmentPriceLoader
    {
        /// <summary>
        /// Shared by every method; each query opens and disposes its own session on this
        /// connection.
        /// </summary>
        private readonly ConnectBase _connect;
        /// <summary>
        /// Collects query errors; each method checks IsSuccess after reading to decide whether to
        /// complete its session.
        /// </summary>
        private readonly BusinessResult _businessResult;

        public EquipmentPriceLoader(BusinessResult businessResult, ConnectBase connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        /// <summary>
        /// Get HarvestYear Ids and Equipment Ids in tuple
        /// Where 
        /// Item1is the HaverstYear Ids
        /// Item2 is the Equipment Ids
        /// </summary>
        public Tuple<HashSet<Guid>, HashSet<Guid>> GetAllHarvestYearIdsEquipmentIds()
        {
            // Each equipment of the domain is joined to every harvest year of the same domain,
            // giving a cross product. For example, 3 equipments and 2 years give 6 rows but sets
            // of 3 and 2 ids.
            const string sql =
                @"
SELECT Equipment.Id EquipmentId, HarvestYear.Id HarvestYearId
FROM PV.Equipment
    INNER JOIN PV.HarvestYear ON PV.HarvestYear.DomainId = PV.Equipment.DomainId
WHERE PV.Equipment.DomainId = @DomainId";

            // HashSets absorb the repeated ids that the cross join produces.
            var harvestyearIds = new HashSet<Guid>();
            var equipmentIds = new HashSet<Guid>();

            using (var dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = dalSession.CreateSqlCommand(sql))
                {
                    // The domain id is read from SqlQueryService at call time, not fixed in the
                    // constructor.
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            equipmentIds.Add(reader.GetGuidValue("EquipmentId"));
                            harvestyearIds.Add(reader.GetGuidValue("HarvestYearId"));
                        }
                    }
                    // When an error was recorded, Complete is skipped and the session is disposed
                    // without being completed.
                    if (_businessResult.IsSuccess)
                        dalSession.Complete();
                }
            }
            return Tuple.Create(harvestyearIds, equipmentIds);
        }

        /// <summary>
        /// Returns the harvest years and equipments attached to the given actions. When
        /// IsNullOrEmpty holds for actionIds, it returns two empty sets without querying.
        /// </summary>
        public Tuple<HashSet<Guid>, HashSet<Guid>> GetHarvestYearIdsEquipmentIds(List<Guid> actionIds)
        {
            var equipmentIds = new HashSet<Guid>();
            var harvestyearIds = new HashSet<Guid>();
            if (actionIds.IsNullOrEmpty())
                return Tuple.Create(harvestyearIds, equipmentIds);

            // Action and ActionSupport_Equipment rows must match on both action id and DomainId.
            // GROUP BY collapses duplicate triples.
            const string sql =
                @"
SELECT ActionId,HarvestYearId,EquipmentId 
FROM PV.Action A
    INNER JOIN PV.ActionSupport_Equipment ASE ON ASE.ActionId = A.Id AND A.DomainId = ASE.DomainId
WHERE ActionId IN (Select Id From @ActionIds)
    AND A.DomainId = @DomainId
GROUP BY ActionId,HarvestYearId,EquipmentId";

            using (var dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = dalSession.CreateSqlCommand(sql))
                {
                    // The ids go in as a table parameter, read by the IN subquery as a table with
                    // an Id column.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            equipmentIds.Add(reader.GetGuidValue("EquipmentId"));
                            harvestyearIds.Add(reader.GetGuidValue("HarvestYearId"));
                        }
                    }
                    if (_businessResult.IsSuccess)
                        dalSession.Complete();
                }
            }
            return Tuple.Create(harvestyearIds, equipmentIds);
        }

        /// <summary>
        ///  Get HarvestYear Ids and Equipment Ids in tuple
        ///  Where 
        ///     - Item1 is the HaverstYear Ids
        ///     - Item2 is the Equipment Ids
        /// </summary>
        /// <param name="actionIds">Ids des Actions</param>
        /// <param name="supportIds">Ids des supports</param>
        public Tuple<HashSet<Guid>, HashSet<Guid>> GetHarvestYearIdsEquipmentIds(
            IReadOnlyCollection<Guid> actionIds,
            IReadOnlyCollection<Guid> supportIds,
            DateTime? startDate,
            DateTime? endDate
        )
        {
            var equipmentIds = new HashSet<Guid>();
            var harvestyearIds = new HashSet<Guid>();
            // The query runs only if supports or actions are given. Dates alone return two empty
            // sets.
            if (supportIds.IsNullOrEmpty() && actionIds.IsNullOrEmpty())
                return Tuple.Create(harvestyearIds, equipmentIds);

            // Parameters are gathered alongside the SQL fragments so that each optional clause
            // brings its own parameter. The domain parameter is always needed by the base WHERE.
            var sqlParams = new List<Microsoft.Data.SqlClient.SqlParameter>()
            {
                SqlQueryService.CreateDomainIdParameter()
            };
            // Base query. Each optional filter is appended as an AND line ending in a newline, so
            // the clauses stay separate and GROUP BY can follow.
            var sql = @" 
SELECT HarvestYearId, EquipmentId 
FROM PV.Action A
    INNER JOIN PV.ActionSupport_Equipment ASE ON ASE.ActionId = A.Id AND A.DomainId = ASE.DomainId
WHERE A.DomainId = @DomainId
";

            // Filters combine with AND. If both supports and actions are given, a row must match
            // one of each.
            if (!supportIds.IsNullOrEmpty())
            {
                sql += "    AND SupportId IN (SELECT Id FROM @SupportIds)\n";
                sqlParams.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
            }
            if (!actionIds.IsNullOrEmpty())
            {
                sql += "    AND A.Id IN (SELECT Id FROM @ActionIds)\n";
                sqlParams.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
            }
            // Add starting date if we need to
            if (startDate.HasValue)
            {
                // Together with the end-date filter below, this keeps only actions lying wholly
                // inside the window. An action from 1 to 10 passes startDate 1 and endDate 10 but
                // fails endDate 9.
                sql += "    AND A.StartingDate >= @StartingDate\n";
                sqlParams.Add(SqlQueryService.CreateDateParameter("@StartingDate", startDate.Value));
            }
            // Add ending date if we need to
            if (endDate.HasValue)
            {
                sql += "    AND A.EndingDate <= @EndingDate\n";
                sqlParams.Add(SqlQueryService.CreateDateParameter("@EndingDate", endDate.Value));
            }

            // Appended last because GROUP BY must follow every WHERE condition.
            sql += "GROUP BY HarvestYearId, EquipmentId;\n";



            using (var dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = dalSession.CreateSqlCommand(sql))
                {
                    // Parameters bind by name, so their order in the list does not matter.
                    foreach (var parameter in sqlParams)
                    {
                        cmd.Parameters.Add(parameter);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            equipmentIds.Add(reader.GetGuidValue("EquipmentId"));
                            harvestyearIds.Add(reader.GetGuidValue("HarvestYearId"));
                        }
                    }
                    if (_businessResult.IsSuccess)
                        dalSession.Complete();
                }
            }
            return Tuple.Create(harvestyearIds, equipmentIds);
        }


        /// <summary>
        /// Returns the harvest years of actions that used any of the given equipments inside the
        /// date window. An empty equipment set returns an empty set without querying.
        /// </summary>
        public HashSet<Guid> GetEquipmentUsedHarvestYearIds(ICollection<Guid> equipmentIds, DateTime startingDate, DateTime endingDate)
        {
            var harvestyearIds = new HashSet<Guid>();
            if (equipmentIds.IsNullOrEmpty())
                return harvestyearIds;

            // Equipment is reached through ActionSupport, matching action, support and domain. As
            // above, only actions wholly between the two dates count. DISTINCT already removes
            // repeated years.
            const string sql =
                @"
SELECT DISTINCT A.HarvestYearId
FROM PV.Action A
    INNER JOIN PV.ActionSupport ASU ON(A.Id = ASU.ActionId AND A.DomainId = ASU.DomainId)
        INNER JOIN PV.ActionSupport_Equipment ASE ON(ASU.ActionId = ASE.ActionId AND ASU.SupportId = ASE.SupportId AND ASU.DomainId = ASE.DomainId)
WHERE 
    A.StartingDate >= @StartingDate AND A.EndingDate <= @EndingDate
    AND A.DomainId = @DomainId
    AND ASE.EquipmentId IN (SELECT Id FROM @EquipmentIds)
";

            using (var dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var cmd = dalSession.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@StartingDate", startingDate);
                    cmd.SetParam("@EndingDate", endingDate);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            harvestyearIds.Add(reader.GetGuidValue("HarvestYearId"));
                        }
                    }
                    if (_businessResult.IsSuccess)
                        dalSession.Complete();
                }
            }
            return harvestyearIds;
        }

        /// <summary>
        /// If either id set is empty, an empty EquipmentPrices is returned and nothing is loaded.
        /// </summary>
        public EquipmentPrices Load(HashSet<Guid> equipmentIds, HashSet<Guid> harvestYearIds, EconomicParams? ecoParams = null)
        {
            if (equipmentIds.IsNullOrEmpty() || harvestYearIds.IsNullOrEmpty())
                return new EquipmentPrices();

            // Loading settings from database
            ecoParams ??= new EconomicParams(VelreTo.LoadUserSettings(_connect, _businessResult));

            // Load all the related equipments from database
            var equipments = new EquipmentLoader(_connect, _businessResult).Load(equipmentIds, harvestYearIds);

            // Load the cost objects that will be build with all the related fields from DB
            var costs = VelreTo.ComputeEquipmentCost(equipmentIds, harvestYearIds, ecoParams.SupplyCostKind, _connect, _businessResult);

            return EquipmentCostComputer.ComputeEquipmentPrices(equipments, costs);
        }
    }
}
