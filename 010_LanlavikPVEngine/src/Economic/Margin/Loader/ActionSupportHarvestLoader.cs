/*
 * Loads harvest quantities recorded on actions for a set of supports and returns them as an
 * ActionSupportHarvests collection keyed by support and economic item. One SQL query joins each
 * action's harvest row to its movement rows, the harvest kind and its economic item link, and the
 * two units involved. Each result row becomes one ActionSupportHarvest. Supports and economic
 * items are not read from the database but looked up in the Supports argument and in the
 * EconomicItemHierarchy given to the constructor.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportHarvestLoader (BusinessResult businessResult, Connect connect, EconomicItemHierarchy hierarchy)
    {
        private readonly Connect _connect = connect;
        private readonly BusinessResult _businessResult = businessResult;
        private readonly EconomicItemHierarchy _economicItemHierarchy = hierarchy;
        public ActionSupportHarvests Load(IEnumerable<Guid> supportIds, Supports supports)
        {
            var result = new ActionSupportHarvests();

            // A null or empty id list returns an empty collection without opening a session or
            // querying.
            if(supportIds == null || supportIds.IsEmpty())
            {
                return result;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(_connect, _businessResult))
            {
                // Only actions with ActionStatusId 1 are read, and harvests have no planned or end
                // date filter, unlike supplies and work. Harvest kinds and their cost item links
                // come from the Lanlavik domain, while units may belong to either that domain or
                // the current one.
                string sql = @"SELECT PV.Harvest.Id,
    PV.ActionSupport_HarvestMovement.Quantity,
    PV.ActionSupport_Harvest.SupportId,
    UnitHarvest.UnitKindCode AS UnitKindCodeHarvest,
    UnitActionHarvest.UnitKindCode AS UnitKindCodeActionHarvest,
    PV.HarvestKind_EconomicItem.EconomicItemId
FROM PV.Harvest 
INNER JOIN PV.ActionSupport_Harvest ON (PV.Harvest.Id = PV.ActionSupport_Harvest.HarvestId
                                         AND  PV.Harvest.DomainId = PV.ActionSupport_Harvest.DomainId)
INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId
                                                AND PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId
                                                AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId
                                                AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId)
INNER JOIN PV.Action ON (PV.ActionSupport_Harvest.ActionId = PV.Action.Id
			             AND PV.ActionSupport_Harvest.DomainId = PV.Action.DomainId)
INNER JOIN PV_System.HarvestKind ON (PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id 
                                    AND PV_System.HarvestKind.DomainId = @LanlavikDomainId)
INNER JOIN PV.HarvestKind_EconomicItem ON (PV.HarvestKind_EconomicItem.HarvestKindId = PV_System.HarvestKind.Id 
                                    AND PV.HarvestKind_EconomicItem.DomainId = PV_System.HarvestKind.DomainId)
INNER JOIN PV.Unit AS UnitHarvest ON (PV.Harvest.UnitId = UnitHarvest.Id 
                                     AND UnitHarvest.DomainId IN (@LanlavikDomainId, @DomainId))
INNER JOIN PV.Unit AS UnitActionHarvest ON (PV.ActionSupport_Harvest.UnitId = UnitActionHarvest.Id
                                           AND UnitActionHarvest.DomainId IN (@LanlavikDomainId, @DomainId))
WHERE PV.ActionSupport_Harvest.SupportId IN (SELECT ID FROM @SupportIds)
    AND PV.Harvest.DomainId = @DomainId
    AND PV.Action.ActionStatusId = 1;";

                using (var command = session.CreateSqlCommand(sql))
                {
                    // Both domain parameters are needed: the current one for the farm's own rows
                    // and the Lanlavik one for the shared reference rows.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    // The support ids travel as a Guid table parameter, which the WHERE clause
                    // reads through a subquery.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                    
                    using (var reader = command.ExecuteReader())
                    {
                        // Each joined row yields its own entry, so a harvest with several
                        // movements or several economic item links adds several entries under the
                        // same support and economic item key.
                        while (reader.Read())
                        {
                            var current = new ActionSupportHarvest();

                            // The quantity is kept only when the harvest's unit kind code and the
                            // action's unit kind code are the same string, compared
                            // case-sensitively, so codes that differ only in letter case also give
                            // 0. The row is still added with quantity 0, so it stays in the
                            // collection and in both indexes.
                            if (string.Equals(reader.GetStringValue("UnitKindCodeHarvest"), reader.GetStringValue("UnitKindCodeActionHarvest"), StringComparison.Ordinal))
                            {
                                current.Quantity = reader.GetValue<decimal>("Quantity");
                            }
                            else
                            {
                                current.Quantity = 0;
                            }

                            current.HarvestId = reader.GetGuidValue("Id");
                            // The Support and economic item come from in-memory lookups; if either
                            // lookup gives null, result.Add fails when it reads that object's Id.
                            current.Support = supports.Get(reader.GetGuidValue("SupportId"));
                            current.EconomicItem = _economicItemHierarchy.Get(reader.GetGuidValue("EconomicItemId"));
                            result.Add(current);
                        }
                    }
                }
                
                // Complete runs only while the business result reports success; the collection
                // built so far is returned in either case.
                if(_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

    
            return result;
        }
    }
}
