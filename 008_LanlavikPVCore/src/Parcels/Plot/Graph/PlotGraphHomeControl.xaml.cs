using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// The home chart of the plot graph popup (the plot's summary); it shows the data of the popup's module, its data
    /// context, loaded before it is made.
    /// </summary>
    public partial class PlotGraphHomeControl : UIControl
    {
        public PlotGraphHomeControl()
        {
            InitializeComponent();
        }
    }
}
