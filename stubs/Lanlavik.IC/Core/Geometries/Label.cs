// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Label: the label of a map object (or of a tool's
// drawing), its text and how it is aligned.
using System.Drawing;

namespace Lanlavik.IC.Core.Geometries
{
    public class Label
    {
        public Label()
            : this(string.Empty)
        {
        }

        public Label(string text)
            : this(text, StringAlignment.Near)
        {
        }

        public Label(string text, StringAlignment alignment)
        {
            Text = text;
            Alignment = alignment;
        }

        public string Text { get; set; }

        public StringAlignment Alignment { get; set; }

        /// <summary>A copy of the label.</summary>
        public object Clone() => MemberwiseClone();
    }
}
