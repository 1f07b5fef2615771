// Stand-in for the maker's framework class Lanlavik.IC.Core.GeometryRef: a geometry held by a map sheet (the object as the
// sheet holds it, with its id, aspect and label), with its bounding box and its visibility.
using System;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.IC.Core
{
    public class GeometryRef : GeoObject
    {
        public GeometryRef(Guid id, GeometryBase geometry, Guid idAspect, Bounding bounding)
            : base(id, geometry, idAspect)
        {
            _bounding = bounding;
        }

        /// <summary>The object as a sheet holds it.</summary>
        public GeometryRef(GeoObject geoObject)
            : base(geoObject.Id, geoObject.Geometry, geoObject.IdAspect, geoObject.IdLabelStyle, geoObject.LabelVisible, geoObject.Label, geoObject.LabelPosition)
        {
        }

        private readonly Bounding _bounding;

        /// <summary>The box around the geometry (the one given when the reference was made with one).</summary>
        public Bounding Bounding => _bounding ?? Geometry?.Bounding;

        /// <summary>The style the label is drawn in (its id is <see cref="GeoObject.IdLabelStyle"/>); null when none was given.</summary>
        public LabelStyleRef LabelStyle
        {
            get => _labelStyle != null && _labelStyle.Id == IdLabelStyle ? _labelStyle : null;
            set
            {
                _labelStyle = value;
                IdLabelStyle = value?.Id ?? Guid.Empty;
            }
        }

        private LabelStyleRef _labelStyle;

        /// <summary>Whether the geometry is drawn.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>A copy of the object held (its id, geometry, aspect and label).</summary>
        public GeoObject Get() => new GeoObject(Id, Geometry, IdAspect, IdLabelStyle, LabelVisible, Label, LabelPosition);
    }
}
