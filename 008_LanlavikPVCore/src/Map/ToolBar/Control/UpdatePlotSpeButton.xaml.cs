using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control
{
    /// <summary>
    /// The button of the map's tools menu for the update of the plots' SPE.
    /// </summary>
    public partial class UpdatePlotSpeButton : UIControl
    {
        public UpdatePlotSpeButton()
        {
            InitializeComponent();
        }
    }
}
