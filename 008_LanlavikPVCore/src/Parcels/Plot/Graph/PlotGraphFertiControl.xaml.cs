using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// The chart of the plot graph popup showing the plot's fertilizing (the doses brought against the needs); it shows the data of the popup's module, its data
    /// context, loaded before it is made.
    /// </summary>
    public partial class PlotGraphFertiControl : UIControl
    {
        public PlotGraphFertiControl()
        {
            InitializeComponent();
        }
    }
}
