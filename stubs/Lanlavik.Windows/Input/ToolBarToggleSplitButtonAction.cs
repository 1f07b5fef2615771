// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarToggleSplitButtonAction (assembly IW.Windows): a split button of the ribbon that
// stays pressed while what it turns on is on.
using System.Windows;

namespace Lanlavik.Windows.Input
{
    public class ToolBarToggleSplitButtonAction : ToolBarSplitButtonAction
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToolBarToggleSplitButtonAction), new FrameworkPropertyMetadata(false));

        /// <summary>Whether the button is pressed.</summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }
}
