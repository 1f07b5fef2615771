/*
 * Reads, replaces and deletes the rows of PV.OADPhytoKind_Plot that link plots to OAD phyto kind
 * ids, and upserts farm links in PV.OADPhytoKind_Farm. Every statement is filtered or stamped with
 * the current domain id from SqlQueryService. Each method opens its own DataAccessSession, which
 * reports errors into the BusinessResult passed in or created. Update is built from Delete and
 * Add: it wipes a plot's rows and then re-inserts the new list. Add and Delete also take a sync
 * lock on the PV.Plot record of each plot they touch, and merge the lock result into the same
 * BusinessResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using System.Data.Common;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class OADPhytoDalService
    {
        /// <summary>
        /// Fills PlotDescription.OADPhytoKindIds of each given plot from the stored links and
        /// appends to any list already there. A plot with no stored rows keeps its list as it was,
        /// so a null list stays null. Plots are indexed by Id first, so two plots with the same Id
        /// make ToDictionary throw.
        /// </summary>
        public static void Read(IEnumerable<Common.Parcels.Plot.Plot> plots, Data.BusinessResult br, Data.ConnectBase connect)
        {
            // An empty input returns before any session or query is opened.
            if (!plots.Any())
            {
                return;
            }
            string sql = @"SELECT
    PV.OADPhytoKind_Plot.OADPhytoKindId,
    PV.OADPhytoKind_Plot.PlotId
FROM PV.OADPhytoKind_Plot
WHERE PV.OADPhytoKind_Plot.DomainId = @DomainId
    AND PV.OADPhytoKind_Plot.PlotId IN (SELECT Id FROM @PlotIds);
";
            var plotiesDic = plots.ToDictionary(item => item.Id);
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@PlotIds", plotiesDic.Keys));
                    using (DataAccessReaderResult rslt = cmd.ExecuteReader())
                    {
                        while (rslt.Read())
                        {
                            // Every returned PlotId is one of the ids sent in @PlotIds, so the
                            // lookup finds its plot. The query has no ORDER BY, so kinds are added
                            // to the list in whatever order the server returns them.
                            var plot = plotiesDic[rslt.GetValue<Guid>("PlotId")];
                            if (plot.PlotDescription.OADPhytoKindIds == null)
                            {
                                plot.PlotDescription.OADPhytoKindIds = new List<int>();
                            }
                            plot.PlotDescription.OADPhytoKindIds.Add(rslt.GetValue<int>("OADPhytoKindId"));
                        }
                    }
                    // Complete is called only while br still reports success.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one link row for each distinct kind id of each plot, using a single INSERT fed
        /// by a table-valued parameter. It does not remove existing rows, so a caller replacing a
        /// list must call Delete first, as Update does.
        /// </summary>
        public static void Add(IEnumerable<Common.Parcels.Plot.Plot> plots, Data.ConnectBase connect, Data.BusinessResult br)
        {
            // Returns without opening a session when no plot carries any kind id.
            if (!plots.SelectMany(item => item.PlotDescription.OADPhytoKindIds).Any())
            {
                return;
            }
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using (var tblOADPhytoPlots = OADPhytoKindPlotDataTable.Create())
                {
                    var domainId = SqlQueryService.GetCurrentDomainId();
                    foreach (var plot in plots)
                    {
                        // Distinct removes repeated ids within a plot, so a list [4, 4, 7]
                        // produces two rows, for 4 and 7.
                        foreach (var oADPhytoKindId in plot.PlotDescription.OADPhytoKindIds.Distinct())
                        {
                            OADPhytoKindPlotDataTable.Insert(tblOADPhytoPlots, domainId, plot.Id,
                                  oADPhytoKindId);

                            // The sync lock is taken once per inserted kind, so a plot with three
                            // kinds is locked three times. As in Delete, the result of this call
                            // is merged into br.
                            br.Merge(SyncSqlQueryService.LockRecordWithSyncContext(Common.Sync.SyncConcept.OADPhytoKind_Plot, "PV.Plot",
                                  new List<Common.TableKeyColumn>() { new Common.TableKeyColumn { Name = "Id", Value = plot.Id.ToString() } },
                                  session.Connection));
                        }
                    }

                    // Rows reach the table only here, after every row has been staged and every
                    // lock requested.
                    string sql = @"
INSERT INTO PV.OADPhytoKind_Plot 
(OADPhytoKindId, PlotId, DomainId)
SELECT OADPhytoKindId, PlotId, DomainId
FROM @oadPhytoPlots
";
                    using (var cmdAdd = session.CreateSqlCommand(sql))
                    {
                        cmdAdd.Parameters.Add(SqlQueryService.CreateDataTableParameter(
                            "@oadPhytoPlots", "PV.OADPhytoKindPlotTableType", tblOADPhytoPlots));
   
                        cmdAdd.ExecuteNonQuery();
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Removes all kind links of the given plots in one statement, then locks the PV.Plot
        /// record of each plot. Nothing runs when businessResult already holds a failure or the set
        /// is empty.
        /// </summary>
        public static void Delete(HashSet<Guid> plotIds, Data.ConnectBase connect, Data.BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }
            if (plotIds.Count == 0)
            {
                return;
            }
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                string sql = @"DELETE FROM PV.OADPhytoKind_Plot 
WHERE PV.OADPhytoKind_Plot.DomainId = @DomainId
AND PV.OADPhytoKind_Plot.PlotId IN (SELECT Id FROM @PlotIds);";
                using (var cmd = session.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    cmd.ExecuteNonQuery();
                }
                foreach (var plotId in plotIds)
                {
                    // Once one lock fails, the remaining plots are skipped instead of locked.
                    if (businessResult.IsSuccess)
                        businessResult.Merge(
                            SyncSqlQueryService.LockRecordWithSyncContext(
                                Common.Sync.SyncConcept.OADPhytoKind_Plot,
                                "PV.Plot",
                                new List<Common.TableKeyColumn>()
                                {
                                    new Common.TableKeyColumn { Name = "Id", Value = plotId.ToString() }
                                },
                                session.Connection));
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Brings one plot's stored links in line with plot by comparing its list with oldPlot's; a
        /// null plot is ignored. Example: old [1, 2] and new [2, 3] differ, so the plot's rows are
        /// deleted and rows 2 and 3 inserted. A null new list with a non-null old list only
        /// deletes. Two null lists change nothing.
        /// </summary>
        public static void Update(Common.Parcels.Plot.Plot plot, Common.Parcels.Plot.Plot oldPlot, Data.ConnectBase connect, Data.BusinessResult businessResult)
        {
            if (plot == null)
            {
                return;
            }
            if (plot.PlotDescription?.OADPhytoKindIds != null &&
                !ListHelper.Compare(plot.PlotDescription.OADPhytoKindIds, oldPlot.PlotDescription.OADPhytoKindIds))
            {
                // Delete runs before Add so the plot ends with exactly the new set; Add alone
                // would leave the old rows next to the new ones.
                Delete(new HashSet<Guid>() { plot.Id }, connect, businessResult);
                Add(new[] { plot }, connect, businessResult);
            }
            if (plot.PlotDescription?.OADPhytoKindIds == null &&
    oldPlot.PlotDescription.OADPhytoKindIds != null)
            {
                Delete(new HashSet<Guid>() { plot.Id }, connect, businessResult);
            }
        }

        /// <summary>
        /// Links farms to kinds with one MERGE per item. A row is inserted only when no row with
        /// the same domain, farm and kind exists, so repeated items or a rerun add nothing. The
        /// kind enum is stored as its int value. The method returns its own BusinessResult and
        /// completes the session when that result has no violations.
        /// </summary>
        public static Data.BusinessResult AddOADPhytoKindFarms(List<Common.Third.Farm.OADPhytoKindFarm> oADPhytoKindFarm, Data.ConnectBase connect)
        {
            var br = new Data.BusinessResult();
            // HOLDLOCK keeps the matched key range locked for the MERGE, so two concurrent callers
            // cannot both find no row and both insert it.
            const string sql = @"MERGE INTO PV.OADPhytoKind_Farm WITH (HOLDLOCK) AS oad
                                USING (VALUES (@FarmId, @OADPhytoKindId, /*@Url,*/ @DomainId)) AS V (FarmId, OADPhytoKindId, /*Url,*/ DomainId)
                                ON (oad.DomainId = V.DomainId AND oad.FarmId = V.FarmId AND oad.OADPhytoKindId = V.OADPhytoKindId)
                                --WHEN MATCHED THEN
                                    --UPDATE SET  Url = @Url
                                WHEN NOT MATCHED THEN
                                    INSERT (FarmId, OADPhytoKindId, /*Url,*/ DomainId)
                                    VALUES (@FarmId, @OADPhytoKindId, /*@Url,*/ @DomainId);";


            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                foreach (var item in oADPhytoKindFarm)
                {

                    using (var cmd = dataAccessSession.CreateSqlCommand(sql))
                    {
                        cmd.SetParam("@FarmId", item.FarmId);
                        cmd.SetParam("@OADPhytoKindId", (int)item.Kind);
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.ExecuteNonQuery();
                    }
                }

                if (!br.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }
    }
}
