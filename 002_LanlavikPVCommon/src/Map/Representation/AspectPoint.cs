using System;
using System.Drawing;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>Point part of an aspect (PV.PointAspect): an image or a colored mark of a size.</summary>
    public class AspectPoint
    {
        public AspectPoint()
        {
        }

        /// <summary>A copy of another point's style (image, colour, size, display), for the aspect of this id.</summary>
        public AspectPoint(AspectPoint source, Guid id)
        {
            Id = id;
            ImageId = source.ImageId;
            Color = source.Color;
            Size = source.Size;
            DisplayMode = source.DisplayMode;
        }

        /// <summary>Id of the aspect it belongs to.</summary>
        public Guid Id { get; set; }

        public Guid ImageId { get; set; }

        public Color Color { get; set; }

        public double Size { get; set; }

        public Aspect2D3D DisplayMode { get; set; }
    }
}
