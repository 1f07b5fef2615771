// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTreeViewDescriptor (assembly IW.Windows): what
// a kind of node of an ExtendedTreeView does with the mouse (a tree names its descriptors in its resources); a node of that
// kind hands its mouse events on to them (Attach).
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTreeViewDescriptor
    {
        public event MouseButtonEventHandler PreviewMouseDown;

        public event MouseButtonEventHandler PreviewMouseLeftButtonDown;

        public event MouseButtonEventHandler PreviewMouseDoubleClick;

        /// <summary>Hands the mouse events of a node of this kind on to the descriptor's handlers.</summary>
        public void Attach(TreeViewItem node)
        {
            node.PreviewMouseDown += (sender, e) => PreviewMouseDown?.Invoke(sender, e);
            node.PreviewMouseLeftButtonDown += (sender, e) => PreviewMouseLeftButtonDown?.Invoke(sender, e);
            node.PreviewMouseDoubleClick += (sender, e) => PreviewMouseDoubleClick?.Invoke(sender, e);
        }
    }
}
