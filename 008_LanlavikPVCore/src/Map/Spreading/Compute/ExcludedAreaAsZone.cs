/*
 * Holds read-only exclusion-zone data: an area's id, farm, geometry, surface kind and optional bad
 * spreading ability. It also holds, for each cause object kind, a distance of action, with
 * CauseDistance pairing one kind with its nullable distance.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class ExcludedAreaAsZone : IExclusionZone
    {

        public Guid Id { get; private set; }
        public Guid FarmId { get; private set; }

        public GeometryBase Geometry { get; private set; }

        public SurfaceKind SurfaceKind { get; private set; }

        // For each cause, distance of action
        public IEnumerable<CauseDistance> CauseDistances { get; private set; }

        public SpreadingAbilities? BadAbility { get; private set; }


        public ExcludedAreaAsZone(Guid id, Guid farmId, GeometryBase geo, SurfaceKind surfaceKind, List<CauseDistance> causes, SpreadingAbilities? badAbility)
        {
            Id = id;
            FarmId = farmId;
            Geometry = geo;
            // The caller's list is stored by reference, so later changes to that list show through
            // CauseDistances.
            CauseDistances = causes;
            SurfaceKind = surfaceKind;
            BadAbility = badAbility;
        }
    }

    public class CauseDistance
    {
        public ObjectBusinessKind CauseObjectKind { get; private set; }
        /// <summary>
        /// Nullable, so readers must handle a cause kind that has no distance.
        /// </summary>
        public double? Distance { get; private set; }

        public CauseDistance(ObjectBusinessKind causeObjectKind, double? distance)
        {
            CauseObjectKind = causeObjectKind;
            Distance = distance;
        }

    }

}
