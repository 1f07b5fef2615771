// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.SweepLineCpg: the planar graph of the
// surfaces of a list of geometries; each face of it knows the set of the indexes (in the list) of the geometries that
// cover it, and Extract gives the union of the faces whose set passes a test (for two inputs: set {0, 1} is their
// intersection, a count of 1 their symmetric difference, {0} the first less the second).
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common.Collections;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;
using NetTopologySuite.Operation.Union;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class SweepLineCpg
    {
        private readonly List<Tuple<Geometry, TreeSet<int>>> _faces = new List<Tuple<Geometry, TreeSet<int>>>();
        private GeometryFactory _factory = new GeometryFactory();

        public IList<GeometryBase> Geometries { get; set; }

        /// <summary>False: faces are taken as the surfaces they are, without the checks of the OGC model.</summary>
        public bool OgcConformant { get; set; }

        /// <summary>The empty set of indexes, to build the sets compared with.</summary>
        public TreeSet<int> EmptySet => TreeSet<int>.Empty;

        /// <summary>Builds the faces of the current geometries and their covering sets.</summary>
        public void Prepare()
        {
            _faces.Clear();
            List<Geometry> surfaces = Geometries.Select(item => item.Geometry).ToList();
            List<Geometry> lines = surfaces.Where(item => item is IPolygonal && !item.IsEmpty).Select(item => item.Boundary).ToList();
            if (lines.Count == 0)
            {
                return;
            }
            _factory = lines[0].Factory;

            var polygonizer = new Polygonizer();
            polygonizer.Add(UnaryUnionOp.Union(lines));
            foreach (Geometry face in polygonizer.GetPolygons())
            {
                if (face.Area <= 0d)
                {
                    continue;
                }
                NetTopologySuite.Geometries.Point inside = face.InteriorPoint;
                TreeSet<int> cover = EmptySet;
                for (int i = 0; i < surfaces.Count; i++)
                {
                    if (surfaces[i] is IPolygonal && !surfaces[i].IsEmpty && surfaces[i].Covers(inside))
                    {
                        cover = cover.Add(i);
                    }
                }
                _faces.Add(Tuple.Create(face, cover));
            }
        }

        /// <summary>The union of the faces whose covering set passes the test (an empty geometry when none does).</summary>
        public GeometryBase Extract(Func<TreeSet<int>, bool> predicate)
        {
            string srsId = Geometries.Count > 0 ? Geometries[0].SrsId : null;
            List<Geometry> kept = _faces.Where(item => predicate(item.Item2)).Select(item => item.Item1).ToList();
            Geometry result = kept.Count == 0 ? _factory.CreateGeometryCollection() : UnaryUnionOp.Union(kept);
            return result switch
            {
                NetTopologySuite.Geometries.Polygon polygon => new Polygon(polygon, srsId),
                NetTopologySuite.Geometries.MultiPolygon multiPolygon => new MultiPolygon(multiPolygon, srsId),
                _ => new GeometryBase(result, srsId)
            };
        }
    }
}
