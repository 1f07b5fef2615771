namespace Lanlavik.PV.Core.Map.SideBar.Localize
{
    /// <summary>
    /// The panel of the map's side bar for the localisation on the map.
    /// </summary>
    public partial class LocalizeControl : Lanlavik.Windows.UIControl
    {
        public LocalizeControl()
        {
            InitializeComponent();
        }
    }
}
