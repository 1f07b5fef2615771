/*
 * Plain data holders: surfaces computed per spreading target and per surface kind, and a surface
 * kind with the object kinds used for its exclusion zones and its excluded areas.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class SpreadingTargetCalculatedSurfaces
    {
        public SpreadingTarget SpreadingTarget { get; set; }
        /// <summary>
        /// Nullable, so a target may carry no total surface.
        /// </summary>
        public decimal? Surface { get; set; }
        public List<SurfaceKindCalculatedSurface> SurfaceKinds { get; private set; }

        public SpreadingTargetCalculatedSurfaces()
        {
            // Created empty here so callers can add entries without a null check.
            SurfaceKinds = new List<SurfaceKindCalculatedSurface>();
        }
    }

    public class SurfaceKindCalculatedSurface
    {
        public SurfaceKind SurfaceKind { get; set; }
        public decimal SpreadingSurface { get; set; }
    }

    public class SurfaceKind
    {
        public Guid Id { get; private set; }
        public int Kind { get; private set; }
        public PV.Common.Map.ObjectKind ExclusionZoneObjectKind { get; set; }
        /// <summary>
        /// ExcludedSPAreaSaver uses this as the key into its ObjectKindIndex.
        /// </summary>
        public PV.Common.Map.ObjectKind ExcludedAreaObjectKind { get; set; }
     
        public SurfaceKind(Guid id, int kind, PV.Common.Map.ObjectKind exclusionZoneObjectKind, PV.Common.Map.ObjectKind excludedAreaObjectKind)
        {
            this.Id = id;
            this.Kind = kind;
            this.ExclusionZoneObjectKind = exclusionZoneObjectKind;
            this.ExcludedAreaObjectKind = excludedAreaObjectKind;
        }
    }
}
