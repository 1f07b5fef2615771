using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the update of the islets' geometry.
    /// </summary>
    public partial class UpdateIsletGeometryButton : UIControl
    {
        public UpdateIsletGeometryButton()
        {
            InitializeComponent();
        }
    }
}
