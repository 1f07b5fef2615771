/*
 * Works out, for each spreading target and each handled surface kind, how much of the target's
 * surface remains spreadable. It subtracts the area of the target covered by same-farm SNA parts
 * or by that kind's excluded areas, and floors the result at zero. One computer and its overlay
 * engine are reused for every target.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class SpreadingSurfaceComputer
    {
        private readonly SweepLineCpg _cpg;

        /// <summary>
        /// SurfaceKind traités par calculs des surfaces d'épandage
        /// </summary>
        public List<SurfaceKind> HandledSurfaceKinds { get; set; }
        public Snas Snas { get; set; }
        public Results Results { get; set; }

        public SpreadingSurfaceComputer()
        {
            _cpg = new SweepLineCpg
            {
                OgcConformant = false
            };
        }

        /// <summary>
        /// Results.Get may return null, and ComputeNonSpreadableArea treats that as no excluded
        /// areas. SNAs are first filtered by the target's bounding rectangle, then by farm, then
        /// split into their parts.
        /// </summary>
        public SpreadingTargetCalculatedSurfaces Execute(SpreadingTarget st)
        {
            var st_spreadingSurfaces = new SpreadingTargetCalculatedSurfaces();
            st_spreadingSurfaces.SpreadingTarget = st;
            var result = Results.Get(st);

            List<CollectionableGeometryBase> snas;

            if (Snas != null)
            {
                snas = Snas.Find(st.Geometry.Bounding.Rect).Where(item => item.FarmId == st.FarmId)
                                                           .SelectMany(item => item.Geometry.AsCollectionables())
                                                           .ToList();
            }
            else
            {
                snas = new List<CollectionableGeometryBase>();
            }
            foreach (var surfaceKind in HandledSurfaceKinds)
            {
                var surface = new SurfaceKindCalculatedSurface();
                surface.SurfaceKind = surfaceKind;
                var nonSpreadableArea = ComputeNonSpreadableArea(st, result, snas, surfaceKind);
                // For example, a target surface of 12 with 3 units covered yields 9. With 15
                // covered, Max returns 0 instead of a negative value.
                surface.SpreadingSurface = System.Math.Max(0m, st.Surface - (decimal)nonSpreadableArea);

                st_spreadingSurfaces.SurfaceKinds.Add(surface);
            }
            return st_spreadingSurfaces;
        }

        /// <summary>
        /// There are three cases. With nothing to subtract it returns 0. With only excluded areas
        /// it sums their areas directly, without an overlay. Otherwise it overlays the target with
        /// every SNA part and excluded area.
        /// </summary>
        private double ComputeNonSpreadableArea(SpreadingTarget st, Result result, List<CollectionableGeometryBase> snas, SurfaceKind surfaceKind)
        {
            var hasSnas = snas.Count != 0;
            var containsSurfaceKind = result != null && result.ExcludedAreas.Contains(surfaceKind);
            if (!containsSurfaceKind && !hasSnas)
            {
                return 0;
            }
            if (!hasSnas && containsSurfaceKind)
            {
                return result.ExcludedAreas.Values(surfaceKind).Sum(item => item.Geometry.Area());
            }

            var geos = new List<GeometryBase>();
            geos.Add(st.Geometry.Clone());
            if (hasSnas)
            {
                geos.AddRange(snas.Select(item => item.Clone()));
            }
            if (containsSurfaceKind)
            {
                var excludedAreas = result.ExcludedAreas.Values(surfaceKind);
                geos.AddRange(excludedAreas.Select(item => item.Geometry.Clone()));
            }
            Lanlavik.IC.Core.Geometries.Operations.SnapAndNode.Run(geos, 0.001);
            _cpg.Geometries = geos;
            _cpg.Prepare();
            // The target sits at index 0, so faces that contain index 0 and at least one other
            // input are the covered part of the target. Each face counts once, so overlaps between
            // SNAs and excluded areas are not subtracted twice.
            var r = _cpg.Extract(item => item.Contains(0) && item.Count > 1).Area();
            return r;
        }

        /// <summary>
        /// Appends one entry to surfaces per target, in the order of targets.
        /// </summary>
        public static Progressable Compute(IList<SpreadingTarget> targets, Results results, List<SurfaceKind> handledSpeKinds, Snas snas, ICollection<SpreadingTargetCalculatedSurfaces> surfaces)
        {
            var computer = new Lanlavik.PV.Core.Map.Spreading.Compute.SpreadingSurfaceComputer();
            computer.Results = results;
            computer.HandledSurfaceKinds = handledSpeKinds;
            computer.Snas = snas;
            var r = Progressable.ForEach(
                    targets,
                    target =>
                    {
                        surfaces.Add(computer.Execute(target));
                    }
            );

            return r;
        }
    }
}
