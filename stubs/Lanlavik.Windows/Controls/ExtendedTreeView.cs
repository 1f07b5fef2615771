// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTreeView (assembly IW.Windows): the framework's tree view.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTreeView : TreeView
    {
    }
}
