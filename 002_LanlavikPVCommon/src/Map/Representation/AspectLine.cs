using System;
using System.Drawing;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>Line part of an aspect (PV.LineAspect): an inside line over an outside (background) one.</summary>
    public class AspectLine
    {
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
