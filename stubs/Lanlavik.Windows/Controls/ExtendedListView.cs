// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedListView (assembly IW.Windows): the framework's list view.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedListView : ListView
    {
    }
}
