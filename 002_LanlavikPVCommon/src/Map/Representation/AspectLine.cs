using System;
using System.Drawing;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>Line part of an aspect (PV.LineAspect): an inside line over an outside (background) one.</summary>
    public class AspectLine
    {
        public AspectLine()
        {
        }

        /// <summary>A copy of another line's style (pen, colours, width), for the aspect of this id.</summary>
        public AspectLine(AspectLine source, Guid id)
        {
            Id = id;
            PenId = source.PenId;
            LineStyle = source.LineStyle;
            LineColor = source.LineColor;
            BackgroundColor = source.BackgroundColor;
            LineWidth = source.LineWidth;
        }

        /// <summary>Id of the aspect it belongs to.</summary>
        public Guid Id { get; set; }

        /// <summary>Id of its pen row.</summary>
        public Guid PenId { get; set; }

        public PVLineStyle LineStyle { get; set; }

        /// <summary>Color of the inside line.</summary>
        public Color LineColor { get; set; }

        /// <summary>Color of the outside line.</summary>
        public Color BackgroundColor { get; set; }

        public double LineWidth { get; set; }
    }
}
