// Stand-in for the maker's framework class Lanlavik.IC.Core.Representation.AspectOver: the aspect the map draws over the
// selected or hovered geometries (see ToolSelect.SetSelectAspect): how their surfaces, lines and points are drawn.
using System;
using System.Drawing;

namespace Lanlavik.IC.Core.Representation
{
    public class AspectOver
    {
        public SurfaceOver Surface { get; } = new SurfaceOver();

        public LineOver Line { get; } = new LineOver();

        public PointOver Point { get; } = new PointOver();

        /// <summary>How a surface is drawn: its fill, outline, hatching or pattern icon.</summary>
        public class SurfaceOver
        {
            public Color FillColor { get; set; } = Color.Transparent;

            public Color LineColor { get; set; } = Color.Black;

            public double LineWidth { get; set; } = 1;

            public LineStyle LineStyle { get; set; } = LineStyle.Solid;

            public HatchTypes HatchType { get; set; } = HatchTypes.None;

            public Color HatchColor { get; set; } = Color.Black;

            /// <summary>Id of the icon the surface is patterned with; empty for none.</summary>
            public string PatternIconId { get; set; } = string.Empty;
        }

        /// <summary>How a line is drawn: the colours of its front and back strokes, in pixels or in real width, and of its pattern.</summary>
        public class LineOver
        {
            public Color PatternColor { get; set; } = Color.Black;

            public Color PixFrontColor { get; set; } = Color.Black;

            public Color PixBackColor { get; set; } = Color.Transparent;

            public Color RealFrontColor { get; set; } = Color.Black;

            public Color RealBackColor { get; set; } = Color.Transparent;
        }

        /// <summary>How a point is drawn: the colour its icon is blended with, the image filter applied to it.</summary>
        public class PointOver
        {
            public Color IconBlendColor { get; set; } = Color.Transparent;

            /// <summary>Id of the image filter applied to the icon (see ToolIO.UpdateImageFilter); Guid.Empty for none.</summary>
            public Guid IconFilterId { get; set; }
        }
    }
}
