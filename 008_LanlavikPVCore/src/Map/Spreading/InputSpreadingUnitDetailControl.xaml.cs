/*
 * Code-behind for a XAML-defined control deriving from UIControl, whose only logic is loading its
 * markup on construction.
 */
using System.Windows;
using System.Windows.Controls;

using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common.Contracts;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Logique d'interaction pour InputSpreadingUnitDetailControl.xaml
    /// </summary>
    public partial class InputSpreadingUnitDetailControl : UIControl
    {
        public InputSpreadingUnitDetailControl()
        {
            // Builds the elements declared in the XAML; skipping this leaves the control empty.
            this.InitializeComponent();
        }
    }
}
