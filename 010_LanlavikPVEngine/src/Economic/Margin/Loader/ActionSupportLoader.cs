/*
 * Loads the worked-surface rows that link actions to a set of supports, then fills in each
 * action's total surface so that ActionSupport.Duration can prorate. Load runs one query for the
 * requested supports, filtered by status and an optional end date, and adds each row to an
 * ActionSupports collection. It then calls LoadActionTotalSurface, which opens a second session
 * and sums the surface per action over all of that action's supports in the domain.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportLoader (BusinessResult businessResult, Connect connect)
    {
        private readonly Connect _connect = connect;
        private readonly BusinessResult _businessResult = businessResult;
        public ActionSupports Load(IEnumerable<Guid> supportIds, Supports supports, bool withPlanned, DateTime? endDate)
        {
            var result = new ActionSupports();

     
            // A null or empty id list returns an empty collection with no query, and
            // LoadActionTotalSurface is skipped too.
            if (supportIds == null || supportIds.IsEmpty())
            {
                return result;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(_connect, _businessResult))
            {
                string sql = @"SELECT 
    PV.Action.OperationId,
    PV.ActionSupport.WorkedSurface,
    PV.ActionSupport.SupportId,
    PV.Action.Duration,
    PV.ActionSupport.ActionId
FROM @SupportIds SI
    INNER JOIN PV.ActionSupport ON SI.Id = PV.ActionSupport.SupportId 
                                AND PV.ActionSupport.DomainId = @DomainId
    INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId 
                        AND PV.ActionSupport.DomainId = PV.Action.DomainId
WHERE PV.ActionSupport.DomainId = @DomainId ";

                // With withPlanned, status 2 rows are read alongside status 1 rows; otherwise only
                // status 1 rows are read.
                sql += withPlanned ? @"
    AND PV.Action.ActionStatusId IN (1, 2) " : " AND PV.Action.ActionStatusId = 1  ";

                // The end date clause and its @EndDate parameter below sit under the same test, so
                // they must change together.
                if (endDate.HasValue)
                {
                    sql += @" 
    AND PV.Action.EndingDate <= @EndDate";
                }

                sql += ";";

                using (var command = session.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));

                    if (endDate.HasValue)
                    {
                        command.SetParam("@EndDate", endDate.Value);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Duration is read as an int and stored as ActionDuration;
                            // TotalWorkedSurface stays 0 until the second query fills it.
                            var actionSupport = CreateActionSupport(
                                reader.GetGuidValue("ActionId"),
                                reader.GetValue<int>("Duration"),
                                reader.GetGuidValue("OperationId"),
                                reader.GetValue<decimal>("WorkedSurface"),
                                supports.Get(reader.GetGuidValue("SupportId")));

                            result.Add(actionSupport); 
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Runs whether or not the first session completed, and needs the collection fully
            // loaded because it sends all of the collection's ActionIds.
            LoadActionTotalSurface(result);

            return result;
        }

        public static ActionSupport CreateActionSupport(Guid actionId, int actionDuration, Guid operationId, decimal workedSurface, Support support)
        {
            return new ActionSupport
            {
                ActionId = actionId,
                ActionDuration = actionDuration,
                OperationId = operationId,
                WorkedSurface = workedSurface,
                Support = support
            };
        }

        private void LoadActionTotalSurface(ActionSupports container)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(_connect, _businessResult))
            {
                // The sum covers every support of the action, not only the requested ones: an
                // action on support A with 2 and support B with 6, loaded for A alone, gets a
                // total of 8, so A's Duration is a quarter of the action's.
                string sql = @"SELECT 
    PV.ActionSupport.ActionId,
    SUM(PV.ActionSupport.WorkedSurface) as TotalSurface
FROM PV.ActionSupport
WHERE PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds)
    AND PV.ActionSupport.DomainId = @DomainId
GROUP BY PV.ActionSupport.ActionId;";
                using (var command = session.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", container.ActionIds()));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Every returned ActionId came from the container's own ids, so Get
                            // finds a list, and the same total is written to each of its rows.
                            var toUpdate = container.Get(reader.GetGuidValue("ActionId"));

                            var totalSurface = reader.GetValue<decimal>("TotalSurface");

                            toUpdate.ForEach(item => item.TotalWorkedSurface = totalSurface);          
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

    }
}
