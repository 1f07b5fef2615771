// Stand-in for the maker's framework class Lanlavik.Windows.Data.Internal.DataTabItem (assembly IW.Windows): the tab item
// of a data form's tab control; the screens name it and use only what WPF's TabItem gives.
using System.Windows.Controls;

namespace Lanlavik.Windows.Data.Internal
{
    public class DataTabItem : TabItem
    {
    }
}
