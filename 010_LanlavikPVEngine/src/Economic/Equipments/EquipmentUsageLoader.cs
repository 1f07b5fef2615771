/*
 * Loads, per harvest year and equipment, the total duration and worked surface recorded on
 * actions, and returns them in an EquipmentUsages. Load runs one query and session per harvest
 * year. It then adds zero entries for requested equipment that had no matching actions, so every
 * requested year and equipment pair gets an entry. An empty equipment set returns an empty result
 * without querying.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Rules.EquipmentPlanning;

namespace Lanlavik.PV.Engine.Economic.Equipments;

public class EquipmentUsageLoader
{
    public ConnectBase Conn { get; set; }
    public BusinessResult Br { get; set; }

    public EquipmentUsageLoader(ConnectBase conn, BusinessResult br)
    {
        Conn = conn;
        Br = br;
    }

    public EquipmentUsages Load(HashSet<Guid> harvestYearIds, HashSet<Guid> equipmentIds)
    {
        var result = new EquipmentUsages();
        // Returning early avoids a query per year with an empty table parameter.
        if (equipmentIds.Count == 0)
        {
            return result;
        }

        foreach (var hyId in harvestYearIds)
        {
            // Opens a separate session for each harvest year, so a failure in one year does not
            // stop the loop.
            var yearUsage = LoadEquipmentDurationAndWorkedSurface(hyId, equipmentIds, Conn, Br);
            foreach (var item in yearUsage)
            {
                result.Add(hyId, item.Key, item.Value);
            }

            // Zero entries also cover equipment the query excludes, such as equipment with a
            // CompanyId.
            foreach (var id in equipmentIds.Where(id => !yearUsage.ContainsKey(id)))
            {
                result.Add(hyId, id, new EquipmentActionUse
                {
                    TotalDuration = 0,
                    TotalSurface = 0,
                });
            }
        }

        return result;
    }
    
    /// <summary>
    /// Each entry's key is an equipment id. Ids with no matching action are absent, not zero.
    /// </summary>
    private static Dictionary<Guid, EquipmentActionUse> LoadEquipmentDurationAndWorkedSurface(Guid harvestYearId, ICollection<Guid> equipmentIds, ConnectBase connect, BusinessResult br)
    {
        var result = new Dictionary<Guid, EquipmentActionUse>();
        if (equipmentIds.Count == 0)
        {
            return result;
        }

        using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
        {
            // Counts only actions with the status passed as @ActionStatusId and equipment with a
            // NULL CompanyId. Each duration is rounded to 2 decimals before summing, and the total
            // is then rounded to a whole number, while surfaces are summed unrounded. For example,
            // durations 1.234 and 2.346 become 1.23 + 2.35 = 3.58, then 4.
            var sql = @"SELECT PV.Equipment.Id,
 SUM(PV.ActionSupport.WorkedSurface) as SURFACE,
 ROUND(SUM(ROUND(PV.ActionSupport_Equipment.Duration, 2)), 0) as DUREE
									
 FROM
    PV.Action as Action1
    INNER JOIN PV.ActionSupport ON(PV.ActionSupport.DomainId = Action1.DomainId AND PV.ActionSupport.ActionId = Action1.Id)
    INNER JOIN PV.ActionSupport_Equipment ON(PV.ActionSupport.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.ActionSupport.ActionId = PV.ActionSupport_Equipment.ActionId AND PV.ActionSupport.SupportId = PV.ActionSupport_Equipment.SupportId)
    INNER JOIN PV.Equipment ON(PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId)

 WHERE
    Action1.DomainId = @DomainId
    AND Action1.ActionStatusId = @ActionStatusId             
    AND Action1.HarvestYearId = @HarvestYearId
    AND PV.Equipment.Id IN (SELECT Id from @EquipmentIds)
    AND PV.Equipment.CompanyId IS NULL
 GROUP BY PV.Equipment.Id;";

            using (var cmd = session.CreateSqlCommand(sql))
            {
                cmd.SetParam("@DomainId", Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@HarvestYearId", harvestYearId);
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                // Action status 1 is the only status counted.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(reader.GetGuidValue("Id"), new EquipmentActionUse
                        {
                            TotalDuration = reader.GetValue<decimal>("DUREE"),
                            TotalSurface = reader.GetValue<decimal>("SURFACE"),
                        });
                    }
                }
            }

            // The session is completed only on success, but the result is returned either way.
            if (br.IsSuccess)
            {
                session.Complete();
            }

            return result;
        }
    }
}
