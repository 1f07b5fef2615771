/*
 * A partial UIControl class like the one above, whose constructor only loads the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.SideBar.Hole
{
    /// <summary>
    /// Logique d'interaction pour DeletingHoleControl.xaml
    /// </summary>
    public partial class DeletingHoleControl : Lanlavik.Windows.UIControl
    {
        public DeletingHoleControl()
        {
            // Generated from the XAML at build time; removing this call leaves the control empty.
            InitializeComponent();
        }       
    }
}
