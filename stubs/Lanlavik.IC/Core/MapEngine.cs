// Stand-in for the maker's framework class Lanlavik.IC.Core.MapEngine: the engine behind a map control, holding the map's
// content (sheets of geometries, selection) and the tool manager that acts on it. It draws nothing: the content is kept
// in memory, as the product's code reads and changes it.
using System;
using System.Drawing;
using Lanlavik.IC.Core.Tools;

namespace Lanlavik.IC.Core
{
    public class MapEngine : IDisposable
    {
        public MapEngine()
            : this(Size.Empty)
        {
        }

        /// <summary>An engine drawing on a surface of that size (its zoom keeps the surface's proportions).</summary>
        public MapEngine(Size size)
        {
            Content = new MapEngineRef();
            ToolManager = new ToolManager(Content, size);
        }

        public MapEngineRef Content { get; }

        /// <summary>The map of the content: its sheets and the active one.</summary>
        public Map Map => Content.Map;

        public ToolManager ToolManager { get; }

        private Size? _viewSize;
        private Rectangle? _viewZone;

        /// <summary>The size of the whole surface the map is drawn on, in pixels (the zoom keeps its proportions).</summary>
        public Size DeviceSize
        {
            get => ToolManager.Zoom.DeviceSize;
            set => ToolManager.Zoom.DeviceSize = value;
        }

        /// <summary>The size of the part of the surface a draw renders (the whole surface unless set).</summary>
        public Size ViewSize
        {
            get => _viewSize ?? DeviceSize;
            set => _viewSize = value;
        }

        /// <summary>The part of the surface a draw renders, in the surface's pixels (the whole surface unless set).</summary>
        public Rectangle ViewZone
        {
            get => _viewZone ?? new Rectangle(Point.Empty, DeviceSize);
            set => _viewZone = value;
        }

        public bool IsDisposed { get; private set; }

        /// <summary>Draws the rasters from the tiles the other engine has read (the stand-in reads no raster ahead and keeps
        /// no tiles: there is nothing to share).</summary>
        public void ShareRasterCache(MapEngine other)
        {
        }

        public void Dispose()
        {
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
