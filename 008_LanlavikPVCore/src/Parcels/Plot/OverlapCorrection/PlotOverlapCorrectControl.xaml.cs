namespace Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection
{
    /// <summary>
    /// The panel of the map's side bar for the correction of the plots' overlaps.
    /// </summary>
    public partial class PlotOverlapCorrectControl : Lanlavik.Windows.UIControl
    {
        public PlotOverlapCorrectControl()
        {
            InitializeComponent();
        }
    }
}
