// Stand-in for the maker's framework class Lanlavik.IC.Core.GeoObject: a geometry of a map sheet, with its id, the
// aspect it is drawn with and its label (its text, style, visibility and position).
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

        /// <summary>An object whose label is drawn in the label style of that id, when visible, where the position says (null: where the map puts it).</summary>
        public GeoObject(Guid id, GeometryBase geometry, Guid idAspect, Guid idLabelStyle, bool labelVisible, Label label, LabelPosition labelPosition)
            : this(id, geometry, idAspect)
        {
            IdLabelStyle = idLabelStyle;
            LabelVisible = labelVisible;
            Label = label;
            LabelPosition = labelPosition;
        }

        public Guid Id { get; set; }

        public GeometryBase Geometry { get; set; }

        public Guid IdAspect { get; set; }

        /// <summary>The label shown on the object; null when none.</summary>
        public Label Label { get; set; }

        /// <summary>Whether the label is drawn.</summary>
        public bool LabelVisible { get; set; }

        /// <summary>Id of the label style the label is drawn in.</summary>
        public Guid IdLabelStyle { get; set; }

        /// <summary>Where the label is drawn; null when the map places it.</summary>
        public LabelPosition LabelPosition { get; set; }
    }
}
