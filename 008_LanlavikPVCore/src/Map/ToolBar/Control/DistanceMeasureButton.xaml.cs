using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the measure of distances.
    /// </summary>
    public partial class DistanceMeasureButton : UIControl
    {
        public DistanceMeasureButton()
        {
            InitializeComponent();
        }
    }
}
