using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the creation and deletion of holes.
    /// </summary>
    public partial class HoleButton : UIControl
    {
        public HoleButton()
        {
            InitializeComponent();
        }
    }
}
