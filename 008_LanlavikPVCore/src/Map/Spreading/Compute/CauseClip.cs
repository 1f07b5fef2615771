/*
 * Clips geometries against the Zone surface as a visitor: after g.Accept(this), Result holds
 * either the clipped geometry or, for shapes it does not handle, the input itself. Lines and
 * multi-lines go through the line-surface cutter and keep the pieces not outside the zone.
 * Polygons and multi-polygons go through the sweep-line object, and multi-geometries are clipped
 * child by child. Each clip first runs the snapper and noder over two clones held in one list, and
 * skips all work when bounding rectangles do not meet. Zone must be set before any line or polygon
 * is visited.
 */
using System.Collections.Generic;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class CauseClip : GeometryBaseVisitor
    {
        public GeometryBase Result { get; set; }
        public GeometryBase Zone { get; set; }
        private readonly Noder _noder;
        private readonly Snapper _snapper;
        private readonly SweepLineCpg _cpg;
        private readonly LineSurfaceCutter _lineSrfCut;
        private readonly List<GeometryBase> _geometries;

        public bool ClipLine { get; set; }
        public bool ClipPolygon { get; set; }

        public CauseClip()
        {
            ClipLine = true;
            ClipPolygon = true;
            _noder = new Noder();
            _snapper = new Snapper();
            _snapper.Tolerance = 0.0001;
            _cpg = new SweepLineCpg();
            _cpg.OgcConformant = true;
            _geometries = new List<GeometryBase>();
            // The same list object is assigned to all three helpers, so each clip only clears and
            // refills _geometries before running them.
            _snapper.Geometries = _geometries;
            _noder.Geometries = _geometries;
            _cpg.Geometries = _geometries;
            _lineSrfCut = new LineSurfaceCutter();
            _lineSrfCut.WindingRule = WindingRules.Even;
        }

        /// <summary>
        /// Curved shapes and the other kinds returned below are never clipped against Zone.
        /// </summary>
        public override void Circle(Circle c)
        {
            Result = c;
        }

        public override void CircleArc(CircleArc c)
        {
            Result = c;
        }

        public override void CircularSector(CircularSector c)
        {
            Result = c;
        }

        public override void CircularSegment(CircularSegment c)
        {
            Result = c;
        }

        public override void Ellipse(Ellipse e)
        {
            Result = e;
        }

        public override void Line(Line l)
        {
            if (!ClipLine || !ShouldClip(l))
            {
                Result = l;
                return;
            }

            // Both inputs are cloned, so neither the caller's line nor the Zone object itself is
            // placed in the list that snapping and noding run on.
            _lineSrfCut.Surface = Zone.Clone();
            _lineSrfCut.Line = l.Clone();
            _geometries.Clear();
            _geometries.Add(_lineSrfCut.Line);
            _geometries.Add(_lineSrfCut.Surface);

            // The order is fixed: snap, then node, and only then prepare the cutter.
            _snapper.Execute();
            _noder.Execute();
            _lineSrfCut.Prepare();
            // Keeps each piece whose position relative to the surface is anything other than
            // Outside.
            Result = _lineSrfCut.Extract(pp => pp != PointPosition.Outside);
        }

        public override void MultiGeometry(MultiGeometry m)
        {
            // A multi-geometry whose overall bounds miss the zone is returned whole; otherwise
            // each child gets its own bounds test and its own ClipLine or ClipPolygon check.
            if (!ShouldClip(m))
            {
                Result = m;
                return;
            }

            var result = new MultiGeometry(m.SrsId);
            foreach (var geo in m.Geometries)
            {
                // Accept overwrites Result, so it has to be read right after each child is
                // visited.
                geo.Accept(this);
                result.Geometries.AddRange(Result.AsCollectionables());
            }

            Result = result;
        }

        public override void MultiLine(MultiLine m)
        {
            // Same cut as Line, applied to the whole multi-line in one pass.
            if (!ClipLine || !ShouldClip(m))
            {
                Result = m;
                return;
            }

            _lineSrfCut.Surface = Zone.Clone();
            _lineSrfCut.Line = m.Clone();
            _geometries.Clear();
            _geometries.Add(_lineSrfCut.Line);
            _geometries.Add(_lineSrfCut.Surface);

            _snapper.Execute();
            _noder.Execute();
            _lineSrfCut.Prepare();
            Result = _lineSrfCut.Extract(pp => pp != PointPosition.Outside);
        }

        public override void MultiPolygon(MultiPolygon m)
        {
            if (!ClipPolygon || !ShouldClip(m))
            {
                Result = m;
                return;
            }

            _geometries.Clear();
            _geometries.Add(m.Clone());
            _geometries.Add(Zone.Clone());

            _snapper.Execute();
            _noder.Execute();
            _cpg.Prepare();
            // Only pieces whose Count is 2 are extracted; the list holds exactly two geometries,
            // the polygon set and the zone.
            Result = _cpg.Extract(ts => ts.Count == 2);
        }

        public override void Parallelogram(Parallelogram p)
        {
            Result = p;
        }

        public override void Point(Point p)
        {
            Result = p;
        }

        public override void Polygon(Polygon p)
        {
            // Same steps as MultiPolygon, applied to one polygon.
            if (!ClipPolygon || !ShouldClip(p))
            {
                Result = p;
                return;
            }

            _geometries.Clear();
            _geometries.Add(p.Clone());
            _geometries.Add(Zone.Clone());

            _snapper.Execute();
            _noder.Execute();
            _cpg.Prepare();
            Result = _cpg.Extract(ts => ts.Count == 2);
        }

        public override void Raster(Raster r)
        {
            Result = r;
        }

        public override void Rectangle(Rectangle r)
        {
            Result = r;
        }

        public override void Square(Square s)
        {
            Result = s;
        }

        public override void Text(Text t)
        {
            Result = t;
        }

        /// <summary>
        /// This is only a test on bounding rectangles: disjoint rectangles mean no clip, but
        /// overlapping rectangles do not prove that the shapes meet. A null Zone throws
        /// NullReferenceException here.
        /// </summary>
        private bool ShouldClip(GeometryBase g)
        {
            if (!Zone.Bounding.Rect.IsIntersecting(g.Bounding.Rect))
            {
                return false;
            }

            return true;
        }
    }
}
