using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// Interaction logic for SuissBilanzSynthesisIndicatorUserControl.xaml
    /// </summary>
    public partial class SuissBilanzSynthesisIndicatorUserControl : GroupBox
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SuissBilanzSynthesisIndicatorUserControl()
        {
            // Builds the group box and its chart-kind lookup from the XAML. xLookupPERChartKind is
            // not available before this call returns.
            InitializeComponent();
        }
    }
}
