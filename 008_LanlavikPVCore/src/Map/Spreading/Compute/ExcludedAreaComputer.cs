/*
 * For each result, merges its exclusion zones per surface kind, intersects that merge with the
 * spreading target, and keeps each polygon of the overlap as an ExcludedArea tagged with the zones
 * that overlap it. All geometry work goes through one snapper, noder and sweep-line engine that
 * share a single working list, so each operation clears and refills that list before running. The
 * computer also keeps the current group's zones, their merge and their surface kind in fields, so
 * calls must run one at a time and in order. ExcludedAreas groups the results by surface kind.
 */
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Rules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class ExcludedAreaComputer
    {
        private readonly List<IExclusionZone> _currentZones;
        private GeometryBase _currentZonesUnion;
        private SurfaceKind _currentSurfaceKind;


        private readonly Noder _noder;
        private readonly Snapper _snapper;
        private readonly SweepLineCpg _cpg;
        private readonly List<GeometryBase> _geometries;

        #region Init
        /// <summary>
        /// One computer serves every result, so its shared scratch state is reused from one target
        /// to the next.
        /// </summary>
        public static Progressable Compute(Results results)
        {
            var intersector = new ExcludedAreaComputer();
            var result = Progressable.ForEach(() => results.Values.ToList(),
                                              st =>
                                              {
                                                  intersector.Execute(st);
                                              });
            return result;
        }

        public ExcludedAreaComputer()
        {
            _currentZones = new List<IExclusionZone>();

            _noder = new Noder();
            _snapper = new Snapper();
            _snapper.Tolerance = 0.0001;
            _cpg = new SweepLineCpg();
            _geometries = new List<GeometryBase>();

            // The three operators share one list, so filling _geometries once feeds snapping,
            // noding and the overlay.
            _snapper.Geometries = _geometries;
            _noder.Geometries = _geometries;
            _cpg.Geometries = _geometries;
        }
        #endregion

        /// <summary>
        /// Any earlier areas are dropped first. AddRange enumerates the lazy sequence right away,
        /// while _currentZones and _currentSurfaceKind still describe this group; deferring it
        /// would tag areas with a later group's kind and zones.
        /// </summary>
        public void Execute(Result r)
        {
            r.ExcludedAreas.Clear();
            foreach (var group in r.Zones.GroupBy(item => item.SurfaceKind))
            {
                _currentSurfaceKind = group.Key;

                UpdateCurrentZones(group);
                r.ExcludedAreas.AddRange(MakeExcludedAreas(r.SpreadingTarget));
            }
        }

        /// <summary>
        /// Clones each zone geometry so that snapping and noding work on copies. Extract(ts =&gt;
        /// true) keeps every face covered by at least one zone, which gives the union of the group.
        /// </summary>
        private void UpdateCurrentZones(IEnumerable<IExclusionZone> zones)
        {
            _currentZones.Clear();
            foreach (var item in zones)
            {
                _currentZones.Add(item);
            }

            _cpg.OgcConformant = false;
            _geometries.Clear();
            _geometries.AddRange(_currentZones.Select(zone => zone.Geometry.Clone()));
            _snapper.Execute();
            _noder.Execute();
            _cpg.Prepare();
            _currentZonesUnion = _cpg.Extract(ts => true);
        }

        /// <summary>
        /// With OgcConformant on, the overlay keeps only faces covered by both inputs, the zone
        /// union and the target, which is their intersection. With no zones it returns an empty
        /// multipolygon in the target's SRS.
        /// </summary>
        private IEnumerable<ExcludedArea> MakeExcludedAreas(SpreadingTarget st)
        {
            GeometryBase extract;
            if (_currentZones.Count != 0)
            {
                _cpg.OgcConformant = true;
                _geometries.Clear();
                _geometries.Add(_currentZonesUnion.Clone());
                _geometries.Add(st.Geometry.Clone());
                _snapper.Execute();
                _noder.Execute();
                _cpg.Prepare();
                extract = _cpg.Extract(ts => ts.Count == 2);
            }
            else
            {
                extract = new MultiPolygon(st.Geometry.SrsId);
            }

            if (extract is Polygon)
            {
                // A single polygon gets only the current zones that overlap it.
                return MakeExcludedAreas(((Polygon)extract).Yield());
            }

            // Only polygon parts of a collection are kept, so any line or point pieces of the
            // overlap are dropped.
            return MakeExcludedAreas(extract.AsCollectionables().Where(item => item is Polygon).Cast<Polygon>());
        }

        private IEnumerable<ExcludedArea> MakeExcludedAreas(IEnumerable<Polygon> area)
        {
            return area.Select(item => new ExcludedArea(Guid.NewGuid(), item, _currentSurfaceKind, ExtractZones(item)));
        }

        /// <summary>
        /// Checks every zone of the current group against one polygon, each through its own
        /// overlay, so the cost grows with the number of zones times the number of polygons.
        /// </summary>
        private HashSet<IExclusionZone> ExtractZones(Polygon area)
        {
            var set = new HashSet<IExclusionZone>();
            foreach (var item in _currentZones)
            {
                if (AreIntersecting(area, item.Geometry))
                {
                    set.Add(item);
                }
            }
            return set;
        }
        /// <summary>
        /// The bounding-rectangle test rejects far-apart pairs cheaply. Otherwise the two inputs
        /// are overlaid, and only faces covered by both count. A shared polygon is required, so
        /// zones that only touch along an edge or at a point do not count as intersecting.
        /// </summary>
        private bool AreIntersecting(GeometryBase a, GeometryBase b)
        {
            if (!a.Bounding.Rect.IsIntersecting(b.Bounding.Rect))
            {
                return false;
            }
            _cpg.OgcConformant = false;
            _geometries.Clear();
            _geometries.Add(a.Clone());
            _geometries.Add(b.Clone());
            _snapper.Execute();
            _noder.Execute();
            _cpg.Prepare();
            return _cpg.Extract(ts => ts.Count == _geometries.Count).AsCollectionables().Any(g => g is Polygon);
        }
    }

    /// <summary>
    /// Groups excluded areas by surface kind, making a list the first time a kind is added.
    /// </summary>
    public class ExcludedAreas
    {
        private readonly Dictionary<SurfaceKind, List<ExcludedArea>> _items;

        public ExcludedAreas()
        {
            _items = new Dictionary<SurfaceKind, List<ExcludedArea>>();
        }

        public void Clear()
        {
            _items.Clear();
        }
        public void Add(ExcludedArea item)
        {
            List<ExcludedArea> list;
            if (!_items.TryGetValue(item.SurfaceKind, out list))
            {
                list = new List<ExcludedArea>();
                _items.Add(item.SurfaceKind, list);
            }
            list.Add(item);
        }
        public void AddRange(IEnumerable<ExcludedArea> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Despite the name, these are the SurfaceKind keys that hold at least one area.
        /// </summary>
        public IEnumerable<SurfaceKind> SPEKinds
        {
            get { return _items.Keys; }
        }

        /// <summary>
        /// Indexes the dictionary directly, so an unknown kind throws KeyNotFoundException; check
        /// Contains first.
        /// </summary>
        public IEnumerable<ExcludedArea> Values(SurfaceKind kind)
        {
            return _items[kind];
        }

        public IEnumerable<ExcludedArea> Values()
        {
            return _items.Values.SelectMany(item => (item));
        }

        public bool Contains(SurfaceKind surfaceKind)
        {
            return _items.ContainsKey(surfaceKind);
        }
    }
}
