using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the computation of the spreading plan.
    /// </summary>
    public partial class ComputeSpreadingPlanButton : UIControl
    {
        public ComputeSpreadingPlanButton()
        {
            InitializeComponent();
        }
    }
}
