/*
 * Holds the per-sheet state of a virtual sheet fed by downloaded features and turns those features
 * into map objects of the engine. Reset comes first: it sets the sheet id, takes the engine's
 * default SRS as target and empties Items. Transform reprojects every geometry to that SRS, and
 * Cleanup snaps, nodes and self-unions polygon geometries. Store then creates one map object per
 * feature, records its GML id and properties in Items and loads the objects into the sheet. The
 * business kind found by geometry type supplies each object's aspect.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Web.Wfs;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.Representation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Loading
{
    public class VirtualSheetSourceContent
    {
        private readonly IAspectProvider _aspects;
        private readonly IImageProvider _images;
        /// <summary>
        /// Keyed by each kind's GeometryType. Lookups use the base type from GetBaseType, so only
        /// kinds keyed by Point, Line or Polygon can be found.
        /// </summary>
        private readonly Dictionary<GeometryType, ObjectBusinessKind> _obks;
        /// <summary>
        /// Maps a map object id to the GML id and properties of the feature it came from. Store
        /// fills it and Reset empties it.
        /// </summary>
        private readonly Dictionary<Guid, ExternalGeometry> _items;

        public string SrsId { get; private set; }

        public PVMapEngine PVMapEngine { get; private set; }

        public Guid SheetId { get; private set; }

        public IReadOnlyDictionary<Guid, ExternalGeometry> Items => _items;

        public IReadOnlyDictionary<GeometryType, ObjectBusinessKind> ObjectBusinessKinds => _obks;

        public VirtualSheetSourceContent(PVMapEngine engine, IAspectProvider aspects, IImageProvider images, IEnumerable<ObjectBusinessKind> obks)
        {
            PVMapEngine = engine;
            _aspects = aspects;
            _images = images;
            // ToDictionary throws if two business kinds share a GeometryType.
            _obks = obks.ToDictionary(item => item.GeometryType);
            _items = new Dictionary<Guid, ExternalGeometry>();
        }

        /// <summary>
        /// Must run before loading a sheet, since Store and GetObjectBusinessKind(Guid) use SheetId
        /// and Transform uses SrsId.
        /// </summary>
        public void Reset(Guid sheetId)
        {
            SheetId = sheetId;
            SrsId = PVMapEngine.ToolManager.General.DefaultMapSrs;
            _items.Clear();
        }

        /// <summary>
        /// Collapses multi and curve variants onto Point, Line or Polygon; for example,
        /// MultiPolygon and CurvePolygon both give Polygon. Any other type gives null and so has no
        /// business kind.
        /// </summary>
        private static GeometryType? GetBaseType(GeometryType type)
        {
            switch (type)
            {
                case GeometryType.Point:
                case GeometryType.MultiPoint:
                    return GeometryType.Point;

                case GeometryType.Line:
                case GeometryType.MultiLine:
                    return GeometryType.Line;

                case GeometryType.Polygon:
                case GeometryType.CurvePolygon:
                case GeometryType.MultiPolygon:
                    return GeometryType.Polygon;

                default:
                    return null;
            }
        }

        public ObjectBusinessKind GetObjectBusinessKind(Guid mapObjectId)
        {
            // Looks the object up in this sheet of the engine. An object not found there gives
            // null.
            var r = PVMapEngine.Content.Map.Sheets.Get(SheetId).Get(mapObjectId);

            if (r == null)
                return null;

            return GetObjectBusinessKind(r.Geometry);
        }

        public ObjectBusinessKind GetObjectBusinessKind(GeometryBase geo)
        {
            var t = GetBaseType(geo.GeometryType);

            if (t == null)
                return null;

            // Returns null both for an unknown base type and when no business kind was supplied
            // for this base type.
            ObjectBusinessKind obk;
            return _obks.TryGetValue(t.Value, out obk) ? obk : null;
        }

        public void Transform(List<Feature> features)
        {
            // One TransformationCache serves every geometry of every feature and is disposed once
            // all of them are transformed to SrsId.
            using (var cache = new TransformationCache())
                foreach (var item in features.SelectMany(item => item.Geometries))
                    item.Value.Transform(SrsId, cache);
        }

        public static void Cleanup(List<Feature> features)
        {
            // 1 - Faire un noding
            // 2 - On passe la geometrie à SweepLineCpg pour union de la geometrie avec elle même

            var noder = new Noder();
            // WfsSheetSource calls Cleanup after Transform, so this tolerance is in units of the
            // map SRS.
            var snapper = new Snapper { Tolerance = 1e-3 };
            var cpg = new SweepLineCpg() { OgcConformant = true, WindingRule = WindingRules.EvenOdd };
            var target = new List<GeometryBase>();

            for (int i = 0; i < features.Count; i++)
            {
                var feature = features[i];

                for (int d = 0; d < feature.Geometries.Count; d++)
                {
                    var geo = feature.Geometries[d].Value;

                    // CurvePolygon, line and point geometries pass through unchanged.
                    if (geo.GeometryType != GeometryType.Polygon &&
                        geo.GeometryType != GeometryType.MultiPolygon)
                        continue;

                    // target is reused and holds a single geometry at a time, so no geometry is
                    // snapped, noded or merged with another, even within one feature.
                    target.Clear();
                    target.Add(geo);

                    // 1 - Faire un noding
                    snapper.Geometries = target;
                    snapper.Execute();

                    noder.Geometries = target;
                    noder.Execute();

                    // 2 - Faire une union
                    cpg.Geometries = target;
                    cpg.Prepare();
                    // The predicate accepts every piece the sweep produces, and the result
                    // replaces the geometry under its original key.
                    var result = cpg.Extract(ts => true);

                    // Affecter la nouvelle geometrie
                    feature.Geometries[d] = new KeyValuePair<string, GeometryBase>(feature.Geometries[d].Key, result);
                }
            }
        }

        public void Store(List<Feature> features, IDictionary<string, Guid> mappedGmlIds)
        {
            var searchVrac = new List<PVMapObject>(features.Count);

            foreach (var feature in features)
            {
                // On stock que la première pour un gml id
                var geo = feature.Geometries[0].Value;
                var pvmo = new PVMapObject();
                pvmo.Id = Guid.NewGuid();
                pvmo.Wkb = geo.ToWKB();
                pvmo.SrsId = geo.SrsId;

                var o = GetObjectBusinessKind(geo);

                if (o != null)
                    pvmo.IdAspect = o.Aspect.Id;

                // Only objects whose aspect id differs from Guid.Empty are kept. The others are
                // not added to mappedGmlIds, Items or the engine.
                if (pvmo.IdAspect != Guid.Empty)
                {
                    // IDictionary.Add throws if mappedGmlIds already holds this GML id.
                    mappedGmlIds.Add(feature.GmlId, pvmo.Id);
                    searchVrac.Add(pvmo);

                    _items.Add(pvmo.Id, new ExternalGeometry(feature.GmlId, feature.Properties));
                }
            }

            // Charger dans la carte
            PVMapEngine.LoadGeometries(SheetId, _aspects, _images, searchVrac);
        }
    }
}
