/*
 * Partial UIControl subclass with no logic of its own; its constructor only loads
 * ModifyToolControl.xaml.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.SideBar.Modify
{
    /// <summary>
    /// Logique d'interaction pour ModifyToolControl.xaml
    /// </summary>
    public partial class ModifyToolControl : Lanlavik.Windows.UIControl
    {
        public ModifyToolControl()
        {
            // Builds the visual tree declared in the markup before the constructor returns.
            InitializeComponent();
        }
    }
}
