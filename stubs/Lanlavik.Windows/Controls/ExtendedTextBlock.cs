// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTextBlock (assembly IW.Windows): the framework's text block.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTextBlock : TextBlock
    {
    }
}
