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

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
