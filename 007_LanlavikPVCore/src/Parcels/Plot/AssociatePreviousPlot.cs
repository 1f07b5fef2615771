/*
 * Links each current main plot, and the non-main plots attached to it, to the previous harvest
 * year's main plot that overlaps it most, then saves the links that changed. Execute runs a fixed
 * sequence: load current plots and their geometries, map each harvest year to its previous one,
 * load the previous-year main plots of the same farms into a spatial index, score the candidates,
 * then save. The steps share state through the instance fields, so each one relies on the fields
 * filled by the steps before it. Overlap is measured on a single geometry list shared by the
 * snapper, the noder and the sweep-line builder.
 */
using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Map;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Associe parcellaire courant et parcellaire précédent.
    /// </summary>
    public class AssociatePreviousPlot
    {
        #region Fields
        /// <summary>
        /// Maps each current harvest year to its previous harvest year, with Guid.Empty meaning
        /// there is none. LoadPreviousHarvestYears fills it; LoadPrevious and FindBestPrevious read
        /// it.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _previousHarvestYears;
        private readonly List<Current> _currents;
        /// <summary>
        /// Holds the previous-year main plots keyed by bounding rectangle, so only candidates whose
        /// boxes touch a current plot's box go through the costly overlap computation.
        /// </summary>
        private readonly RTree<Previous> _previousIndex;
        /// <summary>
        /// Holds the plots whose previous link changed, both main and non-main. It is cleared on
        /// each run and saved by SaveUpdates.
        /// </summary>
        private readonly List<Plot> _toUpdate;
        private readonly SweepLineCpg _cpg;
        private readonly Noder _noder;
        private readonly Snapper _snapper;
        #endregion

        #region Properties
        /// <summary>
        /// Connexion à la base.
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Erreurs.
        /// </summary>
        public Data.BusinessResult Br { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructeur.
        /// </summary>
        public AssociatePreviousPlot()
        {
            this._previousIndex = new RTree<Previous>();
            this._currents = new List<Current>();
            this._toUpdate = new List<Plot>();
            this._previousHarvestYears = new Dictionary<Guid, Guid>();

            // The same list instance goes to the builder, the noder and the snapper, so filling
            // _cpg.Geometries in FindBestPrevious feeds all three.
            List<GeometryBase> geometries = new List<GeometryBase>();
            this._cpg = new SweepLineCpg();
            this._cpg.OgcConformant = false;
            this._cpg.Geometries = geometries;

            this._noder = new Noder();
            this._noder.Geometries = geometries;

            this._snapper = new Snapper();
            this._snapper.Geometries = geometries;
            this._snapper.Tolerance = 1e-3;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Execute.
        /// </summary>
        public List<Guid> Execute(PlotFilter filter)
        {
            // This must run first because every later step reads _currents. With no matching main
            // plots, the run stops before any harvest year lookup or database write.
            this.LoadCurrents(filter);

            if (this._currents.Count == 0)
            {
                return new List<Guid>();
            }

            // The order matters: LoadPrevious and FindBestPrevious index _previousHarvestYears
            // directly and would throw KeyNotFoundException if it were not filled first.
            this.LoadPreviousHarvestYears();
            this.LoadPrevious();
            this.UpdatePreviousPlotIds();
            this.SaveUpdates();

            // Only main plots are returned, and only those whose previous link changed. The
            // non-main plots saved with them are left out.
            return this._toUpdate
                .Where(item => item.PlotCrop.PVPlotKindId == (short)PVPlotKind.MainPlot)
                .Select(item => item.Id)
                .ToList();
        }

        private List<Guid> LoadCurrentIds(PlotFilter filter)
        {
            // The filter is cloned so the forced settings below do not change the caller's filter.
            filter = (PlotFilter)filter.Clone();
            filter.RespectThreshold = false;
            filter.OnlyWithGeometry = true;
            filter.UnitConversionMode = UnitConversionMode.Displayed;
            // The inner query selects only the ids of main plots that match the caller's filter,
            // ignoring the threshold and requiring a geometry.
            filter.PlotFilterSettings.SetKinds(PVPlotKinds.MainPlot);

            PlotQueryBuilder queryBuilder = new PlotQueryBuilder();
            queryBuilder.Fields.Set(new string[] { "PV.Plot.Id" });
            PlotFilterHelper.SetFilterNoSync(queryBuilder, filter);
            queryBuilder.Indent = 3;
            queryBuilder.Build();

            // The outer query wraps the inner one, so the result holds every plot of the domain
            // whose MainPlotId is one of those main plots, which brings in their non-main plots as
            // well.
            string query = string.Format(
                CultureInfo.InvariantCulture,
@"
SELECT PV.Plot.Id
FROM PV.Plot
WHERE 
    PV.Plot.DomainId = @DomainId 
    AND PV.Plot.MainPlotId IN (
{0}
)
",
                    queryBuilder.Query);

            List<Guid> ids = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.Br))
            {
                using (Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    queryBuilder.CopyParams(command.Parameters);
                    using (Data.SqlClient.DataAccessReaderResult dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ids.Add(dr.GetGuidValue("Id"));
                        }
                    }
                }
                session.Complete();
            }

            return ids;
        }

        private void LoadCurrents(PlotFilter filter)
        {
            PlotFilter plotFilter = new PlotFilter();
            plotFilter.LoadingLevel = LoadingLevel.Main;
            plotFilter.RespectThreshold = false;
            // Full plot data is loaded for the ids found, with the threshold disabled again so
            // that none are dropped.
            plotFilter.Ids = new HashSet<Guid>(this.LoadCurrentIds(filter));

            PlotDalService service = new PlotDalService();
            List<Plot> plots = new List<Plot>();
            service.Load(plotFilter, PlotInfoLevels.LoadContextAll, plots, this.Connect, this.Br);

            // Map objects are fetched only for main plots, because only main plots get a geometry
            // here.
            Dictionary<Guid, PVMapObject> mapObjectById = MapObjectDalService
                .LoadMapObjects(
                    plots.Where(item => item.PlotCrop.PVPlotKindId == (short)PVPlotKind.MainPlot).Select(item => item.MapObjectId).ToList(),
                    Guid.Empty,
                    this.Br
                )
                .ToDictionary(item => item.Id);

            this._currents.Clear();

            foreach (Plot plot in plots.Where(item => item.PlotCrop.PVPlotKindId == (short)PVPlotKind.MainPlot))
            {
                Current current = new Current();
                current.MainPlot = plot;
                // Every loaded main plot's map object must have been returned above; otherwise the
                // indexer throws KeyNotFoundException.
                PVMapObject mapObject = mapObjectById[plot.MapObjectId];
                current.Geometry = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);
                this._currents.Add(current);
            }

            // ToDictionary throws if two current entries share a main plot id.
            Dictionary<Guid, Current> currentByPlotId = this._currents.ToDictionary(item => item.MainPlot.Id);

            // Non-main plots are attached to their main plot through PlotCrop.MainPlotId. Any
            // whose main plot is not among the currents are dropped.
            foreach (Plot plot in plots.Where(item => item.PlotCrop.PVPlotKindId != (short)PVPlotKind.MainPlot))
            {
                if (currentByPlotId.TryGetValue(plot.PlotCrop.MainPlotId, out Current current))
                {
                    current.NonMainPlots.Add(plot);
                }
            }
        }

        private void LoadPreviousHarvestYears()
        {
            this._previousHarvestYears.Clear();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.Br))
            {
                // One lookup runs per distinct harvest year, all on the same session connection.
                foreach (Guid harvestYearId in this._currents.Select(item => item.MainPlot.PlotDescription.HarvestYearId).Distinct().ToList())
                {
                    Data.BusinessResult<Guid?> r = HarvestYearDalService.GetPreviousHarvestYearId(harvestYearId, session.Connection as Connect);
                    this.Br.Merge(r);

                    // A null result means there is no previous harvest year. It is stored as
                    // Guid.Empty, which the later steps treat as a reason to skip.
                    Guid previousHarvestYearId = r.Value ?? Guid.Empty;
                    // Add cannot collide here, because the harvest year ids were made distinct
                    // above.
                    this._previousHarvestYears.Add(harvestYearId, previousHarvestYearId);
                }
                session.Complete();
            }
        }

        private void LoadPrevious()
        {
            // The distinct (harvest year, farm) pairs are grouped by harvest year, so one query
            // runs per harvest year. For example, currents in year A for farms F1 and F2 and in
            // year B for F1 give (A, [F1, F2]) and (B, [F1]).
            List<Tuple<Guid, List<Guid>>> missingData = this._currents
                .Select(item => Tuple.Create(item.MainPlot.PlotDescription.HarvestYearId, item.MainPlot.PlotDescription.FarmId))
                .Distinct()
                .GroupBy(item => item.Item1, item => item.Item2)
                .Select(item => Tuple.Create(item.Key, item.ToList()))
                .ToList();

            PlotQueryBuilder queryBuilder = new PlotQueryBuilder();
            queryBuilder.Fields.Set(
                "PV.Plot.Id",
                "PV.Plot.FarmId",
                "PV.Plot.HarvestYearId",
                "PV.MapObject.BellatroWKB AS Wkb",
                "PV_System.SpatialReferenceSystem.SrsId"
            );
            // One filter and one query builder are reused for every group. Each pass overwrites
            // the farm and harvest year settings and rebuilds the query.
            PlotFilter plotFilter = new PlotFilter();
            plotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            plotFilter.RespectThreshold = false;
            plotFilter.PlotFilterSettings.SetKinds(PVPlotKinds.MainPlot);
            plotFilter.OnlyWithGeometry = true;
            plotFilter.UnitConversionMode = UnitConversionMode.Displayed;

            List<Previous> previousPlots = new List<Previous>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.Br))
            {
                foreach (Tuple<Guid, List<Guid>> data in missingData)
                {
                    // A harvest year without a previous year loads nothing.
                    Guid previousHarvestYearId = this._previousHarvestYears[data.Item1];
                    if (previousHarvestYearId == Guid.Empty)
                    {
                        continue;
                    }

                    plotFilter.DefaultFilterSettings.FarmIds = data.Item2;
                    plotFilter.DefaultFilterSettings.HarvestYearId = previousHarvestYearId;

                    PlotFilterHelper.SetFilterNoSync(queryBuilder, plotFilter);
                    queryBuilder.Build();

                    using (Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(queryBuilder.Query))
                    {
                        queryBuilder.CopyParams(command.Parameters);
                        using (Data.SqlClient.DataAccessReaderResult dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Previous previous = new Previous();
                                previous.Id = dr.GetGuidValue("Id");
                                previous.FarmId = dr.GetGuidValue("FarmId");
                                previous.HarvestYearId = dr.GetGuidValue("HarvestYearId");
                                previous.Geometry = GeometryBase.FromWKB((byte[])dr["Wkb"], dr.GetStringValue("SrsId"));

                                previousPlots.Add(previous);
                            }
                        }
                    }
                }
                session.Complete();
            }

            // Reset replaces the index content with the previous plots of all groups in a single
            // build.
            this._previousIndex.Reset(previousPlots.Select(item => new RTree<Previous>.Item(item.Geometry.Bounding.Rect, item)));
        }

        private Previous FindBestPrevious(Current curr)
        {
            // The same Guid.Empty rule as in LoadPrevious applies: without a previous harvest
            // year, no candidate is searched.
            Guid previousHarvestYearId = this._previousHarvestYears[curr.MainPlot.PlotDescription.HarvestYearId];
            if (previousHarvestYearId == Guid.Empty)
            {
                return null;
            }

            List<Tuple<Previous, float>> scoredPreviouses = new List<Tuple<Previous, float>>();

            // Candidates are previous plots whose bounding box intersects the current plot's box
            // and that belong to the previous harvest year and the same farm.
            foreach (RTree<Previous>.Item value in this._previousIndex
                .Find(curr.Geometry.Bounding.Rect)
                .Where(item => item.Value.HarvestYearId == previousHarvestYearId)
                .Where(item => item.Value.FarmId == curr.MainPlot.PlotDescription.FarmId)
            )
            {
                // The list is cleared for each candidate so the builder only ever holds the
                // current geometry and that one candidate.
                this._cpg.Geometries.Clear();
                this._cpg.Geometries.Add(curr.Geometry);
                this._cpg.Geometries.Add(value.Value.Geometry);

                // Snapping and then noding run on the shared list before Prepare builds from it.
                this._snapper.Execute();
                this._noder.Execute();

                this._cpg.Prepare();
                // The filter keeps faces whose count is 2, meaning those covered by both loaded
                // geometries, which gives their intersection.
                GeometryBase intersection = this._cpg.Extract(ts => ts.Count == 2);

                // A candidate whose box touches the current plot's box but whose shape shares no
                // face with it is not scored.
                if (intersection.AsCollectionables().Any())
                {
                    GeometryBase union = this._cpg.Extract(ts => ts.Count > 0);
                    // The score is the intersection area divided by the union area, so it lies
                    // between 0 and 1. For example, an intersection of 30 and a union of 90 give
                    // about 0.333.
                    float score = (float)(intersection.Area() / union.Area());
                    scoredPreviouses.Add(Tuple.Create(value.Value, score));
                }
            }

            // The list is sorted best first, with ties going to the lowest Id, so the choice does
            // not depend on the order of the index.
            scoredPreviouses.Sort(new PreviousScoreComparer());
            if (scoredPreviouses.Count == 0)
            {
                return null;
            }

            return scoredPreviouses[0].Item1;
        }

        private void UpdatePreviousPlotIds()
        {
            this._toUpdate.Clear();

            foreach (Current curr in this._currents)
            {
                Previous previous = this.FindBestPrevious(curr);

                // A plot with no candidate keeps its existing link, and a link that has not
                // changed is neither rewritten nor saved.
                if ((previous != null) && (curr.MainPlot.PlotDescription.PreviousPlotId != previous.Id))
                {
                    curr.MainPlot.PlotDescription.PreviousPlotId = previous.Id;
                    // Non-main plots follow their main plot and receive the same previous main
                    // plot id.
                    foreach (Plot plot in curr.NonMainPlots)
                    {
                        plot.PlotDescription.PreviousPlotId = previous.Id;
                    }
                    this._toUpdate.Add(curr.MainPlot);
                    this._toUpdate.AddRange(curr.NonMainPlots);
                }
            }
        }

        private void SaveUpdates()
        {
            if (this._toUpdate.Count == 0)
            {
                return;
            }

            PlotDalService service = new PlotDalService();
            PlotFilter plotFilter = new PlotFilter();
            plotFilter.UnitConversionMode = UnitConversionMode.Displayed;
            // One UpdatePlots call runs per harvest year. Each result is merged into Br, and a
            // failing group does not stop the others.
            foreach (IGrouping<Guid, Plot> group in this._toUpdate.GroupBy(item => item.PlotDescription.HarvestYearId))
            {
                this.Br.Merge(
                    service.UpdatePlots(plotFilter, group.ToList(), null, Guid.Empty, PlotInfoLevels.Main, null, this.Connect)
                );
            }
        }
        #endregion

        #region Inner classes
        /// <summary>
        /// Pairs a current main plot with its geometry and the non-main plots attached to it.
        /// </summary>
        private class Current
        {
            public Plot MainPlot { get; set; }
            public GeometryBase Geometry { get; set; }
            public List<Plot> NonMainPlots { get; private set; }

            public Current()
            {
                this.NonMainPlots = new List<Plot>();
            }
        }

        /// <summary>
        /// Keeps only the fields of a previous-year main plot that filtering and scoring need.
        /// </summary>
        private class Previous
        {
            public Guid Id { get; set; }
            public Guid FarmId { get; set; }
            public Guid HarvestYearId { get; set; }
            public GeometryBase Geometry { get; set; }

            public Previous()
            {

            }
        }

        private class PreviousScoreComparer : IComparer<Tuple<Previous, float>>
        {
            /// <summary>
            /// Math.Sign(y - x) puts higher scores first. For example, x at 0.8 and y at 0.5 give
            /// Sign(-0.3) = -1, so x sorts before y. Equal scores fall back to ascending Guid
            /// order.
            /// </summary>
            public int Compare(Tuple<Previous, float> x, Tuple<Previous, float> y)
            {
                int c = Math.Sign(y.Item2 - x.Item2);
                if (c != 0)
                {
                    return c;
                }
                c = Comparer<Guid>.Default.Compare(x.Item1.Id, y.Item1.Id);
                return c;
            }
        }
        #endregion
    }
}
