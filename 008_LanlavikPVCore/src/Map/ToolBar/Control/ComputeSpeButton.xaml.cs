using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the computation of the seedable surfaces (SPE).
    /// </summary>
    public partial class ComputeSpeButton : UIControl
    {
        public ComputeSpeButton()
        {
            InitializeComponent();
        }
    }
}
