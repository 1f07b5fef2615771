/*
 * Code-behind for a UIControl subclass whose content is defined entirely in its XAML markup.
 */
using System.Windows;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Logique d'interaction pour GroupedPlotFarmBookControl.xaml
    /// </summary>
    public partial class GroupedPlotFarmBookControl : UIControl
    {
        public GroupedPlotFarmBookControl()
        {
            // Builds the elements declared in the markup.
            InitializeComponent();
        }
    }
}
