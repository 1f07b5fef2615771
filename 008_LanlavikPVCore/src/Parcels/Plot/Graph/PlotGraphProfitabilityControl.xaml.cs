using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// The chart of the plot graph popup showing the profitability of the plot's crop; it shows the data of the popup's module, its data
    /// context, loaded before it is made.
    /// </summary>
    public partial class PlotGraphProfitabilityControl : UIControl
    {
        public PlotGraphProfitabilityControl()
        {
            InitializeComponent();
        }
    }
}
