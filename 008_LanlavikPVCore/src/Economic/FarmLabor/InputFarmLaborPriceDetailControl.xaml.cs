/*
 * WPF code-behind for a user control deriving from Lanlavik.Windows.UIControl; construction loads
 * the layout declared in its paired XAML file.
 */
namespace Lanlavik.PV.Core.Economic.FarmLabor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Core.Contracts;

    /// <summary>
    /// Interaction logic for InputFarmLaborPriceDetailControl.xaml
    /// </summary>
    public partial class InputFarmLaborPriceDetailControl : Lanlavik.Windows.UIControl
    {
        #region Constructor
        public InputFarmLaborPriceDetailControl()
        {
            // Builds the XAML-declared element tree, so named elements stay null until this call
            // returns.
            InitializeComponent();
        }
        #endregion
    }
}
