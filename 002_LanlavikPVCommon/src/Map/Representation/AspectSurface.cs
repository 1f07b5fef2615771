using System;
using System.Drawing;
using Lanlavik.IC.Core.Representation;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>Surface part of an aspect (PV.SurfaceAspect): a brush (fill and pattern) and a pen (outline).</summary>
    public class AspectSurface
    {
        public AspectSurface()
        {
        }

        /// <summary>A copy of another surface's style (brush, pen, colours), for the aspect of this id.</summary>
        public AspectSurface(AspectSurface source, Guid id)
        {
            Id = id;
            BrushId = source.BrushId;
            PenId = source.PenId;
            BrushPattern = source.BrushPattern;
            FillColor = source.FillColor;
            PatternColor = source.PatternColor;
            LineColor = source.LineColor;
            LineStyle = source.LineStyle;
            LineWidth = source.LineWidth;
        }

        /// <summary>Id of the aspect it belongs to.</summary>
        public Guid Id { get; set; }

        /// <summary>Id of its brush row (PV.Brush).</summary>
        public Guid BrushId { get; set; }

        /// <summary>Id of its pen row (PV.Pen).</summary>
        public Guid PenId { get; set; }

        public BrushPattern BrushPattern { get; set; }

        public Color FillColor { get; set; }

        public Color PatternColor { get; set; }

        public Color LineColor { get; set; }

        public LineStyle LineStyle { get; set; }

        public int LineWidth { get; set; }

        /// <summary>Intra-plot raster drawn with this aspect, if any.</summary>
        public Guid IntraPlotRasterId { get; set; }
    }
}
