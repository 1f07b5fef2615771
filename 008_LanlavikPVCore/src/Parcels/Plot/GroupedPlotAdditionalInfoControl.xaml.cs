/*
 * Code-behind for a XAML control derived from UIControl that adds no logic beyond loading its
 * markup.
 */
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Logique d'interaction pour GroupedPlotAdditionalInfoControl.xaml
    /// </summary>
    public partial class GroupedPlotAdditionalInfoControl : UIControl
    {
        public GroupedPlotAdditionalInfoControl()
        {
            InitializeComponent();
        }
    }
}
