namespace Lanlavik.PV.Core.Map.SideBar
{
    /// <summary>
    /// The panel of the map's side bar for the measure of distances.
    /// </summary>
    public partial class DistanceMeasureControl : Lanlavik.Windows.UIControl
    {
        public DistanceMeasureControl()
        {
            InitializeComponent();
        }
    }
}
