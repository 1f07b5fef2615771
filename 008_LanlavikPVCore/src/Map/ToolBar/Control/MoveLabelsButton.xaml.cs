using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the move of labels.
    /// </summary>
    public partial class MoveLabelsButton : UIControl
    {
        public MoveLabelsButton()
        {
            InitializeComponent();
        }
    }
}
