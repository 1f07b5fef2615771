/*
 * Assigns exclusion zones to the spreading targets they fall on and records each zone in the
 * Result for that target. Compute wraps a single dispatcher in a Progressable that calls Execute
 * once per target, so all targets share the same zone tree and Results collection. A zone matches
 * a target only when both belong to the same farm and their geometries intersect.
 */
using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    /// <summary>
    /// Intersect a zone with the foreach spreadingtarget. 
    /// </summary>
    public class ZoneDispatcher
    {
        #region Properties

        /// <summary>
        /// The zones to braodcast. 
        /// </summary>
        public RTree<ExcludedAreaAsZone> Zones { get; set; }

        /// <summary>
        /// The used results.
        /// </summary>
        public Results Results { get; set; }

        #endregion Interface

        #region Implementations

        #region Methods

        /// <summary>
        /// Broadcast the zones o the spreadingtarget. 
        /// </summary>
        /// <param name="st"></param>
        public void Execute(SpreadingTarget st)
        {
            // The R-tree query on the target's box narrows the candidates. The farm check and the
            // exact test then drop zones of other farms and zones whose boxes touch without the
            // shapes meeting.
            var intersectedZones = Zones
                .Find(st.Geometry.Bounding.Rect)
                .Select(item => item.Value)
                .Where(item => item.FarmId == st.FarmId && AreIntersecting(st, item))
                .ToList();

            // Targets with no zone get no Result, so Results holds only targets that have zones.
            if (intersectedZones.Count == 0)
            {
                return; // Nothing to process. 
            }

            // An existing Result is reused, so a target dispatched again adds to its zones instead
            // of being replaced.
            var result = Results.Get(st);

            if (result == null)
            {
                result = new Result(st);
                Results.Add(result);
            }

            foreach (var zone in intersectedZones)
            {
                result.Zones.Add(zone);
            }
        }

        #endregion Methods

        #region Factory method

        /// <summary>
        /// Intersect each zones with each spereading targets. 
        /// </summary>
        /// <param name="targets"></param>
        /// <param name="zones"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        public static Progressable Compute(
            IList<SpreadingTarget> targets,
            RTree<ExcludedAreaAsZone> zones,
            Results results)
        {
            var computer = new ZoneDispatcher();
            computer.Zones = zones;
            computer.Results = results;
            // Each target is handled by one Execute call on the shared dispatcher.
            return Progressable.ForEach(targets, (SpreadingTarget st) =>
            {
                computer.Execute(st);
            });
        }

        private static bool AreIntersecting(SpreadingTarget st, IExclusionZone zone)
        {
            return AreIntersecting(st.Geometry, zone.Geometry);
        }

        private static bool AreIntersecting(GeometryBase a, GeometryBase b)
        {
            // Cheap box test first; the exact Intersects runs only when the boxes overlap.
            if (!a.Bounding.Rect.IsIntersecting(b.Bounding.Rect))
            {
                return false;
            }

            return a.Intersects(b);
        }

        #endregion Factory method

        #endregion Implementations
    }
}
