namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    /// Logique d'interaction pour CreateCircleToolControl.xaml
    /// </summary>
    public partial class CreateCircleToolControl
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public CreateCircleToolControl()
        {
            // InitializeComponent loads the XAML layout; without it the panel stays empty when
            // shown.
            this.InitializeComponent();
        }
    }
}
