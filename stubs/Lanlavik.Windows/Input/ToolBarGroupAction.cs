// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarGroupAction (assembly IW.Windows): a group of actions of the ribbon tool bar:
// its title and icon, and the controls (buttons, menus, hosted controls) it holds, which it shows.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarGroupAction : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToolBarGroupAction), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(object), typeof(ToolBarGroupAction), new FrameworkPropertyMetadata(null));

        public ToolBarGroupAction()
        {
            ItemsSource = Controls;
        }

        /// <summary>The controls of the group, in order.</summary>
        public ObservableCollection<FrameworkElement> Controls { get; } = new ObservableCollection<FrameworkElement>();

        /// <summary>The title of the group.</summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>The icon of the group (shown when the ribbon is too narrow for its controls).</summary>
        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
}
