/*
 * Computes an estimated crop-cycle start date for plots and writes it into CropCycle objects owned
 * by the caller. LoadPlots fills two shared caches: plots by id, and plots grouped by main plot
 * and sorted by end date. It also pulls in the plots of each main plot's previous plot.
 * ComputeEstimatedStartDate then looks among the plots of the same main plot and its previous one,
 * finds the plot that sorts just before the target, and derives the date from that plot's end.
 * Loaded plots stay on an instance until Clear, and RemoveAlreadyLoadedPlots keeps repeat calls
 * from fetching them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Linq;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class CropCycleStartDateComputer
    {
        public ConnectBase Conn { get; set; }
        public BusinessResult Br { get; set; }
        /// <summary>
        /// When set, LoadPlots widens each uncached batch to every plot of the same farms and
        /// harvest years, so later calls for neighbouring plots are served from the cache.
        /// </summary>
        public bool PreloadWholeFarms { get; set; }
        /// <summary>
        /// When set, Execute also copies the plot's stored cycle start and end dates into the
        /// result, not only the estimate.
        /// </summary>
        public bool SetAllCropCycleProperties { get; set; }
        /// <summary>
        /// Optional; when set, each cycle that actually changed is recorded under its plot id.
        /// </summary>
        public PlotChanges Changes { get; set; }

        public CropCycleStartDateComputer(ConnectBase conn, BusinessResult br)
        {
            Conn = conn;
            Br = br;
            _plotsIdIndex = new Dictionary<Guid, Plot>();
            _plotsMainPlotIdIndex = new Dictionary<Guid, List<Plot>>();
        }

        /// <summary>
        /// Cache of loaded plots by id, filled by LoadPlots and emptied only by Clear.
        /// </summary>
        private readonly Dictionary<Guid, Plot> _plotsIdIndex;
        /// <summary>
        /// Plots grouped by MainPlotId, each list sorted by PlotEndDateComparer;
        /// ComputeEstimatedStartDate searches these lists by position.
        /// </summary>
        private readonly Dictionary<Guid, List<Plot>> _plotsMainPlotIdIndex;

        /// <summary>
        /// Recomputes the plots affected by plotIds. GetNextPlotIds finds plots whose previous plot
        /// shares a main plot with an input plot. GetWholeCyclePlotIds expands the inputs and those
        /// plots to every plot of their main plots, and then the inputs themselves are dropped.
        /// Each result pairs an id with a fresh CropCycle; nothing is recorded in PlotChanges, and
        /// a plot whose date can't be computed keeps its fresh cycle.
        /// </summary>
        public static List<Tuple<Guid, CropCycle>> ExecuteOnDependant(
            IEnumerable<Guid> plotIds,
            ConnectBase conn,
            BusinessResult br)
        {
            var nextPlotIds = GetNextPlotIds(plotIds, conn, br);
            var plotIds2 = GetWholeCyclePlotIds(plotIds.Concat(nextPlotIds).ToList(), conn, br);

            var ids = new HashSet<Guid>(plotIds);
            plotIds2.RemoveAll(id => ids.Contains(id));

            var cropCycles = plotIds2.Select(id => Tuple.Create(id, new CropCycle())).ToList();
            Execute(cropCycles, null, conn, br);
            return cropCycles;
        }

        /// <summary>
        /// Creates a new instance per call, so nothing is cached between calls and
        /// PreloadWholeFarms and SetAllCropCycleProperties stay false.
        /// </summary>
        public static void Execute(
            IReadOnlyCollection<Tuple<Guid, CropCycle>> cropCycles,
            PlotChanges changes,
            ConnectBase conn, BusinessResult br)
        {
            var instance = new CropCycleStartDateComputer(conn, br);
            instance.Changes = changes;
            instance.Execute(cropCycles);
        }

        public void Execute(IReadOnlyCollection<Tuple<Guid, CropCycle>> cropCycles)
        {
            // All ids are loaded in one batch before any computation, so the indexes hold every
            // plot and neighbour the loop needs.
            LoadPlots(cropCycles.Select(item => item.Item1).ToList());

            foreach (var item in cropCycles)
            {
                Execute(item.Item1, item.Item2);
            }
        }

        public void Clear()
        {
            _plotsIdIndex.Clear();
            _plotsMainPlotIdIndex.Clear();
        }
        
        /// <summary>
        /// Works on a clone and copies back into the caller's CropCycle only when AreEquals reports
        /// a difference, so unchanged cycles are neither touched nor reported. A plot that was not
        /// loaded, or whose estimate is null, leaves the cycle as it was.
        /// </summary>
        private void Execute(Guid id, CropCycle cycle)
        {
            if(!_plotsIdIndex.TryGetValue(id, out var plot))
            {
                return;
            }
            
            var newCycle = cycle.Clone();
            var estimatedStartDate = ComputeEstimatedStartDate(plot);

            if (estimatedStartDate == null)
            {
                return;
            }

            newCycle.EstimatedStartDate = estimatedStartDate.Value;

            if (SetAllCropCycleProperties)
            {
                newCycle.StartDate = plot.CropCycleStartDate;
                newCycle.EndDate = plot.CropCycleEndDate;
            }

            if (!CropCycle.AreEquals(cycle, newCycle))
            {
                // The caller's object is updated in place, and that same instance is what Changes
                // then holds.
                newCycle.CopyTo(cycle);

                if(Changes != null)
                {
                    Changes.Get(id).CropCycle = cycle;
                }
            }
        }

        /// <summary>
        /// Returns null when the main plot, or the main plot's previous plot, isn't in the cache.
        /// </summary>
        private DateTime? ComputeEstimatedStartDate(Plot plot)
        {
            if (!_plotsIdIndex.TryGetValue(plot.MainPlotId, out var mainPlot))
            {
                return null;
            }

            List<Plot> plotsWithSameMainPlot;

            if (mainPlot.PreviousPlotId != null)
            {
                // Seules les parcelles de l'année suivante m'intéressent parce que je veux calculer la date
                // estimée de début de cycle TP de la sortie de tôt.
                if (!_plotsIdIndex.TryGetValue(mainPlot.PreviousPlotId.Value, out var previousPlot))
                {
                    return null;
                }

                // Both keys are present: the plot itself is grouped under mainPlot.Id, and
                // previousPlot was loaded, so its own MainPlotId group exists. Both lists are
                // already sorted by end date and are merged with that same comparer.
                var list1 = _plotsMainPlotIdIndex[mainPlot.Id];
                var list2 = _plotsMainPlotIdIndex[previousPlot.MainPlotId];
                var mergedList = list1.MergeSorted(list2, new PlotEndDateComparer());

                plotsWithSameMainPlot = mergedList.ToList();
            }
            else
            {
                plotsWithSameMainPlot = _plotsMainPlotIdIndex[mainPlot.Id].ToList();
            }

            // The neighbour is the entry just before the position LowerBound returns for this
            // plot, that is, a plot of this main plot or the previous one that sorts before it by
            // end date.
            var index = Std.LowerBound(plotsWithSameMainPlot, plot, 0, plotsWithSameMainPlot.Count, new PlotEndDateComparer());
            index--;

            // With no earlier plot, the cycle starts one month before sowing, using the actual
            // sowing date when it is set; for example, sown on 15 March gives 15 February.
            if (index < 0)
            {
                return (plot.SowingDate ?? plot.EstimatedSowingDate).AddMonths(-1);
            }

            var p = plotsWithSameMainPlot[index];

            // A recorded cycle end wins: a neighbour whose cycle ended on 30 June gives 1 July.
            // Without one, GetEndDate falls back to destruction or harvest dates and 15 days are
            // added, so a harvest on 10 July gives 25 July.
            if (p.CropCycleEndDate != null)
            {
                return p.CropCycleEndDate.Value.AddDays(1);
            }

            // On veut laisser 15j entre la date de sortie de culture estimée et le début du cycle TP. 
            return p.GetEndDate().AddDays(15);
        }

        private void LoadPlots(List<Guid> plotIds)
        {
            // Copied because the removals below edit the list in place.
            plotIds = plotIds.ToList();

            RemoveAlreadyLoadedPlots(plotIds);

            if (plotIds.Count == 0)
            {
                return;
            }

            // The wider farm-wide set contains plots loaded earlier, so it goes through the cache
            // check again.
            if (PreloadWholeFarms)
            {
                plotIds = GetWholeFarmIds(plotIds);

                RemoveAlreadyLoadedPlots(plotIds);
            }

            // Previous plots of the main plots are fetched in the same query so that
            // ComputeEstimatedStartDate can merge in the previous cycle.
            var previousPlotIds = GetPreviousPlotIds(plotIds, Conn, Br);
            previousPlotIds.RemoveAll(id => _plotsIdIndex.ContainsKey(id));

            var plotIds2 = plotIds.Concat(previousPlotIds).ToList();
            
            // Only rows this query returns are indexed; an id with no row is later skipped by
            // Execute, and its cycle is left unchanged.
            var qb = new PlotQueryBuilder
            {
                CropCycleComplete = true,
                Ids = plotIds2,
                Kinds = PVPlotKinds.TCC | PVPlotKinds.PTG | PVPlotKinds.AA | PVPlotKinds.TP
            };
            // ReadPlot reads each of these fields by its unqualified column name, so the two lists
            // must stay in step.
            qb.Fields.Set(new[]
            {
                "PV.Plot.Id",
                "PV.Plot.MainPlotId",
                "PV.Plot.PreviousPlotId",
                "PV.Plot.EstimatedSowingDate",
                "PV.Plot.SowingDate",
                "PV.Plot.EstimatedHarvestDate",
                "PV.Plot.HarvestingDate",
                "PV.Plot.EstimatedDestructionDate",
                "PV.Plot.DestructionDate",

                "PV.PlotCropCycle.StartDate",
                "PV.PlotCropCycle.EndDate"
            });
            qb.Build();

            var plots = SqlQueryService.ExecuteReader(qb.Query, ReadPlot, Conn, Br, qb.Params);

            foreach (var plot in plots)
            {
                // Rows replace earlier entries with the same id, so a reloaded plot carries fresh
                // dates.
                _plotsIdIndex[plot.Id] = plot;
            }

            // Each main plot's list keeps plots from earlier loads, with reloaded plots replaced by
            // this load's rows, so it is sorted by end date once here and searched by binary search later.
            foreach (var group in plots.GroupBy(item => item.MainPlotId))
            {
                var loadedIds = new HashSet<Guid>(group.Select(item => item.Id));
                var list = _plotsMainPlotIdIndex.TryGetValue(group.Key, out var existing)
                    ? existing.Where(item => !loadedIds.Contains(item.Id)).Concat(group).ToList()
                    : group.ToList();
                list.Sort(new PlotEndDateComparer());
                _plotsMainPlotIdIndex[group.Key] = list;
            }
        }

        /// <summary>
        /// A cached plot is still reloaded when its main plot has a previous plot that isn't
        /// cached, so that LoadPlots fetches that previous plot along with it. Removals are marked
        /// inside the loop and done in one RemoveAll afterwards, which keeps the loop's indexes
        /// valid.
        /// </summary>
        private void RemoveAlreadyLoadedPlots(List<Guid> plotIds)
        {
            for (var i = 0; i < plotIds.Count; i++)
            {
                var plotId = plotIds[i];

                if (_plotsIdIndex.TryGetValue(plotId, out var plot))
                {
                    // The main plot is usually loaded together with the plot, as LoadPlots does;
                    // when it is absent the cached plot is kept as it is.
                    if (_plotsIdIndex.TryGetValue(plot.MainPlotId, out var mainPlot)
                        && mainPlot.PreviousPlotId != null)
                    {
                        if (!_plotsIdIndex.ContainsKey(mainPlot.PreviousPlotId.Value))
                        {
                            continue;
                        }
                    }

                    plotIds[i] = Guid.Empty;
                }
            }

            plotIds.RemoveAll(id => id == Guid.Empty);
        }

        private class Plot
        {
            public Guid Id { get; set; }
            public Guid MainPlotId { get; set; }
            public Guid? PreviousPlotId { get; set; }
            public DateTime EstimatedSowingDate { get; set; }
            public DateTime? SowingDate { get; set; }
            public DateTime? EstimatedHarvestingDate { get; set; }
            public DateTime? HarvestingDate { get; set; }
            public DateTime? EstimatedDestructionDate { get; set; }
            public DateTime? DestructionDate { get; set; }
            public DateTime? CropCycleStartDate { get; set; }
            public DateTime? CropCycleEndDate { get; set; }

            /// <summary>
            /// Picks the most definite end: cycle end, then destruction, then harvest, then
            /// estimated harvest, and last estimated destruction.
            /// </summary>
            public DateTime GetEndDate()
            {
                if(CropCycleEndDate != null)
                {
                    return CropCycleEndDate.Value;
                }

                if(DestructionDate != null)
                {
                    return DestructionDate.Value;
                }

                if (HarvestingDate != null)
                {
                    return HarvestingDate.Value;
                }

                if(EstimatedHarvestingDate != null)
                {
                    return EstimatedHarvestingDate.Value;
                }

                return EstimatedDestructionDate.Value;
            }
        }

        private class PlotEndDateComparer : IComparer<Plot>
        {
            /// <summary>
            /// Plots with equal end dates compare as equal, and List.Sort is not stable, so their
            /// order within a main plot's list is not fixed.
            /// </summary>
            public int Compare(Plot x, Plot y)
            {
                return DateTime.Compare(x.GetEndDate(), y.GetEndDate());
            }
        }
        #region Helpers of LoadPlots

        /// <summary>
        /// EstimatedHarvestingDate is read from the EstimatedHarvestDate column and the cycle dates
        /// from StartDate and EndDate, matching the fields LoadPlots selects.
        /// </summary>
        private static Plot ReadPlot(Lanlavik.Data.SqlClient.DataAccessReaderResult r)
        {
            return new Plot
            {
                Id = r.GetValue<Guid>("Id"),
                MainPlotId = r.GetValue<Guid>("MainPlotId"),
                PreviousPlotId = r.GetValue<Guid?>("PreviousPlotId"),

                EstimatedSowingDate = r.GetValue<DateTime>("EstimatedSowingDate"),
                SowingDate = r.GetValue<DateTime?>("SowingDate"),
                EstimatedHarvestingDate = r.GetValue<DateTime?>("EstimatedHarvestDate"),
                HarvestingDate = r.GetValue<DateTime?>("HarvestingDate"),
                EstimatedDestructionDate = r.GetValue<DateTime?>("EstimatedDestructionDate"),
                DestructionDate = r.GetValue<DateTime?>("DestructionDate"),

                CropCycleStartDate = r.GetValue<DateTime?>("StartDate"),
                CropCycleEndDate = r.GetValue<DateTime?>("EndDate")
            };
        }
        /// <summary>
        /// Returns the distinct PreviousPlotId values of the main plots of the given plots, not the
        /// plots' own previous ids, within the current domain.
        /// </summary>
        private static List<Guid> GetPreviousPlotIds(
            IEnumerable<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            const string query =
@"
SELECT DISTINCT PV.Plot.PreviousPlotId
FROM PV.Plot
WHERE
    PV.Plot.DomainId = @DomainId
    AND PV.Plot.Id IN (SELECT MainPlotId FROM PV.Plot WHERE DomainId = @DomainId AND Id IN (SELECT Id FROM @Ids))
    AND PV.Plot.PreviousPlotId IS NOT NULL
";
            return SqlQueryService.ExecuteReader<Guid>(
                query, "PreviousPlotId", conn, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
        }

        /// <summary>
        /// For each input plot, collects the plots whose PreviousPlotId is any plot sharing its
        /// main plot. The LOOP JOIN hints make SQL Server use nested loops, and Generic and Seeding
        /// kinds are excluded on both ends.
        /// </summary>
        private static List<Guid> GetNextPlotIds(
            IEnumerable<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            // FormattableString.Invariant writes the enum values into the SQL text as integers
            // that don't depend on culture.
            var query = FormattableString.Invariant($@"
SELECT DISTINCT P3.Id
FROM @Ids Ids
   INNER LOOP JOIN PV.Plot P1 ON Ids.id = P1.Id
      INNER LOOP JOIN PV.Plot P2 ON P1.DomainId = P2.DomainId AND P1.MainPlotId = P2.MainPlotId
         INNER LOOP JOIN PV.Plot P3 ON P2.DomainId = P3.DomainId AND P2.Id = P3.PreviousPlotId
WHERE
   P1.DomainId = @DomainId
   AND P1.PVPlotKindId NOT IN ({(int)PVPlotKinds.Generic}, {(int)PVPlotKinds.Seeding})
   AND P3.PVPlotKindId NOT IN ({(int)PVPlotKinds.Generic}, {(int)PVPlotKinds.Seeding})
");
            return SqlQueryService.ExecuteReader<Guid>(query, "Id", conn, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
        }

        /// <summary>
        /// Returns every plot that is neither Generic nor Seeding and whose MainPlotId is the main
        /// plot of one of the inputs, including the inputs when they qualify.
        /// </summary>
        private static List<Guid> GetWholeCyclePlotIds(IEnumerable<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            var query = FormattableString.Invariant($@"
SELECT Id
FROM PV.Plot
WHERE
    DomainId = @DomainId
    AND PVPlotKindId NOT IN ({(int)PVPlotKinds.Generic}, {(int)PVPlotKinds.Seeding})
    AND MainPlotId IN (
        SELECT MainPlotId
        FROM PV.Plot
        WHERE DomainId = @DomainId
            AND PVPlotKindId NOT IN ({(int)PVPlotKinds.Generic}, {(int)PVPlotKinds.Seeding})
            AND Id IN (SELECT Id FROM @Ids)
    )
");
            return SqlQueryService.ExecuteReader<Guid>(query, "Id", conn, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
        }

        /// <summary>
        /// Returns every plot that is neither Generic nor Seeding and shares a harvest year and
        /// farm with any input plot, using the instance's connection.
        /// </summary>
        private List<Guid> GetWholeFarmIds(IEnumerable<Guid> plotIds)
        {
            var query = FormattableString.Invariant($@"
SELECT PV.Plot.Id
FROM PV.Plot
    INNER JOIN (
        SELECT DISTINCT PV.Plot.HarvestYearId, PV.Plot.FarmId
        FROM PV.Plot
        WHERE
            PV.Plot.DomainId = @DomainId
            AND PV.Plot.Id IN (SELECT Id FROM @Ids)
    ) T ON PV.Plot.HarvestYearId = T.HarvestYearId AND PV.Plot.FarmId = T.FarmId
WHERE
    PV.Plot.DomainId = @DomainId AND PV.Plot.PVPlotKindId NOT IN ({(int)PVPlotKinds.Generic}, {(int)PVPlotKinds.Seeding})
");
            return SqlQueryService.ExecuteReader<Guid>(query, "Id", Conn, Br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
        }
        #endregion
    }
}
