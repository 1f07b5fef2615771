/*
 * Loads the exclusion causes around a set of spreading targets into a spatially indexed
 * collection. Cause pairs an id, a geometry and a business kind. Causes indexes them in an R-tree
 * by bounding rectangle. CausesSetup is a Progressable: its first MoveNext builds the zone around
 * the targets and counts the matching causes, and each call then loads one page from the cause
 * service. It resolves each cause's geometry from the sheet or else from the map service, clips it
 * to the zone, and adds what remains to Causes.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Algorithms;
using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class Cause
    {
        public System.Guid Id { get; private set; }
        public GeometryBase Geometry { get; private set; }
        public ObjectBusinessKind ObjectKind { get; private set; }

        public Cause(Guid id, GeometryBase geo, ObjectBusinessKind objectKind)
        {
            Id = id;
            Geometry = geo;
            this.ObjectKind = objectKind;
        }
    }
    public class Causes
    {
        private readonly RTree<Cause> _causes;

        public int Count
        {
            get { return _causes.Count; }
        }
        public Causes()
            : base()
        {
            _causes = new RTree<Cause>();
        }

        public void Clear()
        {
            _causes.Clear();
        }

        public void Add(Cause cause)
        {
            _causes.Add(cause.Geometry.Bounding.Rect, cause);
        }

        /// <summary>
        /// Matches on bounding rectangles only, so the causes returned are candidates whose real
        /// geometry may still miss the query.
        /// </summary>
        public IEnumerable<Cause> Find(Rectangle2d query)
        {
            return _causes.Find(query).Select(item => item.Value);
        }
    }

    public class CausesSetup : Progressable
    {
        private IReadOnlyDictionary<Guid, ObjectBusinessKind> _objectBusinessKinds;
        private GeometryBase _spreadingTargetsZone;
        private readonly ExclusionCauseFilter _filter;
        private int _expectedCount;

        public Causes Causes { get; private set; }
        public SheetRef Sheet { get; set; }
        public IList<SpreadingTarget> SpreadingTargets { get; set; }
        public Settings Settings { get; set; }

        /// <summary>
        /// Clones the default filter settings so that changes made while paging do not reach the
        /// caller's copy. An expected count of -1 marks that MoveNext has not yet run its
        /// first-call setup.
        /// </summary>
        public CausesSetup(DefaultFilterSettings defaultFilter, Causes causes)
        {
            _expectedCount = -1;
            _filter = new ExclusionCauseFilter();
            _filter.DefaultFilterSettings = defaultFilter.Clone();
            _filter.RespectThreshold = false;
            _filter.LastLoadedId = Guid.Empty;
            this.Causes = causes;
        }

        /// <summary>
        /// Settings and a non-empty SpreadingTargets must be set before the first call; Sheet may
        /// stay null. The first call counts matches with the threshold off, then every call loads a
        /// page with it on. Returning false with Position 1 ends the run when nothing matches or a
        /// page comes back empty.
        /// </summary>
        public override bool MoveNext()
        {
            if (_expectedCount == -1)
            {
                _spreadingTargetsZone = GetSpreadingTargetsZone();

                var frustum = GetFrustum();
                _filter.GeometryBounding = frustum.Bounding;
                _filter.RespectThreshold = false;
                _filter.ObjectBusinessKindIds = Settings.HandledCauseKinds.Select(item => item.Id).ToList();
                // ToDictionary throws on duplicate ids. Any cause whose kind id is missing here
                // makes the lookup at cause creation throw.
                _objectBusinessKinds = Settings.HandledCauseKinds.ToDictionary(item => item.Id);
                var causeCountResult = ServiceModel.ServiceProviderHelper<IInputExclusionCauseService>.Instance.Count(_filter);
                _expectedCount = causeCountResult.Value;
                if (_expectedCount == 0)
                {
                    Position = 1;
                    return false;
                }
            }
            _filter.RespectThreshold = true;
            var causeResult = ServiceModel.ServiceProviderHelper<IInputExclusionCauseService>.Instance.Load(_filter);

            if (causeResult.Value.Count == 0)
            {
                Position = 1;
                return false;
            }

            var causesWithMapObjects = new List<ExclusionCauseMapObject>(causeResult.Value.Count);
            foreach (var item in causeResult.Value)
            {
                var geometry = Sheet?.Get(item.MapObjectId);
                causesWithMapObjects.Add(new ExclusionCauseMapObject(item, geometry != null ? geometry.MakePVMapObject() : null));
            }

            // Geometries that the sheet could not supply are fetched from the map service in one
            // batch call. Those still missing are skipped.
            var mapObjectIds = causesWithMapObjects.Where(item => item.MapObject == null)
                                                   .Select(item => item.Cause.MapObjectId)
                                                   .ToList();
            if (mapObjectIds.Count != 0)
            {
                var mapObjectResult = ServiceModel.ServiceProviderHelper<Core.Map.IMapService>.Instance.LoadDicMapObjects(mapObjectIds);
                foreach (var item in causesWithMapObjects.Where(item => item.MapObject == null))
                {
                    Common.Map.PVMapObject mapObject;
                    mapObjectResult.Value.TryGetValue(item.Cause.MapObjectId, out mapObject);
                    item.MapObject = mapObject;// can be null
                }
            }
            // The clipping keeps each cause only where it falls inside the inflated zone around
            // the targets. A cause whose clip is empty is not added.
            var clipping = new CauseClip();
            clipping.ClipPolygon = false;
            clipping.Zone = _spreadingTargetsZone;

            foreach (var causewith in causesWithMapObjects)
            {
                if (causewith.MapObject == null)
                {
                    continue;
                }
                GeometryBase.FromWKB(causewith.MapObject.Wkb, causewith.MapObject.SrsId).Accept(clipping);
                if (clipping.Result.AsCollectionables().Any())
                {
                    var cause = new Cause(causewith.Cause.Id, clipping.Result, this._objectBusinessKinds[causewith.Cause.ObjectBusinessKindId]);
                    Causes.Add(cause);
                }
            }
            // The cursor moves to the last cause of the page, skipped ones included, so the next
            // Load resumes after the whole page.
            _filter.LastLoadedId = causesWithMapObjects[causesWithMapObjects.Count - 1].Cause.Id;
            // Progress is the count of causes added so far over the expected count, capped at 1.
            // For example, 50 kept out of 200 expected gives 0.25. Clipped-out causes are never
            // counted, so a run can end below 1.
            Position = Math.Min(1, (float)Causes.Count / _expectedCount);
            return true;
        }

        /// <summary>
        /// Inflates each target's bounding rectangle by DistanceMax into a polygon. It snaps and
        /// nodes these rectangles, then merges them with Extract(ts =&gt; true), so overlapping
        /// boxes become one zone.
        /// </summary>
        private GeometryBase GetSpreadingTargetsZone()
        {
            var tmp = new List<GeometryBase>();
            foreach (var item in this.SpreadingTargets)
            {
                var inflatedRect = item.Geometry.Bounding.Rect;
                inflatedRect = inflatedRect.Inflate(this.Settings.DistanceMax);
                var inflated = new Polygon(item.Geometry.SrsId);
                inflated.Points.AddRange(inflatedRect.GetPoints());
                tmp.Add(inflated);
            }
            SnapAndNode.Run(tmp, 0.001);
            var cpg = new SweepLineCpg { Geometries = tmp };
            cpg.Prepare();
            return cpg.Extract(ts => true);
        }
        private PlanarFrustum GetFrustum()
        {
            // Assumes every target shares the first target's SRS, since the zone is projected from
            // that SRS alone.
            var bounding = ToViewSrs(this._spreadingTargetsZone.Bounding.Rect, this.SpreadingTargets.First().Geometry.SrsId);
            var frustum = new PlanarFrustum();
            frustum.Set(true, bounding.BottomLeft, bounding.TopLeft, bounding.TopRight, bounding.BottomRight);
            return frustum;
        }
        /// <summary>
        /// Densifies the rectangle outline before projecting to EPSG:3857. This way the projected
        /// bounding box follows edges that bend under the projection, not just the four corners.
        /// </summary>
        private static Rectangle2d ToViewSrs(Rectangle2d r, string srsId)
        {
            using (var cache = new TransformationCache())
            {
                var p = LineDensifier.Outline(r.GetPoints(), 100000, 1000).ToPoints();
                p = cache.Get(srsId, "EPSG:3857").Forward(p);
                return Rectangle2d.GetBounding(p);
            }
        }
    }
}
