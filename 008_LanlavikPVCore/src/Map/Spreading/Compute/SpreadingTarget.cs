/*
 * Describes one plot to spread on: its id, map object, geometry, farm, spreading ability and
 * surface, which alone stays settable after construction.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map.Spreading;
using System;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    /// <summary>
    /// Results keys its dictionary by this class, which keeps reference equality.
    /// </summary>
    public class SpreadingTarget
    {
        public Guid Id { get; private set; }
        public Guid MapObjectId { get; private set; }
        public GeometryBase Geometry { get; private set; }
        public decimal Surface { get; set; }
        public Guid FarmId { get; private set; }

        public SpreadingAbilities Ability { get; private set; }
        public SpreadingTarget(Guid id, GeometryBase geo, decimal surface, Guid farmId,Guid mapObjectId, SpreadingAbilities ability)
        {
            Id = id;
            Geometry = geo;
            Surface = surface;
            FarmId = farmId;
            MapObjectId = mapObjectId;
            Ability = ability;
        }
    }
}
