/*
 * Loads supply quantities recorded on actions for a set of supports, pairs each with its economic
 * item, and returns them as an ActionSupportSupplys collection. The status and end date filters
 * follow the same withPlanned and endDate rules as in ActionSupportLoader. Supports and economic
 * items are looked up in the Supports argument and in the EconomicItemHierarchy given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportSupplyLoader (BusinessResult businessResult, Connect connect, EconomicItemHierarchy economicItemHierarchy)
    {
        private readonly Connect _connect = connect;
        private readonly BusinessResult _businessResult = businessResult;
        private readonly EconomicItemHierarchy _economicItemHierarchy = economicItemHierarchy;
        public ActionSupportSupplys Load(IEnumerable<Guid> supportIds, Supports supports, bool withPlanned, DateTime? endDate)
        {
            var result = new ActionSupportSupplys();

            // A null or empty id list returns an empty collection without querying.
            if(supportIds == null || supportIds.IsEmpty())
            {
                return result;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(_connect, _businessResult))
            {
                // The links from supply kind to cost item are read from the Lanlavik domain only; a
                // supply kind with no such link drops out of the result.
                string sql = @"SELECT 
    PV.Supply.Id,
    PV.ActionSupport_Supply.Quantity,
    PV.ActionSupport_Supply.SupportId,
    PV.ActionSupport_Supply.ActionId,
    PV.SupplyKind_EconomicItem.EconomicItemId 
FROM PV.Supply 
INNER JOIN PV.ActionSupport_Supply ON (PV.Supply.Id = PV.ActionSupport_Supply.SupplyId
                                    AND PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId)
INNER JOIN PV.Action ON (PV.ActionSupport_Supply.ActionId = PV.Action.Id
                        AND PV.Action.DomainId = PV.ActionSupport_Supply.DomainId)
INNER JOIN PV.SupplyKind_EconomicItem ON (PV.SupplyKind_EconomicItem.SupplyKindId = PV.Supply.SupplyKindId
                                            AND PV.SupplyKind_EconomicItem.DomainId = @LanlavikDomainId)
WHERE PV.ActionSupport_Supply.SupportId IN (SELECT Id FROM @SupportIds)
    AND PV.Supply.DomainId = @DomainId ";

                // With withPlanned, status 2 rows join status 1 rows; the leading line break only
                // lays out the SQL text.
                sql += withPlanned ? " \r\n    AND PV.Action.ActionStatusId IN (1, 2) " : " AND PV.Action.ActionStatusId = 1 ";

                // The date clause and the @EndDate parameter are both guarded by endDate.HasValue,
                // so they must stay in step.
                if (endDate.HasValue)
                {
                    sql += @" 
    AND PV.Action.EndingDate <= @EndDate ";
                }

                sql += ";";

                using (var command = session.CreateSqlCommand(sql))
                {
                    // The current domain filters the supplies, and the Lanlavik domain id selects
                    // the supply kind links.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));

                    if (endDate.HasValue)
                    {
                        command.SetParam("@EndDate", endDate.Value);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        // Unlike the harvest loader, this loader makes no unit check: each
                        // quantity is taken as stored, and a supply kind linked to several
                        // economic items yields one row per link, each with the full quantity.
                        while (reader.Read())
                        {
                            var actionSupportSupply = CreateActionSupportSupply(
                                reader.GetValue<decimal>("Quantity"),
                                reader.GetGuidValue("Id"),
                                supports.Get(reader.GetGuidValue("SupportId")),
                                _economicItemHierarchy.Get(reader.GetGuidValue("EconomicItemId")),
                                reader.GetGuidValue("ActionId"));

                            result.Add(actionSupportSupply);
                        }
                    }
                }

                // Complete is called only when the business result reports success; the collection
                // is returned either way.
                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }   

            return result;
        }

        /// <summary>
        /// Static factory that sets the five given properties.
        /// </summary>
        public static ActionSupportSupply CreateActionSupportSupply(decimal quantity, Guid supplyId, Support support, EconomicItem economicItem, Guid actionId)
        {
            return new ActionSupportSupply
            {
                 Quantity = quantity,
                 SupplyId = supplyId,
                 Support = support,
                 EconomicItem = economicItem,
                 ActionId = actionId
            };
        }
    }
}
