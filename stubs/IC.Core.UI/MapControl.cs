// Stand-in for the maker's framework class Lanlavik.IC.Core.UI.MapControl (assembly IC.Core.UI): the control a map is drawn
// in, at the resolution of the screen it is shown on (Dpi); while it resizes statically the map keeps its scale and
// shows more or less of it. It holds the GIS framework's map engine (Lanlavik.IC) it shows, with its tools, and the
// renderers it draws with, which the map screens set up.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.IC.Core.UI
{
    public class MapControl : Control, IDisposable
    {
        public static readonly DependencyProperty DpiProperty =
            DependencyProperty.Register("Dpi", typeof(float), typeof(MapControl), new PropertyMetadata(96f));

        public static readonly DependencyProperty IsStaticResizingProperty =
            DependencyProperty.Register("IsStaticResizing", typeof(bool), typeof(MapControl), new PropertyMetadata(true));

        /// <summary>Dots per inch the map is drawn at.</summary>
        public float Dpi
        {
            get => (float)GetValue(DpiProperty);
            set => SetValue(DpiProperty, value);
        }

        /// <summary>Whether resizing the control keeps the map's scale (true) or its extent (false).</summary>
        public bool IsStaticResizing
        {
            get => (bool)GetValue(IsStaticResizingProperty);
            set => SetValue(IsStaticResizingProperty, value);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>The map engine the control shows.</summary>
        public MapEngine MapEngine { get; } = new MapEngine();

        public Lanlavik.IC.Core.Tools.ToolManager ToolManager => MapEngine.ToolManager;

        /// <summary>The renderers the control draws with.</summary>
        public RendererCollection Renderers { get; } = new RendererCollection();

        /// <summary>Releases what the map holds; the control draws nothing more.</summary>
        public void Dispose()
        {
            IsDisposed = true;
            Visibility = Visibility.Collapsed;
            MapEngine.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
