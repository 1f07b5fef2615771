// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarButtonAction (assembly IW.Windows): a button of the ribbon tool bar, with its
// label and icon.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarButtonAction : Button
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ToolBarButtonAction), new FrameworkPropertyMetadata(null, (d, e) => ((ToolBarButtonAction)d).Content = e.NewValue));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(object), typeof(ToolBarButtonAction), new FrameworkPropertyMetadata(null));

        /// <summary>The label of the button (its content).</summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
}
