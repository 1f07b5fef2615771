/*
 * Labels each requested Alrarix islet by comparing its geometry with the ordinary islets of the
 * same farm and harvest year, returning pairs of its map object id and the aspect id for the
 * chosen comparison kind. The constructor opens a data session and loads the map from kind to
 * aspect id. Extract loads the Alrarix islets, then loads the ordinary islets for their farm and
 * year pairs and indexes them in an R-tree. Each candidate pair is scored with MeasureDifference.
 * On dispose, the session is committed only if the business result reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Collections;
using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class AlrarixComparisonAspectExtractor : Extractor
    {
        #region Fields

        private const double _tolerance = 50;

        private DataAccessSession<SqlDataExceptionHandler<object>> _session;
        private readonly BusinessResult _br;
        /// <summary>
        /// Filled once in the constructor; ToDictionary throws if the loaded rows repeat a kind,
        /// and the lookup in Extract throws if a kind has no row.
        /// </summary>
        private readonly Dictionary<ALRARIXComparisonKind, Guid> _aspectIds;
        private readonly MeasureDifference _measureDiff;

        #endregion Fields

        #region Properties

        public IReadOnlyDictionary<ALRARIXComparisonKind, Guid> AspectIds => _aspectIds;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Passes Guid.Empty to the base Extractor.
        /// </summary>
        public AlrarixComparisonAspectExtractor(Connect connect, BusinessResult br) : base(Guid.Empty)
        {
            _br = br;
            _session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br);
            _measureDiff = new MeasureDifference();
            _aspectIds = ALRARIXComparisonKindAspectDalService.LoadAlrarixComparison(_session.Connection as Connect, _br).ToDictionary(item => item.ALRARIXComparisonKind, item => item.AspectId);
        }

        #endregion Constructors

        #region Methods

        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // The session's work is completed only on success, otherwise it is disposed
                // without completing; _session is cleared even when not disposing.
                if (_br.IsSuccess) _session.Complete();
                _session.Dispose();
            }
            _session = null;
        }

        public sealed override List<KeyValuePair<Guid, Guid>> Extract(IList<Guid> mapObjectIds)
        {
            var alrarixIslets = LoadAlrarixIslet(mapObjectIds);
            // Distinct works here because Tuple compares by value, so each farm and year pair is
            // queried once however many Alrarix islets share it.
            var islets = LoadIslet(alrarixIslets.Select(item => Tuple.Create(item.HarvestYearId, item.FarmId)).Distinct().ToList());
            var rtree = new RTree<Islet>();
            // The tree is keyed by bounding rectangles only, so Find gives coarse candidates that
            // the measure below must confirm.
            rtree.Reset(islets.Select(item => new RTree<Islet>.Item(item.Geometry.Bounding.Rect, item)));
            var res = new List<KeyValuePair<Guid, Guid>>();
            foreach (var alrarix in alrarixIslets)
            {
                // The tree holds islets of every loaded farm and year, so the farm and harvest
                // year filter is required; candidates whose measure is -1 are dropped, so only
                // those with a shared part remain.
                var found = rtree.Find(alrarix.Geometry.Bounding.Rect).Select(item => item.Value).Where(item => item.FarmId == alrarix.FarmId && item.HarvestYearId == alrarix.HarvestYearId).Select(item => Tuple.Create(item, _measureDiff.Execute(alrarix.Geometry, item.Geometry))).Where(item => item.Item2 >= 0).ToList();
                // Stays New when no candidate survives the overlap check.
                var kind = ALRARIXComparisonKind.New;
                if (found.Count != 0)
                {
                    // A difference of at most 50 area units counts as a match. If every
                    // overlapping plot differs by more than that, the registry plot is labelled
                    // Redesigned; otherwise the label is Stable when a matching plot has the same
                    // code, and Split when none does. For example, differences of 120 and 30 keep
                    // only the 30 plot.
                    found.RemoveAll(item => item.Item2 > _tolerance);
                    if (found.Count == 0) kind = ALRARIXComparisonKind.Redesigned;
                    else kind = found.Any(item => item.Item1.Code == alrarix.Code) ? ALRARIXComparisonKind.Stable : ALRARIXComparisonKind.Split;
                }

                // Keyed by the Alrarix map object id; one pair is added per loaded Alrarix islet,
                // not per requested id.
                res.Add(new KeyValuePair<Guid, Guid>(alrarix.MapObjectId, _aspectIds[kind]));
            }

            return res;
        }

        #region Private Member Functions

        /// <summary>
        /// Loads ordinary islets (kind Islet) for the given harvest year and farm pairs, selecting
        /// the same columns as LoadAlrarixIslet so both can share ReadIslet.
        /// </summary>
        private List<Islet> LoadIslet(List<Tuple<Guid, Guid>> harvestYearFarmIds)
        {
            var res = new List<Islet>();
            var builder = new IsletQueryBuilder();
            builder.HarvestYearFarmIds = harvestYearFarmIds;
            builder.Kinds = PVIsletKinds.Islet;
            builder.GeometryFilter = GeometryFilter.Normalized;
            builder.Fields.Add("PV.Islet.MapObjectId", "PV.Islet.Code", "PV.Islet.HarvestYearId", "PV.Islet.FarmId", "PV.MapObject.BellatroWKB", "PV_System.SpatialReferenceSystem.SrsId");
            builder.Build();

            using (var cmd = _session.CreateSqlCommand(builder.Query))
            {
                // Parameters are copied after Build, when the query and its values are fixed.
                builder.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        res.Add(ReadIslet(reader));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Loads Alrarix islets by map object id; ids that match no Alrarix islet simply produce no
        /// row.
        /// </summary>
        private List<Islet> LoadAlrarixIslet(IEnumerable<Guid> mapObjectIds)
        {
            var res = new List<Islet>();
            var builder = new IsletQueryBuilder();
            builder.MapObjectIds = mapObjectIds.ToList();
            builder.Kinds = PVIsletKinds.Alrarix;
            builder.GeometryFilter = GeometryFilter.Normalized;
            builder.Fields.Add("PV.Islet.MapObjectId", "PV.Islet.Code", "PV.Islet.HarvestYearId", "PV.Islet.FarmId", "PV.MapObject.BellatroWKB", "PV_System.SpatialReferenceSystem.SrsId");
            builder.Build();

            using (var cmd = _session.CreateSqlCommand(builder.Query))
            {
                builder.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        res.Add(ReadIslet(reader));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Columns are read by their short names; the geometry is built from the WKB bytes and the
        /// SRS id read as a string.
        /// </summary>
        private static Islet ReadIslet(DataAccessReaderResult r) => new Islet {
            Code = r.GetValue<Int32>("Code"),
            MapObjectId = r.GetValue<Guid>("MapObjectId"),
            HarvestYearId = r.GetValue<Guid>("HarvestYearId"),
            FarmId = r.GetValue<Guid>("FarmId"),
            Geometry = GeometryBase.FromWKB((byte[])r["BellatroWKB"], r.GetStringValue("SrsId"))
        };
        #endregion Private Member Functions
        #endregion Methods

        #region Privated Struct & Class

        private class Islet
        {
            public Guid MapObjectId { get; set; }
            public Int32 Code { get; set; }
            public Guid HarvestYearId { get; set; }
            public Guid FarmId { get; set; }
            public GeometryBase Geometry { get; set; }
        }

        /// <summary>
        /// Snapper, noder and sweep-line builder all share one geometry list, so filling that list
        /// in Execute feeds all three; one instance is reused across calls.
        /// </summary>
        private class MeasureDifference
        {
            private readonly SweepLineCpg _cpg;
            private readonly Noder _noder;
            private readonly Snapper _snapper;
            private readonly List<GeometryBase> _geometries;

            public MeasureDifference()
            {
                _geometries = new List<GeometryBase>();
                _noder = new Noder() { Geometries = _geometries };
                _snapper = new Snapper() { Geometries = _geometries, Tolerance = 0.001 };
                _cpg = new SweepLineCpg() { OgcConformant = false, Geometries = _geometries };
            }

            public double Execute(GeometryBase a, GeometryBase b)
            {
                // The list is cleared first so geometries from the previous pair do not take part.
                _geometries.Clear();
                _geometries.Add(a.Clone());
                _geometries.Add(b.Clone());
                // The order is snap at 0.001, then node, then prepare, each working on the list
                // the previous step left.
                _snapper.Execute();
                _noder.Execute();
                _cpg.Prepare();
                // If no extracted part has a count of 2, -1 is returned, which Extract treats as
                // not found.
                if (!_cpg.Extract(ts => ts.Count == 2).AsCollectionables().Any()) return -1.0;
                // The result is the area of parts with a count of 1; for two shapes of area 100
                // sharing 80, that is 20 + 20 = 40, within the tolerance of 50.
                return _cpg.Extract(ts => ts.Count == 1).Area();
            }
        }

        #endregion Privated Struct & Class
    }
}
