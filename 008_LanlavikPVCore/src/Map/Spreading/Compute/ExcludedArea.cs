/*
 * Holds one excluded area: a polygon with a generated id, the surface kind it applies to, and the
 * set of exclusion zones that overlap it.
 */
using Lanlavik.IC.Core.Geometries;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class ExcludedArea
    {
        public Guid Id { get; private set; }
        public GeometryBase Geometry { get; set; }
        public SurfaceKind SurfaceKind { get; private set; }
        public HashSet<IExclusionZone> Zones { get; private set; }

        /// <summary>
        /// Keeps the given set itself rather than a copy, so later changes to that set show through
        /// Zones.
        /// </summary>
        public ExcludedArea(Guid id, GeometryBase geometry, SurfaceKind surfaceKind, HashSet<IExclusionZone> zones)
        {
            Id = id;
            Geometry = geometry;
            this.SurfaceKind = surfaceKind;
            this.Zones = zones;
        }

        /// <summary>
        /// Starts from an empty set and adds each zone, so the area gets its own set and duplicate
        /// zones collapse into one entry.
        /// </summary>
        public ExcludedArea(Guid id, GeometryBase geometry, SurfaceKind surfaceKind, IEnumerable<IExclusionZone> zones)
            : this(id, geometry, surfaceKind, new HashSet<IExclusionZone>())
        {
            foreach (var item in zones)
            {
                this.Zones.Add(item);
            }
        }
    }
}
