using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the copy of shapes and styles.
    /// </summary>
    public partial class CopyButton : UIControl
    {
        public CopyButton()
        {
            InitializeComponent();
        }
    }
}
