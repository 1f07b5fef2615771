/*
 * Loads, for a set of action ids, the supplies recorded on each action's supports, limited to the
 * current domain and to actions whose operation is a ground, on-plant or on-soil operation. The
 * query groups rows by action and supply, and the reader loop builds a dictionary from action id
 * to the supply lines found, with any failure reported through the returned BusinessResult.
 */
using Lanlavik.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List;
using System;
using System.Collections.Generic;
using System.Globalization;
using OperationKinds = Lanlavik.PV.Common.List.Operation.OperationKinds;

namespace Lanlavik.PV.Engine.Diagnosis.Supply
{
    public static class SupplyDiagnosisDal
    {
        public static BusinessResult<Dictionary<Guid, List<ActionSupportSupply>>> LoadActionSuppliesInfos(IEnumerable<Guid> actionIds, ConnectBase connect)
        {
            BusinessResult<Dictionary<Guid, List<ActionSupportSupply>>> br = 
                new BusinessResult<Dictionary<Guid, List<ActionSupportSupply>>>();

            Dictionary<Guid, List<ActionSupportSupply>> result = new Dictionary<Guid, List<ActionSupportSupply>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = 
                new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // The outer join keeps matching actions that have no supply rows, and the grouping
                // folds all supports of one supply into one row, summing quantities and keeping
                // the smallest SupportId; supply S on two supports with quantities 2 and 3 yields
                // one row with Quantity 5.
                string sqlCommandText =
                    @"
SELECT A.Id, min(ASS.SupportId) AS SupportId, ASS.SupplyId, Sum(ASS.Quantity) AS Quantity

FROM PV.Action A
INNER JOIN PV.Operation O ON (A.OperationId = O.Id AND A.DomainId = O.DomainId)
LEFT OUTER JOIN PV.ActionSupport_Supply ASS ON (A.Id = ASS.ActionId AND A.DomainId = ASS.DomainId)
WHERE O.OperationKindId IN (SELECT Id FROM @OperationKindIds)
AND A.Id IN (SELECT Id FROM @ActionIds)
AND A.DomainId = @DomainId
GROUP BY A.Id, ASS.SupplyId;";

                using (var cmd = dataAccessSession.CreateSqlCommand(sqlCommandText))
                {
                    // The three kinds are converted to the integer ids stored in OperationKindId
                    // through their string values; actions of any other kind are filtered out and
                    // get no dictionary entry.
                    List<OperationKinds> operationKinds = new List<OperationKinds>() { OperationKinds.GroundOperation, OperationKinds.OnPlant, OperationKinds.OnSoil };
                    List<int> opKindIds = new List<int>()
                    {
                        Convert.ToInt32(operationKinds[0].StringValueOf(), CultureInfo.InvariantCulture),
                        Convert.ToInt32(operationKinds[1].StringValueOf(), CultureInfo.InvariantCulture),
                        Convert.ToInt32(operationKinds[2].StringValueOf(), CultureInfo.InvariantCulture),
                    };

                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@OperationKindIds", opKindIds));

                    using (DataAccessReaderResult dataResult = cmd.ExecuteReader())
                    {
                        while (dataResult.Read())
                        {
                            Guid actionId = dataResult.GetGuidValue("Id");

                            // Every returned action gets an entry on its first row, so an action
                            // without supplies maps to an empty ActionSupportSupplyCollection
                            // instead of being missing.
                            if (!result.ContainsKey(actionId))
                                result.Add(actionId, new ActionSupportSupplyCollection());

                            // Rows produced by the outer join for actions without a supply carry a
                            // null SupplyId and add no line.
                            if (!dataResult.GetNullableValue<Guid>("SupplyId").IsNullOrEmpty())
                            {
                                ActionSupportSupply actionSupportSupply = new ActionSupportSupply();
                                actionSupportSupply.SupportId = dataResult.GetGuidValue("SupportId");
                                actionSupportSupply.ProdFactId = dataResult.GetGuidValue("SupplyId");
                                // A null summed quantity is stored as 0.
                                actionSupportSupply.Quantity = dataResult.GetNullableValue<decimal>("Quantity") ?? 0M;

                                result[actionId].Add(actionSupportSupply);
                            }
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            // result is assigned even when br reports a failure, so callers check br before
            // trusting the dictionary.
            br.Value = result;

            return br;
        }
    }
}
