// Stand-in for the maker's framework class Lanlavik.Windows.Controls.DisplayDataItemsControl (assembly IW.Windows): the items control showing the rows of a screen's data.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class DisplayDataItemsControl : ItemsControl
    {
    }
}
