using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
    /// <summary>
    /// The synthesis' charts of the operations (their time and cost by operation kind, crop or variety, as the module's
    /// display settings say), beside the harvest charts.
    /// </summary>
    public partial class OperationCharts : UIControl
    {
        /// <summary>
        /// The synthesis module whose operations the charts show; set by the synthesis form.
        /// </summary>
        public PlotSynthesisModule Module { get; set; }

        public OperationCharts()
        {
            InitializeComponent();
        }
    }
}
