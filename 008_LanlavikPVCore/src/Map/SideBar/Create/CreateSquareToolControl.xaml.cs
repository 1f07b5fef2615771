namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    /// Logique d'interaction pour CreateSquareToolControl.xaml
    /// </summary>
    public partial class CreateSquareToolControl
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public CreateSquareToolControl()
        {
            // Builds the declared layout; any code placed before this call sees no child elements.
            this.InitializeComponent();
        }
    }
}
