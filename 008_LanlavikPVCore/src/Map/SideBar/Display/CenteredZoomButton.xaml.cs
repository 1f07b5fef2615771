/*
 * Defines a control whose content comes from its paired XAML markup, which the constructor loads.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Display
{
    /// <summary>
    /// Logique d'interaction pour CenteredZoomButton.xaml
    /// </summary>
    public partial class CenteredZoomButton : UIControl
    {
        public CenteredZoomButton()
        {
            // Loads the XAML layout, so named elements exist only after this call.
            InitializeComponent();
        }

    }
}
