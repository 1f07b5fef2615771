namespace Lanlavik.PV.Core.Map.SideBar
{
    /// <summary>
    /// The panel of the map's side bar for the move of labels.
    /// </summary>
    public partial class MoveLabelControl : Lanlavik.Windows.UIControl
    {
        public MoveLabelControl()
        {
            InitializeComponent();
        }
    }
}
