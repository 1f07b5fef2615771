namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    /// Logique d'interaction pour CreateLineToolControl.xaml
    /// </summary>
    public partial class CreateLineToolControl
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public CreateLineToolControl()
        {
            // Until this runs, the fields H3 and H2 named in the layout stay null.
            this.InitializeComponent();
        }
    }
}
