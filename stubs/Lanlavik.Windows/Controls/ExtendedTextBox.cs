// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTextBox (assembly IW.Windows): the framework's text box.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTextBox : TextBox
    {
        /// <summary>Whether a number typed may hold no more integer digits than the field's format gives.</summary>
        public bool FixedInteger { get; set; }

        /// <summary>Whether a number typed may hold no more decimal digits than the field's format gives.</summary>
        public bool FixedDecimal { get; set; }
    }
}
