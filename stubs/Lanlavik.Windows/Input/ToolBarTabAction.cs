// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarTabAction (assembly IW.Windows): a tab of the ribbon tool bar holding its groups,
// with its title.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarTabAction : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToolBarTabAction), new FrameworkPropertyMetadata(null));

        public ToolBarTabAction()
        {
            ItemsSource = Groups;
        }

        /// <summary>The groups of the tab, in order.</summary>
        public ObservableCollection<ToolBarGroupAction> Groups { get; } = new ObservableCollection<ToolBarGroupAction>();

        /// <summary>The title of the tab.</summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
