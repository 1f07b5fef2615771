using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis.Harvest
{
    /// <summary>
    /// The harvest synthesis' detail of the harvest figure clicked in <see cref="HarvestGlobalCost"/> (the module's
    /// current harvest cockpit item).
    /// </summary>
    public partial class HarvestDetailedCost : UIControl
    {
        public HarvestDetailedCost()
        {
            InitializeComponent();
        }
    }
}
