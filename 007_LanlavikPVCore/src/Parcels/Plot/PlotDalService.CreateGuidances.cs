/*
 * Plot data-access operations: mapping plots across harvest years, copying reference lines,
 * guidances and free guidances onto other plots or supports, clearing growth stages and varieties,
 * locking plot rows, stamping modification dates and searching for overlapping plot geometry.
 * Every method reports problems through a BusinessResult rather than by throwing SqlException, and
 * most replace a null result with a local one, which the caller never sees. Methods that take a
 * Connect or ConnectBase work on the caller's connection. GetPlotIdInNewHarvestYear and
 * ResetToNullActionsGrowthStage open their own connection, and the latter also opens its own
 * RequiresNew transaction. The copy methods stop at the first violation, and they delete the
 * originals only after the copies have been added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.Map;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotDalService
    {
        #region Move

        /// <summary>
        /// Maps each id in plotIds to the plot that stands for it in newHarvestYear: a plot of the
        /// same year when the years are equal, the successor plot for a later year, and the
        /// previous plot for an earlier year. The result is keyed by the original plot id. A plot
        /// with no match at some step is absent from the result. Any SqlException is analysed into
        /// businessResult and an empty dictionary is returned.
        /// </summary>
        public static Dictionary<Guid, Guid> GetPlotIdInNewHarvestYear(List<Guid> plotIds, int oldHarvestYear, int newHarvestYear, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            Dictionary<Guid, Guid> plotIdList = new Dictionary<Guid, Guid>();

            // Same-year lookup: pairs each requested plot with every Plot-kind plot sharing its
            // MainPlotId and domain. Rows come latest end date first, where the end date is the
            // destruction date, else the estimated destruction date, else the harvesting date,
            // else the estimated harvest date.
            string query = @"
SELECT
    ReturnPlot.Id,
    CurrentPlot.Id as CurrentPlotId,
    ISNULL(ISNULL(ReturnPlot.DestructionDate, ReturnPlot.EstimatedDestructionDate),ISNULL(ReturnPlot.HarvestingDate, ReturnPlot.EstimatedHarvestDate)) AS EndDate
FROM PV.Plot AS CurrentPlot
LEFT OUTER JOIN PV.Plot AS ReturnPlot ON (CurrentPlot.MainPlotId = ReturnPlot.MainPlotId AND CurrentPlot.DomainId = ReturnPlot.DomainId)
WHERE CurrentPlot.DomainId = @DomainId
AND ReturnPlot.PVPlotKindId =  @PVPlotKindId
AND CurrentPlot.Id in (Select Id From @PlotIds)
ORDER BY EndDate DESC;";

            // Forward step: from each requested plot, through every plot sharing its MainPlotId,
            // to the Plot-kind plots whose PreviousPlotId points at one of those plots. Rows come
            // largest surface first.
            string queryPA = @"
SELECT ReturnPlot.Id, CurrentPlot.Id as CurrentPlotId
FROM PV.Plot AS CurrentPlot
INNER JOIN PV.Plot AS CyclePlot ON (CurrentPlot.MainPlotId = CyclePlot.MainPlotId AND CurrentPlot.DomainId = CyclePlot.DomainId)
INNER JOIN PV.Plot AS ReturnPlot ON (CyclePlot.Id = ReturnPlot.PreviousPlotId AND CyclePlot.DomainId = ReturnPlot.DomainId)
WHERE CurrentPlot.DomainId = @DomainId
AND CurrentPlot.Id in (Select Id From @PlotIds)
AND ReturnPlot.PVPlotKindId = @PVPlotKindId
ORDER BY ReturnPlot.Surface DESC;";

            // Backward step: reads each requested plot's PreviousPlotId directly.
            string queryIC = @"
SELECT PV.Plot.PreviousPlotId, Plot.Id as CurrentPlotId
FROM PV.Plot
WHERE PV.Plot.DomainId = @DomainId
AND PV.Plot.Id in (Select Id From @PlotIds);";

            // A null result is replaced locally, so SqlException details are lost to a caller that
            // passed null.
            if(businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using(var connect = new Connect())
            {
                connect.Open();
                try
                {
                    // Equal years run a single query with no stepping.
                    if(newHarvestYear == oldHarvestYear)
                    {
                        using(SqlCommand cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKinds.Plot));

                            using(SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while(reader.Read())
                                {
                                    KeyValuePair<Guid, Guid> returnPlot = new KeyValuePair<Guid, Guid>(SqlQueryService.GetGuidFromDataReader(reader,"CurrentPlotId"),SqlQueryService.GetGuidFromDataReader(reader,"Id"));
                                    
                                    // Rows come in ORDER BY order, so keeping only the first row
                                    // per current plot picks the plot with the latest end date.
                                    if(!plotIdList.ContainsKey(returnPlot.Key))
                                        plotIdList.Add(returnPlot.Key,returnPlot.Value);
                                }
                            }
                        }
                    }
                    else if(newHarvestYear > oldHarvestYear)
                    {
                        // Each pass moves one year ahead: the successors found in a pass become
                        // the plotIds of the next pass, and each original plot is mapped to the
                        // successor reached after the last pass.
                        for(int i = 0; i < (newHarvestYear - oldHarvestYear); i++) 
                        {
                            // Once a pass finds no plots, the later passes do nothing and the
                            // mapping stays as it is.
                            if(plotIds.Any())
                            {
                                Dictionary<Guid, Guid> stepList = new Dictionary<Guid, Guid>();
                                using(SqlCommand cmd = connect.CreateSqlCommand(queryPA))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKinds.Plot));

                                    using(SqlDataReader reader = cmd.ExecuteReader())
                                    {
                                        while(reader.Read())
                                        {
                                            KeyValuePair<Guid, Guid> returnPlot = new KeyValuePair<Guid, Guid>(SqlQueryService.GetGuidFromDataReader(reader,"CurrentPlotId"),SqlQueryService.GetGuidFromDataReader(reader,"Id"));
                                            
                                            // Only the first row per plot is kept, which is the
                                            // largest-surface successor because of the ORDER BY in
                                            // queryPA.
                                            if(!stepList.ContainsKey(returnPlot.Key))
                                                stepList.Add(returnPlot.Key,returnPlot.Value);
                                        }
                                    }
                                }
                                // The first pass seeds the mapping. Later passes compose it: if
                                // pass 1 gives A→B and pass 2 gives B→C, A now maps to C. If B had
                                // no successor in pass 2, A is dropped.
                                if(i == 0)
                                    plotIdList = stepList;
                                else
                                    plotIdList = plotIdList.Where(p => stepList.ContainsKey(p.Value)).ToDictionary(p => p.Key, p => stepList[p.Value]);
                                // Distinct, because several plots can reach the same successor and
                                // each should be queried once.
                                plotIds = stepList.Values.Distinct().ToList();
                                // Nothing in the loop adds violations, so this only stops the walk
                                // when businessResult already held violations on entry. The walk
                                // then ends after the first pass.
                                if(businessResult.HasViolations())
                                {
                                    break;
                                }

                            }
                        }
                    }
                    else
                    {
                        // Same as the forward case: each pass moves one year back, the previous
                        // plots found in a pass becoming the plotIds of the next pass.
                        for(int i = 0; i < (oldHarvestYear - newHarvestYear); i++) 
                        {
                            if(plotIds.Any())
                            {
                                Dictionary<Guid, Guid> stepList = new Dictionary<Guid, Guid>();
                                using(SqlCommand cmd = connect.CreateSqlCommand(queryIC))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                                    using(SqlDataReader reader = cmd.ExecuteReader())
                                    {
                                        while(reader.Read())
                                        {
                                            KeyValuePair<Guid, Guid> returnPlot = new KeyValuePair<Guid, Guid>(SqlQueryService.GetGuidFromDataReader(reader,"CurrentPlotId"),SqlQueryService.GetGuidFromDataReader(reader,"PreviousPlotId"));
                                            
                                            // Only the first row per plot is kept.
                                            if(!stepList.ContainsKey(returnPlot.Key))
                                                stepList.Add(returnPlot.Key,returnPlot.Value);
                                        }
                                    }
                                }
                                // Composed exactly as in the forward walk: A→B then B→C leaves
                                // A→C.
                                if(i == 0)
                                    plotIdList = stepList;
                                else
                                    plotIdList = plotIdList.Where(p => stepList.ContainsKey(p.Value)).ToDictionary(p => p.Key, p => stepList[p.Value]);
                                plotIds = stepList.Values.Distinct().ToList();
                                if(businessResult.HasViolations())
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch(SqlException e)
                {
                    // The SQL error is converted into plot violations on businessResult instead of
                    // propagating.
                    SqlDataExceptionHandlerPlot sqlDEHPlot = new SqlDataExceptionHandlerPlot();
                    sqlDEHPlot.Analyze(e, businessResult);
                    return new Dictionary<Guid, Guid>();
                }
            }
            return plotIdList;
        }

        /// <summary>
        /// Translates a plot kind into the matching object kind. Any kind not listed here maps to
        /// ObjectKind.Undefined.
        /// </summary>
        public static ObjectKind PVPlotKindToObjetKind(PVPlotKinds pvPlotKind)
        {
            switch (pvPlotKind)
            {
                case PVPlotKinds.Plot:
                    return ObjectKind.Plot;
                case PVPlotKinds.Group:
                    return ObjectKind.GroupOfPlots;
                case PVPlotKinds.Family:
                    return ObjectKind.ProductArea;
                case PVPlotKinds.Intermediate:
                    return ObjectKind.IntermediateSupport;
                case PVPlotKinds.Crop:
                    return ObjectKind.Crop;
                default:
                    return ObjectKind.Undefined;
            }
        }

        #endregion

        #region Action

        /// <summary>
        /// Copies the reference lines attached to each source plot onto the destination plots of
        /// the same farm, then stores every copy in one AddReferenceLines call on the caller's
        /// connection. A violation during loading or copying returns before anything is added.
        /// </summary>
        public static void CreateReferenceLines(IReadOnlyCollection<Lanlavik.PV.Common.Parcels.Plot.Plot> sourcePlots, IEnumerable<Lanlavik.PV.Common.Parcels.Plot.Plot> destinationPlots, Connect connect, BusinessResult businessResult)
        {
            if(businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Loads lines attached at plot level for all source plots at once. The threshold is
            // not applied, so every attached line is returned.
            ReferenceLineFilter referenceLineFilter = new ReferenceLineFilter
            {
                PlotIds = sourcePlots.Select(p => p.Id).ToList(),
                ReferenceLineAttachment = ReferenceLineAttachment.Plot,
                RespectThreshold = false
            };

            ReferenceLineDalService referenceLineDalService = new ReferenceLineDalService();
            BusinessResult<ReferenceLineCollection> loadReferenceLinesResult = referenceLineDalService.LoadReferenceLines(LoadingLevel.FactorList, null, referenceLineFilter, connect);
            businessResult.Merge(loadReferenceLinesResult);

            if(businessResult.HasViolations())
            {
                return;
            }

            ReferenceLineCollection referenceLines = loadReferenceLinesResult.Value;

            // With no lines loaded, nothing is copied and AddReferenceLines is not called.
            if(referenceLines != null && referenceLines.Count != 0)
            {
                // Runs before the per-plot selection below, so the line ids chosen come from the
                // collection as left by this call.
                ReferenceLineDalService.ExcludeDuplicateReferenceLines(referenceLines, connect, businessResult);

                ReferenceLineCollection referenceLinesAddList = new ReferenceLineCollection();


                foreach(var sourcePlot in sourcePlots)
                {
                    // Only the source plot's own lines are copied (the lines were loaded by the
                    // ids of all source plots). Destinations are matched by FarmId, so a source plot
                    // never feeds a plot on another farm.
                    List<Guid> refeLIneIds = referenceLines.Where(r => r.PlotId == sourcePlot.Id).Select(r => r.Id).ToList();

                    if(refeLIneIds.Count > 0)
                    {
                        // Each source plot's lines are copied once per matching destination. For
                        // example, 2 lines and 3 destinations on the farm give 6 copies.
                        foreach(Lanlavik.PV.Common.Parcels.Plot.Plot destinationPlot in new PlotCollection(destinationPlots.Where(d => d.FarmId == sourcePlot.FarmId)))
                        {
                            loadReferenceLinesResult = referenceLineDalService.CopyReferenceLines(refeLIneIds, destinationPlot.Id, null, connect);
                            // The copies are gathered in memory and only stored by the single
                            // AddReferenceLines call after the loop.
                            referenceLinesAddList.AddRange(loadReferenceLinesResult.Value);
                            businessResult.Merge(loadReferenceLinesResult);

                            if(businessResult.HasViolations())
                            {
                                return;
                            }
                        }
                    }
                }
                businessResult.Merge(referenceLineDalService.AddReferenceLines(referenceLineFilter, referenceLinesAddList, new List<PVMapObject>(), Guid.Empty, false, connect));
            }
        }

        /// <summary>
        /// Copies the guidance referenced by each action plot onto the new support given by
        /// supportPlots, which maps old support ids to new ones. It then stores the copies, relinks
        /// the action supports to them and deletes the original guidances, all on the caller's
        /// connection.
        /// </summary>
        public static void CreateGuidances(ActionCollection actions, Dictionary<Guid, Guid> supportPlots, Connect connect, BusinessResult businessResult)
        {
            if(businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Original guidance ids, kept once each, for the final deletion.
            List<System.Guid> guidanceIds = new List<System.Guid>();
            GuidanceCollection guidancesAddList = new GuidanceCollection();
            // Maps each copied guidance id to a pair of ids: the action's id first, then the old
            // support's id. This pair is what UpdateActionSupportGuidances receives.
            Dictionary<Guid, List<Guid>> guidanceSupports = new Dictionary<Guid, List<Guid>>();

            foreach (Lanlavik.PV.Common.Action.Action action in actions)
            {
                foreach (ActionPlot actionPlot in action.ActionPlots)
                {
                    if (!GuidHelper.IsNullOrEmpty(actionPlot.GuidanceId))
                    {
                        if (!guidanceIds.Contains((Guid)actionPlot.GuidanceId))
                        {
                            guidanceIds.Add((Guid)actionPlot.GuidanceId);
                        }
                        Guid NewSupportId;
                        // When the old support has no entry in supportPlots, TryGetValue leaves
                        // NewSupportId as Guid.Empty, and the copy is requested with that value.
                        supportPlots.TryGetValue(actionPlot.SupportId, out NewSupportId);
                        // A guidance shared by several action plots is copied once per action
                        // plot, but its original id is recorded once.
                        BusinessResult<Lanlavik.PV.Common.Guidance.Guidance> res = GuidanceDalService.CopyGuidance((System.Guid)actionPlot.GuidanceId, null, NewSupportId, connect);
                        businessResult.Merge(res);
                        // Any violation, of any level, stops the loop before anything is added or
                        // deleted.
                        if (businessResult.HasViolations())
                        {
                            return;
                        }
                        // A copy that returns no value is neither added nor linked, but its
                        // original is still listed for deletion.
                        if (res.Value != null)
                        {
                            guidancesAddList.Add(res.Value);
                            guidanceSupports.Add(res.Value.Id, new List<Guid> { action.Id, actionPlot.SupportId });
                        }
                    }
                }
            }
            GuidanceDalService guidanceDalService = new GuidanceDalService();
            // The geometries that AddGuidances needs are derived from the copied guidances
            // themselves.
            GuidanceParameters guidanceParameters = guidanceDalService.GetGuidanceParameters(guidancesAddList);
            businessResult.Merge(guidanceDalService.AddGuidances(new GuidanceFilter(), guidancesAddList, guidanceParameters.GuidanceGeometries, guidanceParameters.ReferenceLineGeometries, guidanceParameters.GuidancePointGeometries, Guid.Empty, false, connect));

            // From here on, only Error-level violations stop the sequence. Warnings merged by the
            // add step do not prevent relinking or deletion.
            if(businessResult.HasViolations(BusinessViolationLevel.Error))
            {
                return;
            }

            // Relinking runs only after the copies are stored, so the action supports point at
            // guidances that already exist.
            UpdateActionSupportGuidances(guidanceSupports, connect, businessResult);

            if(businessResult.HasViolations(BusinessViolationLevel.Error))
            {
                return;
            }

            // The originals are deleted last, so a failure in an earlier step leaves them in
            // place.
            businessResult.Merge(guidanceDalService.DeleteGuidances(new GuidanceFilter(), guidanceIds, connect));
        }

        /// <summary>
        /// Copies every free guidance of each plot in plots onto each plot in newPlotIds, stores
        /// the copies, then deletes the originals. For example, 2 source plots with 2 free
        /// guidances each and 3 new plots give 12 copies and 4 deletions.
        /// </summary>
        public static void CreateFreeGuidances(Lanlavik.PV.Common.Parcels.Plot.PlotCollection plots, List<Guid> newPlotIds, Connect connect, BusinessResult businessResult)
        {
            if(businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            GuidanceDalService guidanceDalService = new GuidanceDalService();
            FreeGuidanceDalService freeGuidanceDalService = new FreeGuidanceDalService();

            List<Guid> deleteFreeGuidanceIds = new List<Guid>();
            FreeGuidanceCollection freeGuidanceAddList = new FreeGuidanceCollection();

            foreach(Lanlavik.PV.Common.Parcels.Plot.Plot plot in plots)
            {
                BusinessResult<List<Guid>> result = freeGuidanceDalService.GetFreeGuidanceIds(plot.Id, connect);
                // The ids of every plot are collected here. Those are the ids passed to
                // DeleteGuidances.
                businessResult.Merge(result);

                // Any violation, of any level, returns before anything is added or deleted.
                if(businessResult.HasViolations())
                {
                    return;
                }
                deleteFreeGuidanceIds.AddRange(result.Value);

                foreach(Guid id in result.Value)
                {
                    foreach(var newID in newPlotIds)
                    {
                        BusinessResult<Lanlavik.PV.Common.Guidance.FreeGuidance> copyFreeGuidanceResult = freeGuidanceDalService.CopyFreeGuidance(id, null, newID, connect);
                        businessResult.Merge(copyFreeGuidanceResult);

                        if(businessResult.HasViolations())
                        {
                            return;
                        }
                        // The copy's value is added without a null check.
                        freeGuidanceAddList.Add(copyFreeGuidanceResult.Value);
                    }
                }
            }

            // The geometries handed to AddFreeGuidances are derived from the copies.
            GuidanceParameters guidanceParameters = freeGuidanceDalService.GetFreeGuidanceParameters(freeGuidanceAddList);
            businessResult.Merge(freeGuidanceDalService.AddFreeGuidances(new GuidanceFilter(), freeGuidanceAddList, guidanceParameters.GuidanceGeometries, guidanceParameters.ReferenceLineGeometries, guidanceParameters.GuidancePointGeometries, Guid.Empty, false, connect));

            // Only Error-level violations prevent the deletion of the originals.
            if(businessResult.HasViolations(BusinessViolationLevel.Error))
            {
                return;
            }

            businessResult.Merge(guidanceDalService.DeleteGuidances(new GuidanceFilter(), deleteFreeGuidanceIds, connect));
        }

        /// <summary>
        /// Sets GrowthStageId to NULL on every ActionSupport row belonging to any action that has a
        /// support linked, through PV.Plot.SupportId, to one of the given plots. Rows for the other
        /// supports of those actions are cleared too.
        /// </summary>
        public static void ResetToNullActionsGrowthStage(List<Guid> plotsId, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plotsId, "plotsId");
            if(businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The subquery finds the actions through the plots' supports. The outer UPDATE then
            // clears every support row of those actions.
            const string ResetQuery = @"
UPDATE PV.ActionSupport SET 
    GrowthStageId = NULL
WHERE ActionId IN ( SELECT ActionId 
                    FROM PV.ActionSupport 
                    INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                    WHERE PV.ActionSupport.DomainId = @DomainId 
                    AND PV.Plot.Id IN (SELECT id FROM @PlotIds)
                    )";

            // RequiresNew gives this update its own transaction, which commits or rolls back
            // independently of any ambient transaction.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    try
                    {
                        using (SqlCommand cmd = connect.CreateSqlCommand(ResetQuery))
                        {
                            SqlParameter idsParameter = SqlQueryService.CreateGuidTableParameter("@PlotIds", plotsId);
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(idsParameter);

                            // Runs the update under the Action sync context.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept.Action, cmd);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException e)
                    {
                        // The SQL error becomes action-support violations on businessResult. No
                        // exception reaches the caller.
                        SqlDataExceptionHandlerActionSupport sqlDEH = new SqlDataExceptionHandlerActionSupport();
                        sqlDEH.Analyze(e, businessResult);
                    }
                    // The transaction is completed only when businessResult has no violations,
                    // including any it held on entry. Otherwise disposing the scope rolls the
                    // update back.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        #endregion

        #region Lock rows

        /// <summary>
        /// Locks the given plots' rows in PV.Plot by Id, and the rows in PV.Plot_ZNTKind and
        /// PV.PlotResult by PlotId, on the caller's connection.
        /// </summary>
        private static void LockPlotRows(HashSet<Guid> ids, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(ids, "ids");

            var tablesToLock = new List<KeyValuePair<string, string>>();
            tablesToLock.Add(new KeyValuePair<string, string>("PV.Plot", "Id"));
            tablesToLock.Add(new KeyValuePair<string, string>("PV.Plot_ZNTKind", "PlotId"));
            tablesToLock.Add(new KeyValuePair<string, string>("PV.PlotResult", "PlotId"));

            new CommonRuleService().LockDatabaseRows(tablesToLock, ids, DataKinds.Work, connect, businessResult);
        }

        /// <summary>
        /// Stamps the given plots with the current UTC time.
        /// </summary>
        public static void UpdateLastModificationUTCDate(IEnumerable<Guid> ids, ConnectBase connect, BusinessResult br)
        {
            UpdateLastModificationUTCDate(ids, DateTime.UtcNow, connect, br);
        }

        public static void UpdateLastModificationUTCDate(IEnumerable<Guid> ids, DateTime when, ConnectBase connect, BusinessResult br)
        {
            // An empty id set sends no query to the database.
            if (!ids.Any())
            {
                return;
            }

            // Updates only plots of the current domain, so ids from another domain are left
            // untouched.
            const string UpdateUTCDateQuery = @"
UPDATE PV.Plot 
SET LastModificationUTCDate = @date
WHERE
    Id IN (SELECT Id FROM @PlotIds)
    AND DomainId = @DomainId;";

            // Runs with SyncConcept. The domain id is read from
            // SqlQueryService.GetCurrentDomainId.
            SqlQueryService.ExecuteNonQuery(
                UpdateUTCDateQuery, 
                connect, 
                br, 
                SyncConcept, 
                new[] { 
                    SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()), 
                    SqlQueryService.CreateGuidTableParameter("@PlotIds", ids), 
                    SqlQueryService.CreateDateParameter("@date", when)
                });
        }

        /// <summary>
        /// Locks the PV.Plot rows of every plot whose farm belongs to one of the given farm groups,
        /// under the Plot sync context, on the caller's connection.
        /// </summary>
        public static void LockPlotRecordWithSyncContext(IEnumerable<Guid> farmGroupIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");
            if(businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty group list returns before any session or query is created.
            if(!farmGroupIds.Any())
                return;

            using(var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // Assigning DomainId to itself changes no data, but as an UPDATE it takes write
                // locks on the matched plot rows. SQL Server holds those locks until the
                // surrounding transaction ends.
                string lockQuery = @"  UPDATE PV.Plot 
                                                        SET PV.Plot.DomainId = PV.Plot.DomainId
                                                        WHERE PV.Plot.DomainId = @DomainId
                                                        AND PV.Plot.Id IN ( SELECT Id
                                                                            FROM PV.Plot 
                                                                            INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.Plot.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)
                                                                            WHERE PV.Plot.DomainId = @DomainId
                                                                            AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                                                        );";

                using(var command = session.CreateSqlCommand(lockQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.Plot, command);

                    command.ExecuteNonQuery();
                }

                // The session is completed only when the whole result is a success.
                if(businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #endregion

        /// <summary>
        /// Finds the plots that match filter and have geometry overlapping candidate, and returns
        /// pairs of plot id and float from MapObjectDalService.FindBestOverlap, using the
        /// IntersectAndUnion method.
        /// </summary>
        public static List<Tuple<Guid, float>> FindBestOverlap(PlotFilter filter, PVMapObject candidate, ConnectBase connect, BusinessResult br)
        {
            // Builds the comparison geometry from the candidate's WKB bytes and spatial reference
            // id.
            var geometry = Lanlavik.IC.Core.Geometries.GeometryBase.FromWKB(candidate.Wkb, candidate.SrsId);
            var queryBuilder = new PlotQueryBuilder();
            // Selects the plot id, the map object's WKB aliased as Wkb, and its SrsId. These are
            // the columns the query hands on to FindBestOverlap.
            queryBuilder.Fields.Set(new[] { "PV.Plot.Id", "PV.MapObject.BellatroWKB AS Wkb", "PV_System.SpatialReferenceSystem.SrsId" });
            PlotFilterHelper.SetFilterNoSync(queryBuilder, filter);
            // Restricts the query to the candidate's bounding and to plots that have a geometry.
            // Build must run after these settings so that Query and Params include them.
            queryBuilder.GeometryBounding = candidate.Bounding;
            queryBuilder.OnlyWithGeometry = true;
            queryBuilder.Build();

            return MapObjectDalService.FindBestOverlap(queryBuilder.Query, queryBuilder.Params, geometry, FindBestOverlapMethod.IntersectAndUnion, connect, br);
        }

        /// <summary>
        /// Sets VarietyId to NULL for the given plots of the current domain, under the Plot sync
        /// context, on the caller's connection.
        /// </summary>
        public static void ClearVariety(IList<Guid> plotIds, Connect connect, BusinessResult br)
        {
            const string UpdateVarietyQuery = @"
UPDATE PV.Plot 
SET VarietyId = NULL 
WHERE 
    Id IN (SELECT id FROM @Ids) 
    AND DomainId = @DomainId
;";
            using(var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                using(var command = session.CreateSqlCommand(UpdateVarietyQuery))
                {
                    // An empty id list still runs the update, which then matches no rows.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    SyncSqlQueryService.UseContextInQuery(SyncConcept.Plot, command);

                    command.ExecuteNonQuery();
                }
                // The session is completed only on success. Otherwise the change is not committed.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
