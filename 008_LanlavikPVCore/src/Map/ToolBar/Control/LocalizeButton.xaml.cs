using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the localisation on the map.
    /// </summary>
    public partial class LocalizeButton : UIControl
    {
        public LocalizeButton()
        {
            InitializeComponent();
        }
    }
}
