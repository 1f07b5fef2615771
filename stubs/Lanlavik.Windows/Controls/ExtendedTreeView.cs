// Stand-in for the maker's framework class Lanlavik.Windows.Controls.ExtendedTreeView (assembly IW.Windows): the framework's tree view,
// whose nodes can all be expanded or collapsed at once.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class ExtendedTreeView : TreeView
    {
        /// <summary>Expands every node of the tree (the nodes generated so far, and theirs as they open).</summary>
        public void ExpandAllNodes()
        {
            SetExpanded(this, true);
        }

        /// <summary>Collapses every node of the tree.</summary>
        public void CollapseAllNodes()
        {
            SetExpanded(this, false);
        }

        private static void SetExpanded(ItemsControl parent, bool isExpanded)
        {
            foreach (object item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem node)
                {
                    node.IsExpanded = isExpanded;
                    if (isExpanded)
                    {
                        node.UpdateLayout();
                    }
                    SetExpanded(node, isExpanded);
                }
            }
        }
    }
}
