// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolGeneral: the general settings of a map engine, the
// spatial reference system the map is shown in (web Mercator unless set) and the one it computes in, the last position of
// the cursor on the drawing surface and the passage between the surface's pixels and the map.
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolGeneral
    {
        private readonly ZoomTool _zoom;
        private readonly System.Drawing.Size _size;

        public ToolGeneral()
            : this(null, System.Drawing.Size.Empty)
        {
        }

        /// <summary>The settings of an engine showing that zoom on a surface of that size.</summary>
        public ToolGeneral(ZoomTool zoom, System.Drawing.Size size)
        {
            _zoom = zoom;
            _size = size;
        }

        public string DefaultMapSrs { get; set; } = "EPSG:3857";

        /// <summary>The system the engine computes in (the map's own unless set).</summary>
        public string InternalSrsId
        {
            get => _internalSrsId ?? DefaultMapSrs;
            private set => _internalSrsId = value;
        }

        private string _internalSrsId;

        /// <summary>Sets the system the engine computes in.</summary>
        public void SetInternalSrsId(string srsId) => InternalSrsId = srsId;

        /// <summary>Whether the general actions on the map (cursor, keys) are taken.</summary>
        public bool Active { get; set; }

        /// <summary>The last position of the cursor on the drawing surface, in pixels from its top left corner.</summary>
        public Point2d CursorPositionDevice { get; set; }

        /// <summary>The point of the map under that pixel of the drawing surface (the pixel itself while nothing is shown).</summary>
        public Point2d DeviceToMap(Point2d device)
        {
            Rectangle2d view = _zoom?.View ?? new Rectangle2d();
            if (_size.Width <= 0 || _size.Height <= 0 || view.Width <= 0 || view.Height <= 0)
                return device;
            return new Point2d(view.Left + device.X * view.Width / _size.Width, view.Top - device.Y * view.Height / _size.Height);
        }

        /// <summary>The pixel of the drawing surface showing that point of the map.</summary>
        public Point2d MapToDevice(Point2d point)
        {
            Rectangle2d view = _zoom?.View ?? new Rectangle2d();
            if (_size.Width <= 0 || _size.Height <= 0 || view.Width <= 0 || view.Height <= 0)
                return point;
            return new Point2d((point.X - view.Left) * _size.Width / view.Width, (view.Top - point.Y) * _size.Height / view.Height);
        }

        /// <summary>The part of the map the surface shows, in the system the engine computes in.</summary>
        public PlanarFrustum FrustumViewport
        {
            get
            {
                Rectangle2d view = _zoom?.View ?? new Rectangle2d();
                var frustum = new PlanarFrustum();
                frustum.Set(true, view.BottomLeft, view.TopLeft, view.TopRight, view.BottomRight);
                return frustum;
            }
        }
    }
}
