/*
 * Builds the detail control by loading its XAML-defined layout when an instance is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Entities;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Interaction logic for PlotPACDetailControl.xaml
    /// </summary>
    public partial class PlotPACDetailControl : UIControl
    {
        #region Builders
        public PlotPACDetailControl()
        {
            // Must run first, because elements named in the XAML stay null until this call loads
            // the markup.
            InitializeComponent();
        }
        #endregion

    }
}
