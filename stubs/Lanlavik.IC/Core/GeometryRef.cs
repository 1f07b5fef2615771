// Stand-in for the maker's framework class Lanlavik.IC.Core.GeometryRef: a geometry held by a map sheet, with its id,
// its aspect and its bounding box.
using System;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.IC.Core
{
    public class GeometryRef
    {
        public GeometryRef(Guid id, GeometryBase geometry, Guid idAspect, Bounding bounding)
        {
            Id = id;
            Geometry = geometry;
            IdAspect = idAspect;
            Bounding = bounding;
        }

        /// <summary>The object as a sheet holds it.</summary>
        public GeometryRef(GeoObject geoObject)
            : this(geoObject.Id, geoObject.Geometry, geoObject.IdAspect, geoObject.Geometry?.Bounding)
        {
            Label = geoObject.Label;
        }

        public Guid Id { get; }

        public GeometryBase Geometry { get; }

        public Guid IdAspect { get; }

        public Bounding Bounding { get; }

        /// <summary>The label shown on the object; null when none.</summary>
        public Label Label { get; }

        /// <summary>Whether the geometry is drawn.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>A copy of the object held (its id, geometry, aspect and label).</summary>
        public GeoObject Get() => new GeoObject(Id, Geometry, IdAspect) { Label = Label };
    }
}
