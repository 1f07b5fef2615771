// Stand-in for the maker's framework renderers of Lanlavik.IC.Core.UI (assembly IC.Core.UI): the renderers a map control
// may draw with (OpenGL 2, in hardware or in software), the default one and the one it falls back on. Nothing is drawn
// here: the control keeps the choice.
namespace Lanlavik.IC.Core.UI
{
    public enum RenderingType
    {
        HARDWARE,
        SOFTWARE,
        // The names the plot and map screens give them.
        Hardware = HARDWARE,
        Software = SOFTWARE
    }

    /// <summary>Makes the renderers of a control.</summary>
    public abstract class ControlRendererFactory
    {
    }

    /// <summary>Makes the OpenGL 2 renderers of a control, in hardware or in software.</summary>
    public class ControlRendererGl2Factory : ControlRendererFactory
    {
        public ControlRendererGl2Factory(RenderingType renderingType)
        {
            RenderingType = renderingType;
        }

        public RenderingType RenderingType { get; }
    }

    /// <summary>The renderers of a control: the default one and the fallback, changed between BeginUpdate and EndUpdate.</summary>
    public class RendererCollection
    {
        public ControlRendererFactory Default { get; private set; }

        public ControlRendererGl2Factory Fallback { get; private set; }

        public bool IsUpdating { get; private set; }

        public void BeginUpdate() => IsUpdating = true;

        public void SetDefault(ControlRendererFactory factory) => Default = factory;

        public void SetFallback(ControlRendererGl2Factory factory) => Fallback = factory;

        public void EndUpdate() => IsUpdating = false;
    }
}
