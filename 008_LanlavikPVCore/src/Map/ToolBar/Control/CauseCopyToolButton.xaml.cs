using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the copy of exclusion causes.
    /// </summary>
    public partial class CauseCopyToolButton : UIControl
    {
        public CauseCopyToolButton()
        {
            InitializeComponent();
        }
    }
}
