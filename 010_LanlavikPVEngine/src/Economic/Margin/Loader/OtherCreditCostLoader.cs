/*
 * Loads other credit costs for sets of farms and harvest years in three queries on one data access
 * session. The first reads the cost rows, the second their per-support surfaces, and the third the
 * summed surface of walking plots per farm and year. Rows go into an OtherCreditCosts container,
 * and the two later steps rely on its id lookup and its farm-year index. The session is completed
 * only if the shared BusinessResult still reports success after all three steps.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class OtherCreditCostLoader
    {
        private readonly Connect _connect;
        private readonly EconomicItemHierarchy _economicItemHierarchy;
        private readonly BusinessResult _businessResult;

        public OtherCreditCostLoader(BusinessResult businessResult, Connect connect, EconomicItemHierarchy economicItemHierarchy)
        {
            this._businessResult = businessResult;
            this._connect = connect;
            this._economicItemHierarchy = economicItemHierarchy;
        }

        /// <summary>
        /// Builds the SQL text from the optional filters, then binds matching parameters. The two
        /// checks on economicItemIds and endDate appear twice and must stay in step, or the command
        /// would name a parameter that is not bound or bind one it never uses. The farm and
        /// harvest-year sets are always bound as table parameters.
        /// </summary>
        public OtherCreditCosts Load(HashSet<Guid> farmIds, HashSet<Guid> harvestYearIds, HashSet<Guid> economicItemIds, DateTime? endDate)
        {
            OtherCreditCosts container = new OtherCreditCosts();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                string sqlCommand = @"SELECT 
    PV.OtherCreditCost.Id,
    PV.OtherCreditCost.TotalAmount,
    PV.OtherCreditCost.FarmId,
    PV.OtherCreditCost.EconomicItemId,
    PV.OtherCreditCost.HarvestYearId
FROM
PV.OtherCreditCost
WHERE PV.OtherCreditCost.DomainId = @DomainId
AND PV.OtherCreditCost.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
AND PV.OtherCreditCost.FarmId IN (SELECT Id FROM @FarmIds) ";
                // A null or empty economicItemIds set means no filter on economic item, not an
                // empty result.
                if (economicItemIds != null && economicItemIds.Any())
                {
                    sqlCommand += @"
AND PV.OtherCreditCost.EconomicItemId IN (SELECT Id FROM @EconomicItemIds) ";
                }
                // The cut-off is inclusive: a cost whose InputDate equals endDate is kept.
                if (endDate != null)
                {
                    sqlCommand += $" AND PV.OtherCreditCost.InputDate <= @EndDate";
                }
                sqlCommand += ";";

                using (var command = session.CreateSqlCommand(sqlCommand))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    if (economicItemIds != null && economicItemIds.Any())
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EconomicItemIds", economicItemIds));
                    }
                    if (endDate != null)
                    {
                        command.SetParam("@EndDate", endDate.Value);
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            OtherCreditCost element = new OtherCreditCost();
                            element.Id = reader.GetGuidValue("Id");
                            element.FarmId = reader.GetGuidValue("FarmId");
                            element.HarvestYearId = reader.GetGuidValue("HarvestYearId");
                            element.TotalAmount = reader.GetValue("TotalAmount", 0m);
                            // OtherCreditCosts.Add reads EconomicItem.Id, so this lookup must
                            // yield an item for every loaded row.
                            element.EconomicItem = _economicItemHierarchy.Get(reader.GetGuidValue("EconomicItemId"));
                            container.Add(element);
                        }
                    }
                }

                // Both follow-up queries take their ids from the container, so they must run after
                // the main read has filled it. They reuse the session opened above.
                LoadSupports(container, session);
                LoadTotalSurface(container, session);

                // If any step reported an error on the business result, the session is disposed
                // without being completed.
                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }

            }
            return container;
        }

        /// <summary>
        /// Attaches each support row to its parent cost, found by id. The query is filtered on the
        /// ids already in the container, so each row's parent is present. A second row with the
        /// same SupportId for one cost would make Dictionary.Add throw.
        /// </summary>
        private static void LoadSupports(OtherCreditCosts container, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            string sqlCommand =
@"SELECT PV.OtherCreditCostSupport.OtherCreditCostId,
    PV.OtherCreditCostSupport.SupportId,
    PV.OtherCreditCostSupport.Surface
FROM PV.OtherCreditCostSupport
WHERE PV.OtherCreditCostSupport.DomainId = @DomainId
AND PV.OtherCreditCostSupport.OtherCreditCostId IN (SELECT Id FROM @OtherCreditCostIds)
";
            using (var command = session.CreateSqlCommand(sqlCommand))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OtherCreditCostIds", container.Content.Select(item => item.Id)));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        OtherCreditCostSupport element = new OtherCreditCostSupport();
                        OtherCreditCost costManager = container.Get(reader.GetGuidValue("OtherCreditCostId"));
                        element.Surface = reader.GetValue("Surface", 0m);
                        element.SupportId = reader.GetGuidValue("SupportId");
                        costManager.Supports.Add(element.SupportId, element);
                    }
                }
            }
        }

        /// <summary>
        /// Sums plot surfaces per farm and harvest year, counting only plots of the two walking
        /// kinds. The sum is stored on every cost of that farm and year, but TotalSurface reports
        /// it only for costs without supports.
        /// </summary>
        private static void LoadTotalSurface(OtherCreditCosts container, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            string sqlCommand =
@"SELECT 
    SUM(PV.Plot.Surface) as TotalSurface,
    PV.Plot.HarvestYearId, 
    PV.Plot.FarmId
FROM PV.Plot 
WHERE PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)
        AND PV.Plot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
		AND PV.Plot.DomainId = @DomainId 
        AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)
GROUP BY PV.Plot.HarvestYearId, PV.Plot.FarmId
";
            using (var command = session.CreateSqlCommand(sqlCommand))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new List<int> { (int)PVPlotKindCode.Walking, (int)PVPlotKindCode.Walking_Foncier }));
                // Farm and year ids are sent as two separate sets, so the query covers their cross
                // product. With costs for (F1, Y1) and (F2, Y2), it can also return a row for (F1,
                // Y2), and the null check below skips that row.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", container.Content.Select(item => item.FarmId).Distinct()));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", container.Content.Select(item => item.HarvestYearId).Distinct()));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid harvestYearId = reader.GetGuidValue("HarvestYearId");
                        Guid farmId = reader.GetGuidValue("FarmId");
                        List<OtherCreditCost> costs = container.Get(farmId, harvestYearId);
                        if (costs == null)
                        {
                            continue;
                        }
                        foreach (OtherCreditCost cost in costs)
                        {
                            cost.TotalSurface = reader.GetValue("TotalSurface", 0m);
                        }
                    }
                }
            }
        }
    }
}
