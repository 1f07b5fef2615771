using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the management of traces.
    /// </summary>
    public partial class ManageTraceButton : UIControl
    {
        public ManageTraceButton()
        {
            InitializeComponent();
        }
    }
}
