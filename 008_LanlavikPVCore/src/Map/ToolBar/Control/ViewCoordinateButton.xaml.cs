using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the view of coordinates.
    /// </summary>
    public partial class ViewCoordinateButton : UIControl
    {
        public ViewCoordinateButton()
        {
            InitializeComponent();
        }
    }
}
