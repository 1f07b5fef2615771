namespace Lanlavik.PV.Core.Parcels.Islet.OverlapCorrection
{
    /// <summary>
    /// The panel of the map's side bar for the correction of the islets' overlaps.
    /// </summary>
    public partial class IsletOverlapCorrectControl : Lanlavik.Windows.UIControl
    {
        public IsletOverlapCorrectControl()
        {
            InitializeComponent();
        }
    }
}
