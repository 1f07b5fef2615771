/*
 * Reads equipment data from the database through a data-access session built from the shared
 * connection and BusinessResult. Load cross-joins the requested equipment with the requested
 * harvest years and turns each result row into an Equipment with its price, unit flag and the
 * yearly share of its purchase amount. GetEquipmentsHavingDepreciation returns the ids of
 * equipment in the given farm groups that are being depreciated, by purchase or by active
 * maintenance, in at least one of the given harvest years. Both methods complete the session only
 * when Br still reports success after reading.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.Economic.Equipments;

public class EquipmentLoader
{
    public ConnectBase Conn { get; set; }
    /// <summary>
    /// Passed to each session, and its IsSuccess decides whether that session is completed.
    /// </summary>
    public BusinessResult Br { get; set; }

    public EquipmentLoader(ConnectBase conn, BusinessResult br)
    {
        Conn = conn;
        Br = br;
    }

    /// <summary>
    /// Equipment with no FarmGroupId, or outside the current domain, yields no rows. Every harvest
    /// year id that exists in the domain is paired with every kept equipment. If an equipment has
    /// several purchase rows, it appears once per purchase for each year.
    /// </summary>
    public Equipments Load(ICollection<Guid> equipmentIds, HashSet<Guid> harvestYearIds)
    {
        var result = new Equipments();
        // The price join is keyed on the harvest year as well, so a year with no price row gives
        // NULL price and unit columns, which the reader replaces with defaults below. The inner
        // join on HarvestYear drops any requested year id that is not in the current domain.
        var sql = @"
SELECT 
    E.Id,
    E.FarmGroupId,
    Price.IsHourUnit,
    Price.Price,
    HYIds.Id AS HarvestYearId,
    HY.YearId AS HarvestYear,
    EP.Amount AS PurchaseAmount,
    PurchaseStartHY.YearId AS PurchaseHarvestYear,
    EP.DepreciationHarvestYearCount AS PurchaseDepreciationHarvestYearCount
FROM PV.Equipment E
    CROSS JOIN @HarvestYearIds HYIds
        INNER JOIN PV.HarvestYear HY ON HY.DomainId = @DomainId AND HY.Id = HYIds.Id
    LEFT OUTER JOIN PV.EquipmentPurchase EP ON EP.DomainId = E.DomainId AND EP.EquipmentId = E.Id
        LEFT OUTER JOIN PV.HarvestYear PurchaseStartHY ON EP.DomainId = PurchaseStartHY.DomainId AND EP.HarvestYearId = PurchaseStartHY.Id
    LEFT OUTER JOIN PV.EquipmentPrice Price ON E.DomainId = Price.DomainId AND E.Id = Price.EquipmentId AND HYIds.Id = Price.HarvestYearId
WHERE 
    E.DomainId = @DomainId 
    AND E.FarmGroupId IS NOT NULL
    AND E.Id IN (SELECT Id FROM @EquipmentIds)
";
        using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Conn, Br))
        {
            using (var cmd = session.CreateSqlCommand(sql))
            {
                // The same domain id filters every table, including the harvest years joined to
                // the table parameter.
                cmd.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var equipment = new Equipment();
                        equipment.EquipmentId = reader.GetValue<Guid>("Id");
                        equipment.FarmGroupId = reader.GetValue<Guid>("FarmGroupId");
                        // A missing price reads as 0.
                        equipment.UserPrice = reader.GetValue("Price", 0m);
                        // Non saisi = 1
                        equipment.IsHourUnit = reader.GetValue("IsHourUnit", (short) 1) != 0;
                        // The value comes from the table parameter through the cross join, so
                        // Guid.Empty appears only if the column itself is NULL.
                        equipment.HarvestYearId = reader.GetValue("HarvestYearId", Guid.Empty);
                        var purchaseHy = reader.GetNullableValue<int>("PurchaseHarvestYear");
                        var purchaseAmount = reader.GetValue("PurchaseAmount", 0m);
                        var purchaseDepreciation = reader.GetNullableValue<int>("PurchaseDepreciationHarvestYearCount");
                        var hy = reader.GetValue<int>("HarvestYear");
                        // Depreciation applies only in years from the purchase year up to, but not
                        // including, the purchase year plus the count. For example, a purchase of
                        // 10000 in 2020 over 5 years gives 2000 for 2020 through 2024. In 2025, or
                        // when the amount is 0 or the count is missing or not positive,
                        // PurchaseDepreciation keeps its default.
                        if (purchaseHy != null && purchaseAmount != 0
                                               && purchaseDepreciation != null && purchaseDepreciation > 0
                                               && hy >= purchaseHy && hy < (purchaseHy + purchaseDepreciation))
                        {
                            // Decimal division, so the amount is spread evenly with no integer
                            // truncation.
                            equipment.PurchaseDepreciation = purchaseAmount / purchaseDepreciation.Value;
                        }
                        
                        result.Add(equipment);
                    }
                }

                // When Br reports failure, the session is left uncompleted, but the rows already
                // read are still returned.
                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return result;
            }
        }
    }

    /// <summary>
    /// Only equipment whose FarmGroupId is in farmGroupIds is considered. DISTINCT collapses the
    /// duplicates that come from several matching years or purchases.
    /// </summary>
    public List<Guid> GetEquipmentsHavingDepreciation(IEnumerable<Guid> harvestYearIds, IEnumerable<Guid> farmGroupIds)
    {
        // With no purchase row, the purchase BETWEEN compares against NULL and is not true, so
        // that equipment qualifies only through the EXISTS. The EXISTS counts maintenance with
        // status 1 whose depreciation window, inclusive at both ends, covers the year.
        var sql =
            @"
SELECT DISTINCT
    E.Id
FROM PV.Equipment E
    CROSS JOIN @HarvestYearIds HYIds
        INNER JOIN PV.HarvestYear HY ON HY.DomainId = @DomainId AND HY.Id = HYIds.Id
    LEFT OUTER JOIN PV.EquipmentPurchase EP ON EP.DomainId = E.DomainId AND EP.EquipmentId = E.Id
        LEFT OUTER JOIN PV.HarvestYear PurchaseStartHY ON EP.DomainId = PurchaseStartHY.DomainId AND EP.HarvestYearId = PurchaseStartHY.Id
WHERE 
    E.DomainId = @DomainId 
    AND E.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
    AND (
        (HY.YearId BETWEEN PurchaseStartHY.YearId AND PurchaseStartHY.YearId + EP.DepreciationHarvestYearCount - 1)
        OR EXISTS (
            SELECT EM.EquipmentId
            FROM PV.EquipmentMaintenance EM
                INNER JOIN PV.HarvestYear MaintenanceStartHY ON EM.DomainId = MaintenanceStartHY.DomainId AND EM.HarvestYearId = MaintenanceStartHY.Id
                INNER JOIN PV.EquipmentMaintenanceDeprec EMD ON EM.DomainId = EMD.DomainId AND EM.Id = EMD.EquipmentMaintenanceId
            WHERE 
                EM.DomainId = @DomainId AND EM.EquipmentId = E.Id
                AND EM.EquipmentMaintenanceStatusId = 1
                AND (HY.YearId BETWEEN MaintenanceStartHY.YearId AND MaintenanceStartHY.YearId + EMD.HarvestYearCount - 1))
    )
";
        var equipmentIds = new List<Guid>();
        using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Conn, Br))
        using (var cmd = session.CreateSqlCommand(sql))
        {
            cmd.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var equipmentId = reader.GetValue<Guid>("Id");
                    equipmentIds.Add(equipmentId);
                }
            }

            // As in Load, commits only when no error was recorded in Br.
            if (Br.IsSuccess)
            {
                session.Complete();
            }
        }

        return equipmentIds;
    }
}
