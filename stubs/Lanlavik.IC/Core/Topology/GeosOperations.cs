// Stand-in for the maker's framework operations of Lanlavik.IC.Core.Topology (the GEOS topology operations on map
// geometries): the buffer of a geometry with its end and join styles, and the union of the parts of a geometry, handed
// on to NetTopologySuite.
using Lanlavik.IC.Core.Geometries;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Union;

namespace Lanlavik.IC.Core.Topology
{
    /// <summary>How a buffer ends at the ends of a line.</summary>
    public enum GeosBufCapStyles
    {
        Round = 1,
        Flat = 2,
        Square = 3
    }

    /// <summary>How a buffer turns at the corners of a geometry.</summary>
    public enum GeosBufJoinStyles
    {
        Round = 1,
        Mitre = 2,
        Bevel = 3
    }

    public static class GeosOperations
    {
        /// <summary>The surface within that distance of the geometry (inside it when the distance is negative), its curves
        /// drawn with quadSegs segments a quarter circle, its ends and corners in those styles (a mitre no longer than
        /// mitreLimit times the distance).</summary>
        public static GeometryBase BufferWithStyle(this GeometryBase geometry, double distance, int quadSegs, GeosBufCapStyles capStyle, GeosBufJoinStyles joinStyle, double mitreLimit)
        {
            if (geometry?.Geometry == null)
                return geometry?.Clone();
            var parameters = new BufferParameters
            {
                QuadrantSegments = quadSegs,
                EndCapStyle = capStyle == GeosBufCapStyles.Flat ? NetTopologySuite.Operation.Buffer.EndCapStyle.Flat
                    : capStyle == GeosBufCapStyles.Square ? NetTopologySuite.Operation.Buffer.EndCapStyle.Square
                    : NetTopologySuite.Operation.Buffer.EndCapStyle.Round,
                JoinStyle = joinStyle == GeosBufJoinStyles.Mitre ? NetTopologySuite.Operation.Buffer.JoinStyle.Mitre
                    : joinStyle == GeosBufJoinStyles.Bevel ? NetTopologySuite.Operation.Buffer.JoinStyle.Bevel
                    : NetTopologySuite.Operation.Buffer.JoinStyle.Round,
                MitreLimit = mitreLimit
            };
            return GeometryBase.FromGeometry(BufferOp.Buffer(geometry.Geometry, distance, parameters), geometry.SrsId);
        }

        /// <summary>The union of all the parts of the geometry (overlapping or touching surfaces become one).</summary>
        public static GeometryBase GeosUnaryUnion(this GeometryBase geometry)
        {
            if (geometry?.Geometry == null || geometry.Geometry.IsEmpty)
                return geometry?.Clone();
            return GeometryBase.FromGeometry(UnaryUnionOp.Union(geometry.Geometry), geometry.SrsId);
        }
    }
}
