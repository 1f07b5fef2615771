/*
 * Builds the query for supply rows of actions: it keeps the base source on PV.ActionSupport_Supply
 * and joins the ActionSupply, Supply and SupplyKind tables whose columns the loader reads.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Action
{
    public class ActionSupplyQueryBuilder : ActionDependencyQueryBuilder
    {
        public ActionSupplyQueryBuilder()
        {
            TableName = "PV.ActionSupport_Supply";
        }

        protected override void BuildFrom()
        {
            base.BuildFrom();
            // Joining on both SupplyId and ActionId makes each support row meet only its own
            // action's ActionSupply row.
            _helper.Join(2, Common.QueryBuilderJoinTypes.Inner, "PV.ActionSupport_Supply", new List<string>() {"SupplyId", "ActionId"}, "PV.ActionSupply", new List<string>() {"SupplyId", "ActionId"});
            _helper.InnerJoin(2, "PV.ActionSupport_Supply", "SupplyId", "PV.Supply", "Id");
            _helper.InnerJoin(2, "PV.Supply", "SupplyKindId", "PV_System.SupplyKind", "Id", domainId: SqlQueryService.GetLanlavikDomainId());
        }
    }
}
