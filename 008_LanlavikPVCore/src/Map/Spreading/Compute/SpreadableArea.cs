/*
 * Pairs a geometry with the SPEKind under which it can be spread.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class SpreadableArea
    {
        public GeometryBase Geometry { get; set; }
        public SPEKind SpeKind { get; private set; }

        public SpreadableArea(GeometryBase geometry, SPEKind speKind)
        {
            Geometry = geometry;
            SpeKind = speKind;
        }
    }

}
