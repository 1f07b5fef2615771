// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarUIControlAction (assembly IW.Windows): a control of the screen hosted in a
// group of the ribbon (a screen's default filter, for one).
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarUIControlAction : ContentControl
    {
        /// <summary>The control hosted.</summary>
        public FrameworkElement Control
        {
            get { return Content as FrameworkElement; }
            set { Content = value; }
        }
    }
}
