// Stand-in for the maker's framework class Lanlavik.Windows.Controls.Navigator (assembly IW.Windows): the bar that moves among
// the records of a screen, with the buttons it shows (every one unless a screen takes some away) and the grid whose records
// it moves among.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class Navigator : ItemsControl
    {
        private const NavigatorButtons AllButtons = NavigatorButtons.MoveFirst | NavigatorButtons.MoveBack | NavigatorButtons.MoveForward
            | NavigatorButtons.Add | NavigatorButtons.Insert | NavigatorButtons.Duplicate | NavigatorButtons.Modify | NavigatorButtons.Delete
            | NavigatorButtons.DeleteAll | NavigatorButtons.Deactivate | NavigatorButtons.Undo | NavigatorButtons.Refresh
            | NavigatorButtons.RefreshLastSave | NavigatorButtons.Clear | NavigatorButtons.Print | NavigatorButtons.View
            | NavigatorButtons.ViewCustom | NavigatorButtons.Tools | NavigatorButtons.Contextual | NavigatorButtons.SiteInformation
            | NavigatorButtons.WriteXml;

        public static readonly DependencyProperty ButtonsProperty =
            DependencyProperty.Register("Buttons", typeof(NavigatorButtons), typeof(Navigator), new FrameworkPropertyMetadata(AllButtons));

        public static readonly DependencyProperty LinkedDataGridProperty =
            DependencyProperty.Register("LinkedDataGrid", typeof(FrameworkElement), typeof(Navigator), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty NavigateToControlProperty =
            DependencyProperty.Register("NavigateToControl", typeof(FrameworkElement), typeof(Navigator),
                new FrameworkPropertyMetadata(null, (d, e) => ((Navigator)d).LinkedDataGrid = (FrameworkElement)e.NewValue));

        public static readonly DependencyProperty SelectedElementBackgroundProperty =
            DependencyProperty.Register("SelectedElementBackground", typeof(System.Windows.Media.Brush), typeof(Navigator), new FrameworkPropertyMetadata(null));

        /// <summary>The buttons shown.</summary>
        public NavigatorButtons Buttons
        {
            get { return (NavigatorButtons)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        /// <summary>The grid (or items control) whose records the navigator moves among; null: those of its data context.</summary>
        public FrameworkElement LinkedDataGrid
        {
            get { return (FrameworkElement)GetValue(LinkedDataGridProperty); }
            set { SetValue(LinkedDataGridProperty, value); }
        }

        /// <summary>The control whose records the navigator moves among (the same as LinkedDataGrid, under the name some pages give it).</summary>
        public FrameworkElement NavigateToControl
        {
            get { return (FrameworkElement)GetValue(NavigateToControlProperty); }
            set { SetValue(NavigateToControlProperty, value); }
        }

        /// <summary>The background of the record the navigator shows as selected.</summary>
        public System.Windows.Media.Brush SelectedElementBackground
        {
            get { return (System.Windows.Media.Brush)GetValue(SelectedElementBackgroundProperty); }
            set { SetValue(SelectedElementBackgroundProperty, value); }
        }
    }
}
