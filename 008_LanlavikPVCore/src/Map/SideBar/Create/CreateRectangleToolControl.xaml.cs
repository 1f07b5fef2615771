using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    /// Logique d'interaction pour CreateRectangleToolControl.xaml
    /// </summary>
    public partial class CreateRectangleToolControl
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public CreateRectangleToolControl()
        {
            // Must run first in the constructor, since the layout declared in XAML is only built
            // by this call.
            this.InitializeComponent();
        }
    }
}
