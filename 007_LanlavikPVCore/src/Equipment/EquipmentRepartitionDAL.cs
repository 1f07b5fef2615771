/*
 * Stores, loads and recomputes how each piece of equipment's cost is shared between farms for each
 * harvest year, as rows of PV.EquipmentRepartition keyed by domain, farm, equipment and harvest
 * year. Each public method opens its own DataAccessSession on Connect and marks it complete only
 * when BR reports success. Every method that writes first runs the private Invalidate overloads,
 * which find the maintenance supplies touched by the change and clear their cached supply prices
 * and stock. Composite operations build a second instance of this class on the session's
 * connection so that its nested calls share that session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Microsoft.Data.SqlClient;

// ReSharper disable once CheckNamespace
namespace Lanlavik.PV.Core.Equipment;

/// <summary>
/// Repartition percentages are fractions of 1 (0.25 means a quarter), as the computations in
/// ComputeRepartition and MergeFarmgroupRepartitions show.
/// </summary>
public class EquipmentRepartitionDAL
{
    /// <summary>
    /// Shared result sink: every method reads BR.IsSuccess before completing its session, so BR
    /// must be set before any call. Nested helpers are handed this same instance or merge their own
    /// result into it.
    /// </summary>
    public BusinessResult? BR { get; set; }
    /// <summary>
    /// Connection source for every session this class opens. ComputeRepartition and
    /// MergeFarmgroupRepartitions overwrite it with their session's connection, and it keeps that
    /// value after they return.
    /// </summary>
    public ConnectBase? Connect { get; set; }
    /// <summary>
    /// Single-row insert into the #ER temp table, run once per repartition by GetTempTable. It only
    /// works while the TempTable created there is alive.
    /// </summary>
    private const string PopulateTempTable = @"INSERT INTO #ER (FarmId, EquipmentId, HarvestYearId, DomainId, Percentage)
                                                    VALUES (@FarmId, @EquipmentId, @HarvestYearId, @DomainId, @Percentage);";

    /// <summary>
    /// A null or empty set adds no filter to the lookup, so passing only farmIds covers every
    /// equipment and harvest year of those farms.
    /// </summary>
    private void Invalidate(HashSet<Guid>? equipmentIds, HashSet<Guid>? harvestYearIds, HashSet<Guid>? farmIds)
    {
        var invalidateInfos = new Dictionary<Guid, HashSet<InvalidationInfos>>();
        // Fills invalidateInfos as farm id mapped to its distinct (supply, harvest year) pairs. A
        // maintenance counts for every farm in its equipment's farm group.
        GetInvalidateInfos(equipmentIds, harvestYearIds, farmIds, invalidateInfos);

        // Supply prices are cleared once per farm for all its supplies. Stock is then cleared once
        // per harvest year, restricted to that farm and to the supplies seen in that year.
        foreach ((Guid farmId, IReadOnlyCollection<InvalidationInfos> infos) in invalidateInfos)
        {
            EconomicDalService.InvalidateSuppliesPrice(infos.Select(info => info.SupplyId), farmId, Connect, BR);
            foreach (IGrouping<Guid, InvalidationInfos> infosGroup in infos.GroupBy(info => info.HarvestYearId))
            {
                //Supprime le stock sur l'ensemble des Harvest suivant
                StockEngine.InvalidateStock(infosGroup.Key, new[] { farmId }, infosGroup.Select(info => info.SupplyId).ToList(), null, Connect, BR);
            }
        }
    }

    /// <summary>
    /// Invalidates through farm groups: it reads the farm ids of the given groups, runs the
    /// three-set overload with only those farms, then invalidates the groups' economics.
    /// </summary>
    private void Invalidate(HashSet<Guid> farmGroupIds)
    {
        using var session = new DataAccessSession<SqlDataExceptionHandler<Farm>>(Connect, BR);
        const string query = """
                             SELECT F.FarmId
                             FROM PV.Farm F
                             WHERE F.FarmGroupId IN (SELECT Id FROM @FarmgroupIds) AND F.DomainId = @DomainId;
                             """;
        using var command = session.CreateSqlCommand(query);
        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

        // Only non-empty sets are bound as a table parameter.
        if (farmGroupIds.IsNotNullOrEmpty())
        {
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
        }

        var farmIds = new HashSet<Guid>();
        using (DataAccessReaderResult reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                farmIds.Add(reader.GetGuidValue("FarmId"));
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }

        // With no equipment or harvest-year filter, every maintenance supply of these farms is
        // invalidated.
        Invalidate(null, null, farmIds);
        FarmDalService.InvalidateEconomicFarmGroups(farmGroupIds, Connect, BR);
    }

    /// <summary>
    /// Runs the query built by BuidGetInvalidateInfosQuery and adds one entry per returned row to
    /// dicInvalidateInfos, which must not be null. Each of the three table parameters is bound only
    /// when its set is non-empty, matching exactly the clauses the builder appended.
    /// </summary>
    private void GetInvalidateInfos(HashSet<Guid>? equipmentIds, HashSet<Guid>? harvestYearIds, HashSet<Guid>? farmIds, Dictionary<Guid, HashSet<InvalidationInfos>>? dicInvalidateInfos)
    {
        string query = BuidGetInvalidateInfosQuery(equipmentIds, harvestYearIds, farmIds);

        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(Connect, BR);
        using DataAccessCommand command = session.CreateSqlCommand(query);
        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        if (equipmentIds.IsNotNullOrEmpty())
        {
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
        }

        if (harvestYearIds.IsNotNullOrEmpty())
        {
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
        }

        if (farmIds.IsNotNullOrEmpty())
        {
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
        }

        using (DataAccessReaderResult reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var farmId = reader.GetGuidValue("FarmId");
                var supplyId = reader.GetGuidValue("OtherSupplyId");
                var harvestYearId = reader.GetGuidValue("HarvestYearId");

                // The first row seen for a farm creates its set. Because InvalidationInfos
                // compares both ids, repeated (supply, harvest year) pairs from several
                // maintenances collapse into one entry.
                if (!dicInvalidateInfos!.ContainsKey(farmId))
                {
                    dicInvalidateInfos.Add(farmId, new HashSet<InvalidationInfos>());
                }
                dicInvalidateInfos[farmId].Add(new InvalidationInfos(supplyId, harvestYearId));
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Starts from every maintenance supply in the domain whose maintenance has the status value
    /// filtered on below. It appends one IN clause per non-empty set, so null and empty mean "no
    /// restriction". For example, equipmentIds = {A} and farmIds = {F} with harvestYearIds null
    /// gives two extra clauses: EquipmentId in {A} and FarmId in {F}.
    /// </summary>
    private static string BuidGetInvalidateInfosQuery(HashSet<Guid>? equipmentIds, HashSet<Guid>? harvestYearIds, HashSet<Guid>? farmIds)
    {
        // The Farm join goes through the equipment's FarmGroupId, so one maintenance supply yields
        // one row per farm of that group.
        string query =
            @"select EMS.OtherSupplyId, EM.HarvestYearId, E.FarmGroupId, F.FarmId
from PV.EquipmentMaintenanceSupply EMS
INNER JOIN PV.EquipmentMaintenance EM ON (EMS.EquipmentMaintenanceId = EM.Id AND EMS.DomainId = EM.DomainId)
INNER JOIN PV.Equipment E ON (EM.EquipmentId = E.Id AND EM.DomainId = E.DomainId)
INNER JOIN PV.Farm F ON (E.FarmGroupId = F.FarmGroupId AND E.DomainId = F.DomainId)
WHERE EM.EquipmentMaintenanceStatusId = 1
AND EMS.DomainId = @DomainId";
        if (equipmentIds.IsNotNullOrEmpty())
        {
            query += " AND EM.EquipmentId IN (SELECT Id FROM @EquipmentIds)";
        }
        if (harvestYearIds.IsNotNullOrEmpty())
        {
            query += " AND EM.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
        }
        if (farmIds.IsNotNullOrEmpty())
        {
            query += " AND F.FarmId IN (SELECT Id FROM @FarmIds)";
        }

        return query;
    }

    /// <summary>
    /// Deletes the repartition rows of the given equipment, either for one harvest year or for all
    /// of them when harvestYearId is empty. Supply prices and stock are invalidated first, and then
    /// the equipment's economics.
    /// </summary>
    public void DeleteFromEquipmentIds(IEnumerable<Guid> equipmentIds, Guid harvestYearId)
    {
        // Empty input returns before any session opens. equipmentIds is enumerated several times
        // below, so it should be a stable collection.
        if (!equipmentIds.Any())
        {
            return;
        }

        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        // An empty harvestYearId becomes a null set, so invalidation spans every harvest year.
        // This matches the delete, which then has no HarvestYearId clause.
        Invalidate(new HashSet<Guid>(equipmentIds), GuidHelper.IsNullOrEmpty(harvestYearId) ? null : new HashSet<Guid> { harvestYearId }, null);
        EquipmentDalService.InvalidateEconomic(equipmentIds, harvestYearId, session.Connection, BR);
        var query = @"DELETE ER FROM PV.EquipmentRepartition ER WHERE ER.EquipmentId IN (SELECT Id FROM @EquipmentIds) AND ER.DomainId = @DomainId";
        // The year clause and its parameter are added under the same test, so the SQL and the
        // bound parameters always agree.
        if (!GuidHelper.IsNullOrEmpty(harvestYearId))
        {
            query += " AND ER.HarvestYearId = @HarvestYearId;";
        }

        using DataAccessCommand command = session.CreateSqlCommand(query);
        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
        if (!GuidHelper.IsNullOrEmpty(harvestYearId))
        {
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
        }

        command.ExecuteNonQuery();

        if (BR.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Removes a farm from all equipment repartitions. Invalidation runs first, while the rows
    /// still exist to be found.
    /// </summary>
    public void DeleteFromFarmIds(IEnumerable<Guid>? farmIds)
    {
        if (!farmIds.Any())
        {
            return;
        }

        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        // First pass: removes only this farm's zero-percentage rows, leaving the other farms' rows
        // for that equipment and year in place.
        var query =
            @"DELETE ER FROM PV.EquipmentRepartition ER
                                    WHERE ER.Percentage = 0 AND ER.FarmId = @FarmId AND ER.DomainId = @DomainId";
        // Second pass: for every equipment and harvest year where this farm still has a row,
        // removes all farms' rows, not just this farm's. Because the first pass has already run, a
        // farm that only held 0 % rows no longer triggers this wider delete.
        var queryDeleteFarmWithFarmGroup =
            @"DELETE ER FROM PV.EquipmentRepartition ER
                INNER JOIN PV.EquipmentRepartition ERSource ON ERSource.EquipmentId = ER.EquipmentId AND ERSource.HarvestYearId = ER.HarvestYearId AND ERSource.DomainId = ER.DomainId
                WHERE ERSource.FarmId = @FarmId AND ERSource.DomainId = @DomainId";

        // The farm set is built from farmIds, which must not be null here. Invalidation uses
        // Connect while the economic invalidation uses the session's connection.
        Invalidate(null, null, new HashSet<Guid>(farmIds!));
        FarmDalService.InvalidateEconomicFarms(farmIds, session.Connection, BR);

        // The command is reused for each farm. Parameters are cleared each time so only one
        // @FarmId is bound per execution.
        using (DataAccessCommand command = session.CreateSqlCommand(query))
        {
            foreach (Guid farmId in farmIds)
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                command.ExecuteNonQuery();
            }
        }

        using (DataAccessCommand command = session.CreateSqlCommand(queryDeleteFarmWithFarmGroup))
        {
            foreach (Guid farmId in farmIds)
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                command.ExecuteNonQuery();
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Runs on a private BusinessResult. A failure returns without completing the session and is
    /// merged into BR. Only the result of the simulation is checked before completing.
    /// </summary>
    public void DeleteFromFarmIdsWithUpdateOnLinkedConcepts(IEnumerable<Guid> farmIds)
    {
        // The private BusinessResult lets the code test each step's own outcome before it is
        // merged into BR.
        var bdResult = new BusinessResult();
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        var instance = new EquipmentRepartitionDAL { BR = bdResult, Connect = session.Connection };
        // The rows are loaded before deletion because the equipment ids they hold are needed after
        // the rows are gone.
        List<EquipmentRepartition> savedRepartitions = instance.LoadFromFarmIds(farmIds);
        if (!bdResult.IsSuccess)
        {
            BR!.Merge(bdResult);
            return;
        }

        // DeleteFromFarmIds runs on the session's connection through the nested instance, so it
        // shares this session.
        instance.DeleteFromFarmIds(farmIds);
        if (!bdResult.IsSuccess)
        {
            BR!.Merge(bdResult);
            return;
        }

        // Each affected equipment is taken once, even if it had rows for several farms or years.
        IEnumerable<Guid> savedEquipmentIds = savedRepartitions.Select(i => i.EquipmentId).Distinct();
        bdResult.Merge(EquipmentDalService.SimulateEquipmentUpdates(savedEquipmentIds, session.Connection));
        BR!.Merge(bdResult);
        if (bdResult.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Returns, for each equipment that has rows, its repartition rows across all farms and harvest
    /// years. Equipment with no rows has no key in the result, so callers should use TryGetValue
    /// rather than the indexer.
    /// </summary>
    public Dictionary<Guid, List<EquipmentRepartition>> Load(IEnumerable<Guid> equipmentIds)
    {
        var dic = new Dictionary<Guid, List<EquipmentRepartition>>();
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        // The table-valued parameter is joined directly, so duplicate ids in equipmentIds would
        // duplicate rows.
        const string query =
            """

            SELECT ER.FarmId
            , ER.EquipmentId
            , ER.HarvestYearId
            , ER.Percentage
            FROM PV.EquipmentRepartition ER
            INNER JOIN @EquipmentIds EI ON ER.EquipmentId = EI.Id
            WHERE ER.DomainId = @DomainId;
            """;
        using (DataAccessCommand command = session.CreateSqlCommand(query))
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));

            using (DataAccessReaderResult reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var repartition = ReadRepartition(reader);
                    // Rows are grouped in the order the reader returns them. The query has no
                    // ORDER BY, so the order within a list is not fixed.
                    if (!dic.ContainsKey(repartition.EquipmentId))
                    {
                        dic.Add(repartition.EquipmentId, []);
                    }
                    dic[repartition.EquipmentId].Add(repartition);
                }
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
        return dic;
    }

    /// <summary>
    /// Maps one reader row. Percentage stays null when the column is NULL.
    /// </summary>
    private static EquipmentRepartition ReadRepartition(DataAccessReaderResult reader)
    {
        var repartition = new EquipmentRepartition
        {
            EquipmentId = reader.GetGuidValue("EquipmentId"),
            FarmId = reader.GetGuidValue("FarmId"),
            HarvestYearId = reader.GetGuidValue("HarvestYearId"),
            Percentage = reader.GetNullableValue<decimal>("Percentage")
        };

        return repartition;
    }

    /// <summary>
    /// For each equipment, returns one row per farm of its group and per harvest year of the
    /// domain. Each row holds the stored percentage when one exists, otherwise an equal share.
    /// Nothing is written to the database.
    /// </summary>
    public Dictionary<Guid, List<EquipmentRepartition>> LoadWithDefaultValuesIfNotExisting(List<Common.Equipment.Equipment> entities)
    {
        var dic = new Dictionary<Guid, List<EquipmentRepartition>>();
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        // The default share is 1 / number of farms rounded to 4 decimals, so three farms get
        // 0.3333 each and the defaults total 0.9999. An equipment whose group has no farms yields
        // no rows.
        const string query =
            @"WITH FarmCountCTE (FarmGroupId, DomainId, FarmCount) AS
	                    (
		                    SELECT F.FarmGroupId, F.DomainId, COUNT(F.FarmId)
		                    FROM PV.Farm F
		                    WHERE F.FarmGroupId = @FarmGroupId
		                    GROUP BY F.FarmGroupId, F.DomainId
	                    )
 
	                    SELECT ISNULL(ER.FarmId, F.FarmId) AS FarmId
                            , ISNULL(ER.EquipmentId, E.Id) AS EquipmentId
                            , ISNULL(ER.HarvestYearId, HY.Id) AS HarvestYearId
                            , ISNULL(ER.DomainId, F.DomainId) AS DomainId
                            , ISNULL(ER.Percentage, Round(1.0 / CTE.FarmCount,4,0)) AS [Percentage]
	                    FROM PV.Equipment E
	                    INNER JOIN FarmCountCTE CTE ON E.FarmGroupId = CTE.FarmGroupId AND E.DomainId = CTE.DomainId AND E.FarmGroupId IS NOT NULL
	                    INNER JOIN PV.Farm F ON F.FarmGroupId = CTE.FarmGroupId
	                    CROSS JOIN PV.HarvestYear HY
	                    LEFT OUTER JOIN PV.EquipmentRepartition ER ON E.Id = ER.EquipmentId AND F.FarmId = ER.FarmId AND HY.Id = ER.HarvestYearId AND E.DomainId = ER.DomainId
	                    WHERE E.Id = @EquipmentId  
                        AND E.Domainid = @DomainId 
                        AND HY.DomainId = @DomainId";
        using (DataAccessCommand command = session.CreateSqlCommand(query))
        {
            foreach (Common.Equipment.Equipment entity in entities)
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", entity.Id));
                // FarmGroupId must have a value, since .Value on a null Nullable throws
                // InvalidOperationException. The group id is passed separately because the CTE
                // filters on it before joining the equipment.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", entity.FarmGroupId!.Value));

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    var repartitions = new List<EquipmentRepartition>();
                    while (reader.Read())
                    {
                        var repartition = new EquipmentRepartition();
                        repartition.FarmId = reader.GetGuidFromDataReader("FarmId");
                        repartition.HarvestYearId = reader.GetGuidFromDataReader("HarvestYearId");
                        repartition.Percentage = reader.GetDecimalFromDataReader("Percentage");
                        repartition.EquipmentId = reader.GetGuidFromDataReader("EquipmentId");
                        repartitions.Add(repartition);
                    }

                    // Dictionary.Add throws on a repeated key, so entities must not contain the
                    // same Id twice. An equipment with no matching rows still gets an empty list.
                    dic.Add(entity.Id, repartitions);
                }
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
        return dic;
    }

    /// <summary>
    /// Seeds each given harvest year by copying, row for row, the repartitions of the harvest year
    /// whose YearId is one lower. Both percentages and farms are copied.
    /// </summary>
    internal void CreateFromHarvestYears(IEnumerable<HarvestYear>? harvestYears)
    {
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        // The INSERT has no column list and relies on the table's columns being FarmId,
        // EquipmentId, HarvestYearId, DomainId, Percentage in that order.
        const string query =
            """
                                        INSERT INTO PV.EquipmentRepartition 
                                        SELECT ER.FarmId, ER.EquipmentId, @HarvestYearId, ER.DomainId, ER.Percentage FROM PV.EquipmentRepartition ER 
                                        INNER JOIN PV.HarvestYear h on h.Id = ER.HarvestYearId AND h.DomainId = ER.DomainId
                                        WHERE h.YearId = @YearId AND h.DomainId = @DomainId
            """;
        using (DataAccessCommand command = session.CreateSqlCommand(query))
        {
            // Ascending YearId lets a batch chain. With YearIds 5 and 6 both new, 5 first copies
            // from 4, then 6 copies the rows just inserted for 5. harvestYears must not be null.
            foreach (HarvestYear harvestYear in harvestYears!.OrderBy(i => i.YearId))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The source year is always YearId - 1, so a year whose predecessor has no rows is
                // left with none.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", harvestYear.YearId - 1));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYear.Id));
                command.ExecuteNonQuery();
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Returns every repartition row of the farms in the group, sorted by harvest year and then
    /// equipment, so one equipment-year's farms are adjacent.
    /// </summary>
    public List<EquipmentRepartition> LoadFromFarmGroupId(Guid farmGroupId)
    {
        var repartitions = new List<EquipmentRepartition>();
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        const string query = """
                             SELECT ER.FarmId, ER.EquipmentId, ER.HarvestYearId, ER.Percentage FROM PV.EquipmentRepartition ER 
                                                 INNER JOIN PV.Farm F ON F.FarmId = ER.FarmId AND F.DomainId = ER.DomainId                            
                                                 WHERE F.FarmGroupId = @FarmGroupId AND ER.DomainId = @DomainId ORDER BY ER.HarvestYearId, ER.EquipmentId;
                             """;
        using (DataAccessCommand command = session.CreateSqlCommand(query))
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
            using (DataAccessReaderResult reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    repartitions.Add(ReadRepartition(reader));
                }
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
        return repartitions;
    }

    /// <summary>
    /// Returns all rows for the given farms, across every equipment and harvest year.
    /// </summary>
    public List<EquipmentRepartition> LoadFromFarmIds(IEnumerable<Guid> farmIds)
    {
        var repartitions = new List<EquipmentRepartition>();
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        const string query =
            """

            SELECT ER.FarmId
            , ER.EquipmentId
            , ER.HarvestYearId
            , ER.Percentage 
            FROM PV.EquipmentRepartition ER
            INNER JOIN @FarmIds F ON ER.FarmId = F.Id
            WHERE ER.DomainId = @DomainId;
            """;
        using (DataAccessCommand command = session.CreateSqlCommand(query))
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
            using (DataAccessReaderResult reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    repartitions.Add(ReadRepartition(reader));
                }
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
        return repartitions;
    }

    /// <summary>
    /// Returns all rows for the given harvest years, across every farm and equipment.
    /// </summary>
    public List<EquipmentRepartition> LoadFromHarvestYearIds(IEnumerable<Guid> harvestYearIds)
    {
        var repartitions = new List<EquipmentRepartition>();
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        const string query =
            """

            SELECT ER.FarmId
            , ER.EquipmentId
            , ER.HarvestYearId
            , ER.Percentage 
            FROM PV.EquipmentRepartition ER
            INNER JOIN @HarvestYearIds HY ON ER.HarvestYearId = HY.Id
            WHERE ER.DomainId = @DomainId;
            """;
        using (DataAccessCommand command = session.CreateSqlCommand(query))
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
            using (DataAccessReaderResult reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    repartitions.Add(ReadRepartition(reader));
                }
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
        return repartitions;
    }

    /// <summary>
    /// Creates #ER on the session's connection and inserts one row per repartition. The caller owns
    /// the returned TempTable and must keep it alive while the MERGE that reads #ER runs.
    /// </summary>
    private static TempTable GetTempTable(DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition> session, IEnumerable<EquipmentRepartition> equipmentRepartitions)
    {
        // Percentage is decimal(18,7) here, so values are held with 7 decimal places in the temp
        // table.
        var tempTable = new TempTable(session.Connection, "#ER", """

                                                                    FarmId uniqueidentifier
                                                                    , EquipmentId uniqueidentifier
                                                                    , HarvestYearId uniqueidentifier
                                                                    , DomainId int
                                                                    , Percentage decimal(18,7)
                                                                """
        );
        // One INSERT per repartition. DomainId comes from the shared domain parameter rather than
        // from the item.
        using (DataAccessCommand command = session.CreateSqlCommand(PopulateTempTable))
        {
            foreach (EquipmentRepartition equipmentRepartition in equipmentRepartitions)
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", equipmentRepartition.FarmId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentId", equipmentRepartition.EquipmentId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", equipmentRepartition.HarvestYearId));
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Percentage", equipmentRepartition.Percentage));
                command.ExecuteNonQuery();
            }
        }

        return tempTable;
    }

    /// <summary>
    /// Upserts the given rows: a row is inserted when its domain, farm, harvest year and equipment
    /// key is new, and its percentage is overwritten when the key exists. Existing rows not in the
    /// input are left untouched.
    /// </summary>
    public void Merge(IEnumerable<EquipmentRepartition> equipmentRepartitions)
    {
        // HOLDLOCK keeps the key range locked between match and insert. The source must hold each
        // key once, since SQL Server rejects a MERGE that updates the same target row twice.
        const string query = """
                             MERGE INTO PV.EquipmentRepartition WITH (HOLDLOCK) ER
                                                             USING #ER AS SOURCE
                                                             ON(SOURCE.DomainId = ER.DomainId AND SOURCE.FarmId = ER.FarmId AND SOURCE.HarvestYearId = ER.HarvestYearId AND SOURCE.EquipmentId = ER.EquipmentId)
                                                             WHEN NOT MATCHED THEN
                                                                 INSERT(FarmId, EquipmentId, HarvestYearId, DomainId, Percentage)
                                                                 VALUES(FarmId, EquipmentId, HarvestYearId, DomainId, Percentage)
                                                             WHEN MATCHED THEN
                                                                 UPDATE SET
                                                                 FarmId = SOURCE.FarmId,
                                                                 EquipmentId = SOURCE.EquipmentId,
                                                                 HarvestYearId = SOURCE.HarvestYearId,
                                                                 DomainId = SOURCE.DomainId,
                                                                 Percentage = SOURCE.Percentage;
                             """;
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        // The three sets are filtered independently, so invalidation covers every combination of a
        // listed equipment, year and farm, not only the exact triples being merged.
        Invalidate(new HashSet<Guid>(equipmentRepartitions.Select(item => item.EquipmentId)),
                                     new HashSet<Guid>(equipmentRepartitions.Select(item => item.HarvestYearId)),
                                     new HashSet<Guid>(equipmentRepartitions.Select(item => item.FarmId))
                                    );
        // The exact distinct (farm, harvest year) pairs are passed as a two-column list parameter
        // for the farm economic invalidation.
        const string farmHarvestYearsString = "SELECT Value1 AS FarmId, Value2 AS HarvestYearId FROM @FarmHarvestYearIds";
        var farmHarvestYears = new List<SqlParameter>
        {
            SqlQueryService.CreateNListParameter("@FarmHarvestYearIds", equipmentRepartitions.Select(item => Tuple.Create(item.FarmId, item.HarvestYearId)).Distinct().ToList())
        };
        EconomicDalService.InvalidateEconomicFarms(farmHarvestYearsString, true, farmHarvestYears, session.Connection, BR);

        // The using block drops #ER right after the MERGE, still inside the session.
        using (GetTempTable(session, equipmentRepartitions))
        {
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.ExecuteNonQuery();
            }
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Recomputes each equipment's shares for one harvest year from the farms' worked area, or from
    /// worked duration when the equipment's price for that year is set in hours. Each equipment's
    /// rows are then merged or deleted and its updates are simulated.
    /// </summary>
    public void ComputeRepartition(EquipmentRepartitionFilter filter)
    {
        // fl is the total that each equipment's percentages must add up to.
        const int fl = 1;
        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        // Connect is switched to the session's connection so that Invalidate runs inside this
        // session.
        Connect = session.Connection;
        Invalidate(new HashSet<Guid>(filter.EquipmentIds), new HashSet<Guid> { filter.HarvestYearId }, null);
        EquipmentDalService.InvalidateEconomic(filter.EquipmentIds, filter.HarvestYearId, session.Connection, BR);
        // The CTE sums the worked surface and duration per farm of the equipment's group over that
        // year's plots. Each farm's share is its sum divided by the equipment's total. For
        // example, areas 30 and 70 give 0.3 and 0.7. When total duration is 0 or null, RepDuration
        // is NULL.
        var query = @"WITH CTE (farmId, area, duration, isHourUnit, equipmentId) AS
                                    (
                                        SELECT 
	                                        f.farmId,
	                                        SUM(ast.WorkedSurface)
		                                    , SUM(aste.Duration)
		                                    , ISNULL(ep.IsHourUnit,0)
			                                , e.id
		                                FROM pv.equipment e
	                                    INNER JOIN PV.Farm f ON f.FarmGroupId = e.FarmGroupId AND e.DomainId = f.DomainId
	                                    LEFT OUTER JOIN PV.Plot p ON p.farmId = f.farmId and p.harvestYearId = @HarvestYearId
	                                    LEFT OUTER JOIN pv.equipmentPrice ep ON ep.EquipmentId = e.Id AND ep.HarvestYearId = @HarvestYearId
	                                    LEFT OUTER JOIN pv.ActionSupport_Equipment aste ON (aste.EquipmentId = e.Id AND aste.DomainId = e.DomainId AND aste.supportId = p.supportId)
                                        LEFT OUTER JOIN pv.ActionSupport ast ON ast.ActionId = aste.ActionId AND ast.SupportId = aste.SupportId AND aste.DomainId = ast.DomainId   

                                        WHERE e.Id IN (SELECT Id FROM @EquipmentIds) AND e.DomainId = @DomainId
	                                    GROUP BY f.farmid, e.id, ep.ishourunit
	                                    )

	                                    SELECT c.equipmentId AS EquipmentId, c.farmId AS FarmId, c.ishourunit AS UseDuration,
	                                    c.area * 1.0 / SUM(c.area) OVER(PARTITION BY c.equipmentId) AS RepArea,
	                                    CASE 
		                                    WHEN ISNULL(SUM(c.duration) OVER(PARTITION BY c.equipmentId) ,0) <> 0 THEN ( c.duration* 1.0 / SUM(c.duration) OVER(PARTITION BY c.equipmentId)) 
		                                    ELSE NULL
	                                    END AS RepDuration
                                        FROM cte c 
                                        ORDER BY c.equipmentId, c.farmId";

        using DataAccessCommand command = session.CreateSqlCommand(query);
        var dic = new Dictionary<Guid, List<EquipmentRepartition>>();
        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", filter.EquipmentIds));
        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
        using (DataAccessReaderResult reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var item = new EquipmentRepartition();
                item.EquipmentId = reader.GetGuidFromDataReader("EquipmentId");
                item.FarmId = reader.GetGuidFromDataReader("FarmId");
                item.HarvestYearId = filter.HarvestYearId;
                // UseDuration comes from ISNULL(IsHourUnit, 0), so an equipment with no price row
                // for the year is shared by area.
                if (reader.GetShortAsBoolFromDataReader("UseDuration"))
                {
                    item.Percentage = reader.GetNullableDecimalFromDataReader("RepDuration");
                }
                else
                {
                    item.Percentage = reader.GetNullableDecimalFromDataReader("RepArea");
                }

                if (dic.ContainsKey(item.EquipmentId))
                {
                    dic[item.EquipmentId].Add(item);
                }
                else
                {
                    dic.Add(item.EquipmentId, [item]);
                }
            }
        }

        foreach ((Guid equipmentId, List<EquipmentRepartition> equipmentRepartitions) in dic)
        {
            var equipmentRepartitionDAL = new EquipmentRepartitionDAL { Connect = session.Connection, BR = BR };
            // The first farm with a value absorbs the rounding gap. Sum skips nulls, so with three
            // shares of 0.3333333 the first becomes 0.3333333 + 1 - 0.9999999 = 0.3333334 and the
            // total is exactly 1.
            EquipmentRepartition? nodeToUpdate = equipmentRepartitions.FirstOrDefault(item => item.Percentage.HasValue);
            if (nodeToUpdate != null)
            {
                nodeToUpdate.Percentage = nodeToUpdate.Percentage + fl - equipmentRepartitions.Sum(item => item.Percentage);
            }

            // When no farm has a value (for example, no worked duration for an hour-based
            // equipment), the year's rows for that equipment are deleted instead of being merged.
            if (equipmentRepartitions.All(i => !i.Percentage.HasValue))
            {
                equipmentRepartitionDAL.DeleteFromEquipmentIds([equipmentId], filter.HarvestYearId);
            }
            else
            {
                // Farms without a value are stored as 0, so every farm of the group keeps a row.
                foreach (EquipmentRepartition equipmentRepartition in equipmentRepartitions.Where(i => !i.Percentage.HasValue))
                {
                    equipmentRepartition.Percentage = 0;
                }

                // Merge runs on a fresh instance that shares this session's connection and BR, so
                // its failure shows up in BR right away.
                equipmentRepartitionDAL.Merge(equipmentRepartitions);
                // On failure the method returns before completing the session, leaving the
                // remaining equipment unprocessed.
                if (!BR.IsSuccess)
                {
                    return;
                }
            }

            // Updates are simulated for one equipment at a time, after its rows have been written.
            BR!.Merge(EquipmentDalService.SimulateEquipmentUpdates(equipmentRepartitions.Select(item => item.EquipmentId).Distinct(), session.Connection));
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Realigns the repartitions of the given farm groups' equipment in one batch. It removes rows
    /// of farms that have left the group, then adds missing rows for each farm and harvest year at
    /// an equal share rounded to 4 decimals. For equipment of another group that already has rows
    /// on these groups' farms for a year, it adds 0 % rows for these farms. Finally it rewrites
    /// DomainId with its own value on these groups' equipment, changing no data.
    /// </summary>
    public void MergeFarmgroupRepartitions(HashSet<Guid> farmgroupIds)
    {
        //Contrainte: en sortie les equipements des FG doivent être répartit
        const string deleteQuery = """

                                                           DELETE ER
                                                           FROM PV.EquipmentRepartition ER
                                                           INNER JOIN PV.Equipment E ON ER.EquipmentId = E.Id AND ER.DomainId = E.DomainId
                                                           WHERE ER.DomainId = @DomainId
                                                           AND E.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                                           AND ER.FarmId NOT IN 
                                                           (
                                                           SELECT FarmId
                                                           FROM PV.Farm
                                                           WHERE FarmGroupId = E.FarmGroupId
                                                           );
                               
                                                           DECLARE @FarmPercents TABLE (FarmGroupId UNIQUEIDENTIFIER, DomainId INT, Percentage DECIMAL(18,4));
                                                           INSERT INTO @FarmPercents
                                                           SELECT F.FarmGroupId, F.DomainId, ROUND(1.0 / COUNT(1),4,0)
                                                           FROM PV.Farm F
                                                           WHERE F.FarmGroupId IN (SELECT Id FROM @FarmgroupIds) AND F.DomainId = @DomainId
                                                           GROUP BY F.FarmGroupId, F.DomainId
                                                           ORDER BY DomainId, FarmGroupId;
                               
                                                           INSERT INTO PV.EquipmentRepartition (FarmId, EquipmentId, HarvestYearId, DomainId, Percentage)
                                                           SELECT F.FarmId, E.Id, HY.Id, E.DomainId, FP.Percentage
                                                           FROM PV.Equipment E
                                                           INNER JOIN PV.Farm F ON E.FarmGroupId = F.FarmGroupId AND E.DomainId = F.DomainId
                                                           INNER JOIN @FarmPercents FP ON FP.FarmGroupId = F.FarmGroupId AND FP.DomainId = F.DomainId
                                                           CROSS JOIN PV.HarvestYear HY
                                                           LEFT JOIN PV.EquipmentRepartition ER ON ER.EquipmentId = E.Id AND F.FarmId = ER.FarmId AND ER.HarvestYearId = HY.Id AND ER.DomainId = E.DomainId
                                                           WHERE E.DomainId = @DomainId AND HY.DomainId = @DomainId AND E.FarmGroupId IN (SELECT Id FROM @FarmgroupIds) AND ER.EquipmentId IS NULL;
                               
                                                           DECLARE @Filters TABLE (EquipmentId UNIQUEIDENTIFIER, HarvestYearId UNIQUEIDENTIFIER)
                                                           INSERT INTO @Filters
                                                           SELECT ER.EquipmentId, ER.HarvestYearId
                                                           FROM  PV.EquipmentRepartition ER
                                                           INNER JOIN PV.Farm F ON F.FarmId = ER.FarmId AND F.DomainId = ER.DomainId
                                                           WHERE ER.DomainId = @DomainId AND F.FarmGroupId IN (SELECT Id FROM @FarmgroupIds)
                                                           GROUP BY ER.EquipmentId, ER.HarvestYearId;
                               
                                                           DECLARE @FarmGroups TABLE (Id UNIQUEIDENTIFIER, FarmId UNIQUEIDENTIFIER);
                                                           INSERT INTO @FarmGroups
                                                           SELECT FG.Id, F.FarmId
                                                           FROM PV.Farm F
                                                           CROSS JOIN PV.FarmGroup FG 
                                                           WHERE F.DomainId = @DomainId AND F.FarmGroupId <> FG.Id AND F.FarmGroupId IN (SELECT Id FROM @FarmgroupIds); 
                               
                                                           INSERT INTO PV.EquipmentRepartition
                                                           SELECT FG.FarmId, E.Id, FF.HarvestYearId, @DomainId, 0
                                                           FROM PV.Equipment E
                                                           INNER JOIN @FarmGroups FG ON FG.Id = E.FarmGroupId AND E.DomainId = @DomainId
                                                           INNER JOIN @Filters FF ON FF.EquipmentId = E.Id AND E.DomainId = @DomainId;
                               
                                                           UPDATE PV.Equipment
                                                           SET DomainId = DomainId
                                                           WHERE FarmGroupId IN (SELECT Id FROM @FarmgroupIds) AND DomainId = @DomainId;
                               """;
        // A null or empty set returns before any session is opened or any invalidation runs.
        if (farmgroupIds is not { Count: > 0 })
        {
            return;
        }

        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        Connect = session.Connection;
        // Invalidation runs before the SQL, while the old rows still exist, on the session's
        // connection set just above.
        Invalidate(farmgroupIds);
        using (var command = session.CreateSqlCommand(deleteQuery))
        {
            // The batch runs several statements across farms, harvest years and groups, so it gets
            // a longer timeout than the default.
            command.TimeOut = 300;
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmgroupIds", farmgroupIds));
            command.ExecuteNonQuery();
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Removes every repartition row of the given harvest years in the domain. It does no
    /// invalidation, and a null or empty list does nothing.
    /// </summary>
    public void DeleteFromHarvestYears(List<Guid> harvestYearIds)
    {
        const string query = """

                             DELETE PV.EquipmentRepartition
                             WHERE DomainId = @DomainId and HarvestYearId IN (SELECT Id FROM @HarvestYearIds);
                             """;
        if (harvestYearIds is not { Count: > 0 })
        {
            return;
        }

        using var session = new DataAccessSession<SqlDataExceptionHandlerEquipmentRepartition>(Connect, BR);
        using (var command = session.CreateSqlCommand(query))
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
            command.ExecuteNonQuery();
        }

        if (BR.IsSuccess)
        {
            session.Complete();
        }
    }

    /// <summary>
    /// Key of one invalidation entry: a maintenance supply within a harvest year.
    /// </summary>
    private struct InvalidationInfos(Guid supplyId, Guid harvestYearId)
    {
        public readonly Guid SupplyId = supplyId;
        public Guid HarvestYearId { get; } = harvestYearId;

        /// <summary>
        /// The hash combines both ids so it agrees with Equals, which lets HashSet treat equal
        /// pairs as one.
        /// </summary>
        public override int GetHashCode()
        {
            return Tuple.Create(SupplyId, HarvestYearId).GetHashCode();
        }

        /// <summary>
        /// Two entries are equal only when both SupplyId and HarvestYearId match.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is InvalidationInfos invalidationInfos && SupplyId.Equals(invalidationInfos.SupplyId) && HarvestYearId.Equals(invalidationInfos.HarvestYearId);
        }
    }
}
