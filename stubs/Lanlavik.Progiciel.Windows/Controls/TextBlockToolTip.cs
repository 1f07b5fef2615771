// Stand-in for the maker's framework class Lanlavik.Windows.Controls.TextBlockToolTip (assembly IP.Windows): a text block
// showing its whole text as its tool tip (a label cut short still reads in full).
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class TextBlockToolTip : TextBlock
    {
        public TextBlockToolTip()
        {
            SetBinding(ToolTipProperty, new System.Windows.Data.Binding(nameof(Text)) { Source = this });
        }
    }
}
