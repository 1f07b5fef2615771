using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the union of geometries.
    /// </summary>
    public partial class UnionButton : UIControl
    {
        public UnionButton()
        {
            InitializeComponent();
        }
    }
}
