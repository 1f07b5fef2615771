/*
 * Plot records are linked to an islet and kept in an R-tree by bounding rectangle, and each plot's
 * geometry is checked against its neighbours and its islet. Every check returns true for a pass.
 * Most checks pass without testing a plot that has no crop id, no islet or an invalid geometry.
 * The geometric checks load the plot and a second geometry into a sweep-line overlay, extract
 * pieces by the set of inputs covering them, and ask whether any piece is a polygon.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;

using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Common.Collections;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    public class Plot
    {
        public Guid Id { get; set; }
        public Guid PacCropId { get; set; }
        public GeometryBase Geometry { get; set; }
        public Islet Islet { get; set; }
        public bool IsValid { get; set; }
    }

    public class PlotIndex
    {
        RTree<Plot> _rtree;

        public PlotIndex()
        {
            _rtree = new RTree<Plot>();
        }

        public void Reset(IEnumerable<Plot> items)
        {
            _rtree.Clear();
            foreach (var item in items)
                _rtree.Add(item.Geometry.Bounding.Rect, item);
        }

        public IEnumerable<Plot> Get(Rectangle2d zone)
        {
            return _rtree.Find(zone).Select(item => item.Value);
        }
    }

    public static class PlotRuleCheck
    {
        public static bool HasSurface(GeometryBase geo)
        {
           return geo.AsCollectionables().Any( g => g is Polygon);
        }

        public static bool GeometryValid(Plot plot)
        {
            return plot.IsValid;
        }

        public static bool IsletGeometryValid(Plot plot)
        {
            // A plot with no islet passes this check; only a linked islet flagged invalid fails
            // it.
            if (plot.Islet == null)
                return true;
            return plot.Islet.IsValid;
        }

        public static bool T117(Plot plot, PlotIndex index)
        {
            if (plot.PacCropId == Guid.Empty)
                return true;
            if (plot.Islet == null)
                return true;
            if (!plot.IsValid)
                return true;

            var cpg = new SweepLineCpg
            {
                Geometries = new List<GeometryBase>(),
                OgcConformant = false
            };

            // Candidates must share the very same Islet instance (a reference comparison) and have
            // boxes the index matches. Each valid candidate with a crop id is overlaid with this
            // plot, and any shared surface fails the plot.
            foreach (var item in index.Get(plot.Geometry.Bounding.Rect).Where(item => item != plot && item.Islet == plot.Islet))
            {
                if (item.IsValid && item.PacCropId != Guid.Empty)
                {
                    cpg.Geometries.Clear();
                    cpg.Geometries.Add(plot.Geometry);
                    cpg.Geometries.Add(item.Geometry);
                    cpg.Prepare();
                    if (HasSurface(cpg.Extract(
                        ts => ts.Count == 2
                        )))
                        return false;
                }
            }

            return true;
        }

        public static bool T22(Plot plot)
        {
            if (plot.PacCropId == Guid.Empty)
                return true;
            var islet = plot.Islet;
            if (islet == null)
                return true;
            if (!plot.IsValid || !islet.IsValid)
                return true;
            // Disjoint bounding boxes pass here, so a plot lying wholly off its islet is not
            // failed by this check.
            if (!plot.Geometry.Bounding.Rect.IsIntersecting(islet.Geometry.Bounding.Rect))
                return true;
            var cpg = new SweepLineCpg
                          {
                              Geometries = new List<GeometryBase>(),
                              OgcConformant = false
                          };
            cpg.Geometries.Add(plot.Geometry);
            cpg.Geometries.Add(islet.Geometry);
            cpg.Prepare();
            // Index 0 is the plot because it was added first. onlyPlot selects pieces covered by
            // the plot alone, and plotAndIslet selects pieces covered by both.
            var onlyPlot = cpg.EmptySet.Add(0);
            var plotAndIslet = cpg.EmptySet.Add(0).Add(1);
            var onlyPlotGeo = cpg.Extract(ts => ts == onlyPlot);
            // Fails only when the plot both overlaps the islet and has at least 25 of area outside
            // it. With a plot of 100, 30 outside fails and 20 outside passes.
            if (HasSurface( onlyPlotGeo )
                && onlyPlotGeo.Area() >= 25
                 && HasSurface(cpg.Extract(ts => ts == plotAndIslet)))
                return false;
            return true;
        }

        public static bool T21(Plot plot)
        {
            if (plot.PacCropId == Guid.Empty)
                return true;
            var islet = plot.Islet;
            if (islet == null)
                return true;
            if (!plot.IsValid || !islet.IsValid)
                return true;
            // Unlike T22, disjoint boxes fail here. Otherwise the plot passes only if it shares
            // some surface with its islet.
            if (!plot.Geometry.Bounding.Rect.IsIntersecting(islet.Geometry.Bounding.Rect))
                return false;
            var cpg = new SweepLineCpg
            {
                Geometries = new List<GeometryBase>(),
                OgcConformant = false
            };
            cpg.Geometries.Add(plot.Geometry);
            cpg.Geometries.Add(islet.Geometry);
            cpg.Prepare();
            return HasSurface ( cpg.Extract(ts => ts.Count == 2 ) );

        }
    }

}
