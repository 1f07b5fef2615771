// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Controls.ApplicationControl: the main window's
// content of the client: its ribbon (shown or collapsed) above the screen opened, with the application's commands
// (the settings window, opened on the part the command's parameter names).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.Progiciel.Windows.Controls
{
    public class ApplicationControl : ContentControl
    {
        public static readonly DependencyProperty RibbonVisibilityProperty =
            DependencyProperty.Register("RibbonVisibility", typeof(Visibility), typeof(ApplicationControl), new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>Opens the settings window (on the part the parameter names, if any).</summary>
        public static readonly RoutedUICommand ShowSettingsCommand = new RoutedUICommand("Settings", "ShowSettings", typeof(ApplicationControl));

        /// <summary>Whether the ribbon is shown.</summary>
        public Visibility RibbonVisibility
        {
            get { return (Visibility)GetValue(RibbonVisibilityProperty); }
            set { SetValue(RibbonVisibilityProperty, value); }
        }
    }
}
