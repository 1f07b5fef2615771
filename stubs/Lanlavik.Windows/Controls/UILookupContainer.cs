// Stand-in for the maker's framework class Lanlavik.Windows.Controls.UILookupContainer (assembly IW.Windows): the user control a lookup drops down.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class UILookupContainer : UserControl
    {
    }
}
