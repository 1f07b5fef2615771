/*
 * Computes, for each requested plot, the area of its geometry that is left after cutting out its
 * excluded ZNT areas of the requested kinds and, when SubstractSna is set, the SNA geometries of
 * the same farm and harvest year. Execute first loads the plots, their computed ZNT kinds and
 * their excluded areas from the database into _plots. It then trims the areas to the requested
 * kinds, optionally fills the SNA R-tree, and only then computes. Connect and Br must be set
 * beforehand, because every load opens a session with them. Results are written back into each
 * PlotZt's Zt, with -1 marking a plot that cannot be computed.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections;
using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.Plot;
using PlotQueryBuilder = Lanlavik.PV.Common.Parcels.Plot.PlotQueryBuilder;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto.ZtComputing
{
    public class Computer
    {
        /// <summary>
        /// The snapping tolerance is 0.001 in the geometries' own units. The same snapper, noder
        /// and sweep instances serve every plot.
        /// </summary>
        public Computer()
        {
            _plots = new Dictionary<System.Guid, Plot>();
            _snas = new RTree<Sna>();
            _snapper = new Snapper();
            _snapper.Tolerance = 0.001;
            _noder = new Noder();
            _cpg = new SweepLineCpg();
            _cpg.OgcConformant = false;
        }

        public ConnectBase Connect
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the outcome of every database session. Each session completes only while this
        /// reports success.
        /// </summary>
        public BusinessResult Br
        {
            get;
            set;
        }

        /// <summary>
        /// When false, the SNA tree stays empty after Execute clears it, so no SNA geometry is
        /// subtracted.
        /// </summary>
        public bool SubstractSna
        {
            get;
            set;
        }

        public void Execute(IList<PlotZt> plots)
        {
            // Clearing first keeps data from an earlier Execute out of this run.
            _plots.Clear();
            _snas.Clear();

            // LoadPlots must come first: the next two loads attach rows only to plots already in
            // _plots, and LoadSnas derives its filters from them.
            LoadPlots(plots);
            LoadComputedZntKindIds(plots);
            LoadExcludedArea(plots);

            // Trimming is needed here because LoadExcludedArea fetches areas for the union of all
            // requested kinds, not per plot.
            RemoveUnneededExcludedAreas(plots);

            if (SubstractSna)
            {
                LoadSnas();
            }

            ComputeZt(plots);
        }

        private void ComputeZt(IList<PlotZt> plots)
        {
            foreach (PlotZt plotZt in plots)
            {
                Plot plot;

                // A plot missing from _plots (unknown id, or no geometry) gets -1.
                if (!_plots.TryGetValue(plotZt.PlotId, out plot))
                {
                    plotZt.Zt = -1.0;
                    continue;
                }

                // Every requested kind must be among the plot's computed kinds, otherwise the plot
                // gets -1. An empty ZntKindIds list passes this check.
                if (plotZt.ZntKindIds.Any(item => !plot.ComputedZntKindIds.Contains(item)))
                {
                    plotZt.Zt = -1.0;
                    continue;
                }

                List<GeometryBase> obstructGeometries = new List<GeometryBase>();
                // The plot's geometry sits at index 0, and the extraction below relies on that
                // position.
                obstructGeometries.Add(plot.Geometry.Clone());

                foreach (System.Guid zntKindId in plotZt.ZntKindIds)
                {
                    obstructGeometries.AddRange(
                        plot
                            .ExcludedAreas
                            .Where(item => item.ZntKindId == zntKindId)
                            .Select(item => item.Geometry.Clone()));
                }

                // SNAs are first found by the plot's bounding rectangle, then kept only for the
                // same farm and harvest year. With SubstractSna off the tree is empty.
                obstructGeometries.AddRange(
                    _snas
                        .Find(plot.Geometry.Bounding.Rect)
                        .Where(item => item.Value.FarmId == plot.FarmId && item.Value.HarvestYearId == plot.HarvestYearId)
                        .Select(item => item.Value.Geometry.Clone()));

                // The list is snapped, then noded, then prepared for the sweep, all on the same
                // list, before extraction.
                _snapper.Geometries = obstructGeometries;
                _snapper.Execute();

                _noder.Geometries = obstructGeometries;
                _noder.Execute();

                _cpg.Geometries = obstructGeometries;
                _cpg.Prepare();

                // The set holding only index 0 marks parts covered by the plot and by no other
                // geometry in the list.
                TreeSet<int> onlyPlot = _cpg.EmptySet.Add(0);
                // Extract keeps the parts whose set matches it, so Zt is the plot area minus its
                // overlap with the areas and SNAs. Example: a plot of area 100, with an excluded
                // area covering 30 of it and an SNA covering another 10, yields 70. Any part
                // covered by both the area and the SNA is cut only once.
                GeometryBase zt = _cpg.Extract(ts => ts == onlyPlot);
                plotZt.Zt = zt.Area();
            }
        }

        private void LoadPlots(IList<PlotZt> plots)
        {
            // Plots are queried by the requested ids, and only those with a geometry are returned.
            PlotQueryBuilder builder = new PlotQueryBuilder();
            builder.Ids = plots.Select(item => item.PlotId).ToList();
            builder.OnlyWithGeometry = true;

            builder.Fields.Add(
                "PV.Plot.Id",
                "PV.Plot.FarmId",
                "PV.Plot.HarvestYearId",
                "PV.MapObject.BellatroWKB",
                "PV.MapObject.Xmin",
                "PV.MapObject.Ymin",
                "PV.MapObject.Xmax",
                "PV.MapObject.Ymax");
            builder.Build();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand command = session.CreateSqlCommand(builder.Query))
            {
                builder.CopyParams(command.Parameters);

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Plot plot = new Plot();
                        plot.Id = reader.GetValue<System.Guid>("Id");
                        plot.FarmId = reader.GetValue<System.Guid>("FarmId");
                        plot.HarvestYearId = reader.GetValue<System.Guid>("HarvestYearId");
                        // The stored bounding box is kept for the SNA query in LoadSnas.
                        plot.BoundingBox = new Rectangle2d()
                        {
                            Left = reader.GetValue<double>("Xmin"),
                            Bottom = reader.GetValue<double>("Ymin"),
                            Right = reader.GetValue<double>("Xmax"),
                            Top = reader.GetValue<double>("Ymax")
                        };

                        plot.Geometry = GeometryBase.FromWKB((byte[])reader["BellatroWKB"]);

                        // Add throws if the query returns the same plot id twice.
                        _plots.Add(plot.Id, plot);
                    }
                }

                // The session completes only while Br reports success. Otherwise it is disposed
                // without completing.
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private void LoadExcludedArea(IList<PlotZt> plots)
        {
            // Areas are fetched for all requested plots and for the distinct union of all their
            // kinds. Per-plot trimming happens later, in RemoveUnneededExcludedAreas.
            Lanlavik.PV.Common.Map.Znt.ExcludedZntAreaQueryBuilder builder = new Lanlavik.PV.Common.Map.Znt.ExcludedZntAreaQueryBuilder();
            builder.PlotIds = plots.Select(item => item.PlotId).ToList();
            builder.ZntKindIds = plots.SelectMany(item => item.ZntKindIds).Distinct().ToList();
            builder.Fields.Add("PV.ExcludedZntArea.PlotId", "PV.ExcludedZntArea.ZntKindId", "MapObject.BellatroWKB");
            builder.Build();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand command = session.CreateSqlCommand(builder.Query))
            {
                builder.CopyParams(command.Parameters);

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Znt znt = new Znt();

                        System.Guid plotId = reader.GetValue<System.Guid>("PlotId");
                        znt.ZntKindId = reader.GetValue<System.Guid>("ZntKindId");
                        znt.Geometry = GeometryBase.FromWKB((byte[])reader["BellatroWKB"]);

                        Plot plot;
                        // Rows for plots that were not loaded are dropped.
                        if (_plots.TryGetValue(plotId, out plot))
                        {
                            plot.ExcludedAreas.Add(znt);
                        }
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private void LoadComputedZntKindIds(IList<PlotZt> plots)
        {
            // Only rows flagged IsCalculated for the current domain count as computed kinds.
            // ComputeZt refuses any plot that is missing one of its requested kinds.
            const string sql = @"
SELECT
    PV.Plot_ZNTKind.PlotId,
    PV.Plot_ZNTKind.ZNTKindId
FROM PV.Plot_ZNTKind
WHERE
   PV.Plot_ZNTKind.DomainId = @DomainId
   AND PV.Plot_ZNTKind.PlotId IN (SELECT id FROM @PlotIds)
   AND PV.Plot_ZNTKind.IsCalculated = 1
";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand command = session.CreateSqlCommand(sql))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The plot ids are passed as a table-valued parameter, which the IN subquery
                // reads.
                command.Parameters.Add(SqlQueryService.CreateTableParameter("@PlotIds", plots.Select(item => item.PlotId).ToList()));

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        System.Guid zntKindId = reader.GetValue<System.Guid>("ZntKindId");

                        System.Guid plotId = reader.GetValue<System.Guid>("PlotId");
                        Plot plot;
                        if (_plots.TryGetValue(plotId, out plot))
                        {
                            plot.ComputedZntKindIds.Add(zntKindId);
                        }
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private void RemoveUnneededExcludedAreas(IList<PlotZt> plots)
        {
            foreach (PlotZt plot in plots)
            {
                Plot p;
                if (_plots.TryGetValue(plot.PlotId, out p))
                {
                    // Keeps only the areas whose kind is requested for this plot. If the same plot
                    // id appears in several entries, each pass trims again, leaving only the kinds
                    // common to all of them.
                    p.ExcludedAreas.RemoveAll(item => !plot.ZntKindIds.Contains(item.ZntKindId));
                }
            }
        }

        private void LoadSnas()
        {
            SnaQueryBuilder builder = new SnaQueryBuilder();
            // The query is narrowed to the farms, harvest years and bounding boxes of the loaded
            // plots, so LoadPlots must have run first.
            builder.FarmIds = _plots.Values.Select(item => item.FarmId).Distinct().ToList();
            builder.HarvestYearIds = _plots.Values.Select(item => item.HarvestYearId).Distinct().ToList();
            builder.GeometryBoundings = _plots.Values.Select(item => item.BoundingBox).ToList();

            builder.Fields.Add("PV.Sna.FarmId", "PV.Sna.HarvestYearId", "PV.MapObject.BellatroWKB");
            builder.Build();

            List<Sna> snas = new List<Sna>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (DataAccessCommand command = session.CreateSqlCommand(builder.Query))
            {
                builder.CopyParams(command.Parameters);

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Sna sna = new Sna();
                        sna.FarmId = reader.GetValue<System.Guid>("FarmId");
                        sna.HarvestYearId = reader.GetValue<System.Guid>("HarvestYearId");
                        sna.Geometry = GeometryBase.FromWKB((byte[])reader["BellatroWKB"]);
                        // Only polygonal SNAs are kept; other geometry types are skipped.
                        if (sna.Geometry is Polygon || sna.Geometry is MultiPolygon)
                        {
                            snas.Add(sna);
                        }
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The tree is rebuilt from the SNA bounding rectangles, for the per-plot lookup in
            // ComputeZt.
            _snas.Reset(snas.Select(item => new RTree<Sna>.Item(item.Geometry.Bounding.Rect, item)));
        }

        /// <summary>
        /// An excluded area with its ZNT kind, attached to a plot.
        /// </summary>
        private class Znt
        {
            public GeometryBase Geometry
            {
                get;
                set;
            }

            public System.Guid ZntKindId
            {
                get;
                set;
            }
        }

        /// <summary>
        /// A loaded plot, with the excluded areas and computed ZNT kinds that the loads attach to
        /// it.
        /// </summary>
        private class Plot
        {
            public Plot()
            {
                ExcludedAreas = new List<Znt>();
                ComputedZntKindIds = new HashSet<System.Guid>();
            }

            public System.Guid Id
            {
                get;
                set;
            }

            public GeometryBase Geometry
            {
                get;
                set;
            }

            public Rectangle2d BoundingBox
            {
                get;
                set;
            }

            public List<Znt> ExcludedAreas
            {
                get;
                private set;
            }

            public System.Guid FarmId
            {
                get;
                set;
            }

            public System.Guid HarvestYearId
            {
                get;
                set;
            }

            public HashSet<System.Guid> ComputedZntKindIds
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// An SNA geometry, with the farm and harvest year a plot must match for it to be
        /// subtracted.
        /// </summary>
        private class Sna
        {
            public System.Guid FarmId
            {
                get;
                set;
            }

            public System.Guid HarvestYearId
            {
                get;
                set;
            }

            public GeometryBase Geometry
            {
                get;
                set;
            }
        }

        /// <summary>
        /// _plots is keyed by plot id. It and _snas are cleared at each Execute, while the three
        /// geometry tools are reused for every plot.
        /// </summary>
        private readonly Dictionary<System.Guid, Plot> _plots;
        private readonly RTree<Sna> _snas;
        private readonly Snapper _snapper;
        private readonly Noder _noder;
        private readonly SweepLineCpg _cpg;
    }
}
