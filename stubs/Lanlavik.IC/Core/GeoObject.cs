// Stand-in for the maker's framework class Lanlavik.IC.Core.GeoObject: a geometry of a map sheet, with its id, the
// aspect it is drawn with and its label.
using System;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.IC.Core
{
    public class GeoObject
    {
        public GeoObject(Guid id, GeometryBase geometry)
            : this(id, geometry, Guid.Empty)
        {
        }

        public GeoObject(Guid id, GeometryBase geometry, Guid idAspect)
        {
            Id = id;
            Geometry = geometry;
            IdAspect = idAspect;
        }

        public Guid Id { get; set; }

        public GeometryBase Geometry { get; set; }

        public Guid IdAspect { get; set; }

        /// <summary>The label shown on the object; null when none.</summary>
        public GeoLabel Label { get; set; }
    }
}
