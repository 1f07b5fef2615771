// Stand-in for the maker's framework class Lanlavik.IC.Core.MapSpaceGl: the space of a map seen on a surface (its
// viewport) from a position, at a scale and resolution, turned by an angle: FrustumDevice is the part of the map's
// plane the surface shows. The stand-in sees the plane from above (the tilt, AngleX, leaves the part shown as it is).
using System;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Drawing.Maps;

namespace Lanlavik.IC.Core
{
    public class MapSpaceGl
    {
        /// <summary>The tilt of the view, in degrees.</summary>
        public int AngleX { get; set; }

        /// <summary>The turn of the view around its centre, in degrees.</summary>
        public int AngleZ { get; set; }

        /// <summary>The point of the map at the centre of the surface.</summary>
        public Point2d Position { get; set; }

        /// <summary>Metres of the map a metre of the surface shows.</summary>
        public double Scale { get; set; }

        /// <summary>The resolution of the surface, in dots an inch.</summary>
        public double DpiX { get; set; } = 96;

        public Viewport Viewport { get; set; }

        /// <summary>The part of the map's plane the surface shows: its four corners around Position.</summary>
        public PlanarFrustum FrustumDevice
        {
            get
            {
                double metresPerPixel = Scale * 0.0254 / DpiX;
                double halfWidth = Viewport.Size.Width * metresPerPixel / 2, halfHeight = Viewport.Size.Height * metresPerPixel / 2;
                double angle = AngleZ * Math.PI / 180, cos = Math.Cos(angle), sin = Math.Sin(angle);
                Point2d Corner(double dx, double dy) => new Point2d(Position.X + dx * cos - dy * sin, Position.Y + dx * sin + dy * cos);
                var frustum = new PlanarFrustum();
                frustum.Set(true, Corner(-halfWidth, -halfHeight), Corner(halfWidth, -halfHeight), Corner(halfWidth, halfHeight), Corner(-halfWidth, halfHeight));
                return frustum;
            }
        }
    }
}
