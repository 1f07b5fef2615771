// Stand-in for the maker's framework class Lanlavik.IC.Core.LabelAspectRendererAttribs: what the label renderer draws
// the labels of a label style with (the style's Tag): the font, its size in points and on the map in millimetres, its
// colour and weight, the background colour and the opacity.
using System.Drawing;

namespace Lanlavik.IC.Core
{
    public class LabelAspectRendererAttribs
    {
        public string FontName { get; set; } = "Arial";

        /// <summary>Size of the font, in points.</summary>
        public float FontSize { get; set; } = 8f;

        /// <summary>Size of the font on the map, in millimetres.</summary>
        public double FontSizeMm { get; set; }

        public Color FontColor { get; set; } = Color.Black;

        public bool IsBold { get; set; }

        public Color BackColor { get; set; } = Color.Transparent;

        /// <summary>Opacity of the label, 0 (not seen) to 1 (opaque).</summary>
        public double Opacity { get; set; } = 1d;

        /// <summary>A copy that can be changed without changing this one.</summary>
        public LabelAspectRendererAttribs Clone() => (LabelAspectRendererAttribs)MemberwiseClone();
    }
}
