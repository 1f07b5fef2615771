using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis.Harvest
{
    /// <summary>
    /// The harvest synthesis' chart of the harvests' global figures: the series of the harvest, invoiced, ending stock
    /// and picking/self-consumption quantities, whose clicked points the harvest charts detail.
    /// </summary>
    public partial class HarvestGlobalCost : UIControl
    {
        public HarvestGlobalCost()
        {
            InitializeComponent();
        }
    }
}
