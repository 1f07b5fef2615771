// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.NeighborAbsorbtion: shares one geometry
// of a list (the one named to Prepare) out among the others, its neighbours. Each part of it (a polygon of it) goes, pass
// after pass, to the neighbours it touches: a part touching one neighbour only goes to it, a small part to the neighbour
// it shares the longest border with, a part touching several is split among them (each of its points to the nearest of
// them), and what is left goes to the neighbour it shares the longest border with (to the nearest geometry when it
// touches none). The geometries of the list are replaced by their unions with the parts they absorbed; the one shared out
// is left with what no pass gave away.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Densify;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Triangulate;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class NeighborAbsorbtion
    {
        private int _index = -1;
        private List<Part> _parts = new List<Part>();

        /// <summary>The geometries: the one shared out (named to Prepare) and the neighbours absorbing it.</summary>
        public List<GeometryBase> Geometries { get; } = new List<GeometryBase>();

        /// <summary>The distance within which a part and a geometry are taken to touch, in the units of the geometries.</summary>
        public double Tolerance { get; set; } = 0.0001;

        /// <summary>A part is small when its area is below this share of the area of the neighbour it shares the longest border
        /// with.</summary>
        public double SmallPartRatio { get; set; } = 0.05;

        private class Part
        {
            public Geometry Geometry;

            /// <summary>The length of border the part shares with each neighbour touching it, by index.</summary>
            public Dictionary<int, double> Borders;
        }

        /// <summary>Cuts the geometry at that index in its parts and finds the neighbours each touches.</summary>
        public void Prepare(int index)
        {
            _index = index;
            _parts = new List<Part>();
            Geometry shared = Geometries[index]?.Geometry;
            if (shared == null || shared.IsEmpty)
                return;
            for (int i = 0; i < shared.NumGeometries; i++)
            {
                Geometry part = shared.GetGeometryN(i);
                if (part is IPolygonal && !part.IsEmpty && part.Area > 0d)
                    _parts.Add(new Part { Geometry = part, Borders = Borders(part) });
            }
        }

        /// <summary>Whether the geometry at that index touches a part still to share out.</summary>
        public bool CanAbsorb(int index) => _parts.Any(part => part.Borders.ContainsKey(index));

        /// <summary>Gives each part touching one neighbour only to it.</summary>
        public void AbsorbUniqueNeighbor()
        {
            foreach (Part part in _parts.Where(part => part.Borders.Count == 1).ToList())
                Give(part, part.Borders.Keys.First());
        }

        /// <summary>Gives each small part to the neighbour it shares the longest border with.</summary>
        public void AbsorbSmallParts()
        {
            foreach (Part part in _parts.Where(part => part.Borders.Count != 0).ToList())
            {
                int neighbour = LongestBorder(part);
                Geometry neighbourGeometry = Geometries[neighbour]?.Geometry;
                if (neighbourGeometry != null && part.Geometry.Area < SmallPartRatio * neighbourGeometry.Area)
                    Give(part, neighbour);
            }
        }

        /// <summary>Splits each part touching several neighbours among them: each point of it goes to the nearest.</summary>
        public void AbsorbSplit()
        {
            foreach (Part part in _parts.Where(part => part.Borders.Count > 1).ToList())
            {
                Dictionary<int, Geometry> pieces = Split(part);
                if (pieces == null)
                    continue;
                _parts.Remove(part);
                foreach (KeyValuePair<int, Geometry> piece in pieces)
                    Absorb(piece.Key, piece.Value);
            }
            UpdateShared();
        }

        /// <summary>Gives every part left to the neighbour it shares the longest border with, or to the nearest geometry.</summary>
        public void AbsorbAll()
        {
            foreach (Part part in _parts.ToList())
            {
                int neighbour = part.Borders.Count != 0 ? LongestBorder(part) : Nearest(part.Geometry);
                if (neighbour >= 0)
                    Give(part, neighbour);
            }
        }

        private Dictionary<int, double> Borders(Geometry part)
        {
            var borders = new Dictionary<int, double>();
            Geometry boundary = part.Boundary;
            for (int i = 0; i < Geometries.Count; i++)
            {
                Geometry other = Geometries[i]?.Geometry;
                if (i == _index || other == null || other.IsEmpty || !other.EnvelopeInternal.Intersects(ExpandedEnvelope(part)))
                    continue;
                double length = boundary.Intersection(other.Buffer(Tolerance)).Length;
                if (length > Tolerance)
                    borders[i] = length;
            }
            return borders;
        }

        private Envelope ExpandedEnvelope(Geometry geometry)
        {
            var envelope = new Envelope(geometry.EnvelopeInternal);
            envelope.ExpandBy(Tolerance);
            return envelope;
        }

        private static int LongestBorder(Part part) => part.Borders.OrderByDescending(border => border.Value).ThenBy(border => border.Key).First().Key;

        private int Nearest(Geometry part)
        {
            int nearest = -1;
            double best = double.MaxValue;
            for (int i = 0; i < Geometries.Count; i++)
            {
                Geometry other = Geometries[i]?.Geometry;
                if (i == _index || other == null || other.IsEmpty)
                    continue;
                double distance = part.Distance(other);
                if (distance < best)
                {
                    best = distance;
                    nearest = i;
                }
            }
            return nearest;
        }

        /// <summary>The part cut by the Voronoi cells of points laid along the borders of its neighbours (null when it cannot be
        /// cut): the pieces by neighbour.</summary>
        private Dictionary<int, Geometry> Split(Part part)
        {
            double spacing = System.Math.Max(System.Math.Sqrt(part.Geometry.Area) / 20d, Tolerance * 10d);
            var owners = new Dictionary<Coordinate, int>();
            Geometry around = part.Geometry.Buffer(spacing);
            foreach (int neighbour in part.Borders.Keys)
            {
                Geometry border = Geometries[neighbour].Geometry.Boundary.Intersection(around);
                foreach (Coordinate coordinate in Densifier.Densify(border, spacing).Coordinates)
                {
                    var site = new Coordinate(coordinate.X, coordinate.Y);
                    if (!owners.ContainsKey(site))
                        owners[site] = neighbour;
                }
            }
            if (owners.Values.Distinct().Count() < 2)
                return null;
            var builder = new VoronoiDiagramBuilder();
            builder.SetSites(owners.Keys.ToList());
            var envelope = new Envelope(part.Geometry.EnvelopeInternal);
            envelope.ExpandBy(spacing * 2d);
            builder.ClipEnvelope = envelope;
            GeometryCollection cells = builder.GetDiagram(part.Geometry.Factory);
            var byNeighbour = new Dictionary<int, List<Geometry>>();
            for (int i = 0; i < cells.NumGeometries; i++)
            {
                Geometry cell = cells.GetGeometryN(i);
                if (!(cell.UserData is Coordinate site) || !owners.TryGetValue(new Coordinate(site.X, site.Y), out int neighbour))
                    continue;
                if (!byNeighbour.TryGetValue(neighbour, out List<Geometry> list))
                    byNeighbour[neighbour] = list = new List<Geometry>();
                list.Add(cell);
            }
            var pieces = new Dictionary<int, Geometry>();
            foreach (KeyValuePair<int, List<Geometry>> cellsOfNeighbour in byNeighbour)
            {
                Geometry piece = part.Geometry.Intersection(UnaryUnionOp.Union(cellsOfNeighbour.Value));
                if (!piece.IsEmpty && piece.Area > 0d)
                    pieces[cellsOfNeighbour.Key] = piece;
            }
            return pieces.Count == 0 ? null : pieces;
        }

        private void Give(Part part, int neighbour)
        {
            _parts.Remove(part);
            Absorb(neighbour, part.Geometry);
            UpdateShared();
        }

        private void Absorb(int neighbour, Geometry piece)
        {
            GeometryBase absorber = Geometries[neighbour];
            string srsId = absorber?.SrsId ?? Geometries[_index]?.SrsId;
            Geometry united = absorber?.Geometry == null || absorber.Geometry.IsEmpty ? piece.Copy() : absorber.Geometry.Union(piece);
            Geometries[neighbour] = GeometryBase.FromGeometry(united, srsId);
        }

        /// <summary>The geometry shared out holds what is left to give.</summary>
        private void UpdateShared()
        {
            GeometryBase shared = Geometries[_index];
            GeometryFactory factory = shared?.Geometry?.Factory ?? new GeometryFactory();
            Geometry left = _parts.Count == 0 ? factory.CreateMultiPolygon() : UnaryUnionOp.Union(_parts.Select(part => part.Geometry).ToList());
            Geometries[_index] = GeometryBase.FromGeometry(left, shared?.SrsId);
        }
    }
}
