using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the move of geometries.
    /// </summary>
    public partial class MoveGeometriesButton : UIControl
    {
        public MoveGeometriesButton()
        {
            InitializeComponent();
        }
    }
}
