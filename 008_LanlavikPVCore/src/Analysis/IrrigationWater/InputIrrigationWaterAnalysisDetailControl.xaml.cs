using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    /// <summary>
    /// The detail of an irrigation water analysis, on the current item of the list its DataContext holds
    /// (the analysis screen, and the creation dialog of the analysis lookup).
    /// </summary>
    public partial class InputIrrigationWaterAnalysisDetailControl : UIControl
    {
        public InputIrrigationWaterAnalysisDetailControl()
        {
            InitializeComponent();
        }
    }
}
