/*
 * Islet records carry a geometry, its bounding rectangle and a validity flag. IsletIndex stores
 * them in an R-tree keyed by bounding rectangle, so the overlap check can narrow its candidates
 * before testing exact geometry with a sweep-line overlay. Each check returns true for a pass, and
 * T116 and T30 pass an islet flagged invalid without testing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Common;
using System.Xml.Serialization;
using System.Xml.Schema;

using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Common.Collections;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
    public class Islet
    {
        public Guid Id { get; set; }
        public Guid FarmId { get; set; }
        public Guid HarverstYearId { get; set; }
        public GeometryBase Geometry { get; set; }
        public Rectangle2d Bounding { get; set; }
        public bool IsValid { get; set; }
    }

    public class IsletIndex 
    {
        readonly RTree<Islet> _rtree;

        public IsletIndex()
        {
            _rtree = new RTree<Islet>();
        }

        public void Reset(IEnumerable<Islet> items)
        {
            _rtree.Clear();
            foreach (var item in items)
                _rtree.Add(item.Geometry.Bounding.Rect, item);
        }

        public IEnumerable<Islet> Get(Rectangle2d zone)
        {
            return _rtree.Find(zone).Select(item => item.Value);
        }
    }

    public static class IsletRuleCheck 
    {
        public static bool HasSurface(GeometryBase geo)
        {
            return geo.AsCollectionables().Any( g => g is Polygon);
        }

        public static bool GeometryValid(Islet islet)
        {
            return islet.IsValid;
        }
        public static bool T116(Islet islet, IsletIndex index)
        {
            // Fails only when another valid islet of the same farm and harvest year shares a
            // surface with this one. Touching along an edge or at a point gives no polygon and
            // passes. The overlay is rebuilt for each candidate, with this islet added first and
            // the other second.
            if (!islet.IsValid)
                return true;
            var cpg = new SweepLineCpg
            {
                Geometries = new List<GeometryBase>(),
                OgcConformant = false
            };
            // The index matches on bounding boxes only, and item != islet compares references, so
            // only this exact instance is skipped.
            foreach (var item in index.Get(islet.Geometry.Bounding.Rect)
                .Where(item => item != islet && item.FarmId == islet.FarmId && item.HarverstYearId == islet.HarverstYearId))
            {
                if (item.IsValid)
                {
                    cpg.Geometries.Clear();
                    cpg.Geometries.Add(islet.Geometry);
                    cpg.Geometries.Add(item.Geometry);
                    cpg.Prepare();
                    if (HasSurface( cpg.Extract(
                        ts => ts.Count == 2
                        )))
                        return false;
                }
            }
            return true;
        }

        public static bool T30(Islet islet, IEnumerable<Plot> plots)
        {
            if (!islet.IsValid)
                return true;
            double sumPlotsArea = plots.Sum( item => item.Geometry.Area() );
            double isletArea = islet.Geometry.Area();

            // Passes when the plots cover the islet area to within 50. For an islet of 1000, plots
            // summing 950 pass and 940 fail; with no plots the sum is 0.
            return sumPlotsArea >= (isletArea - 50);
        }
    }
}
