using Lanlavik.Windows;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    /// <summary>
    ///   Logique d'interaction pour CreatePolygonToolControl.xaml
    /// </summary>
    public partial class CreatePolygonToolControl : UIControl
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref = "CreatePolygonToolControl" /> class.
        /// </summary>
        public CreatePolygonToolControl()
        {
            // Loads the XAML layout; the H3 and H2 heading fields stay null until this call has
            // run.
            InitializeComponent();
        }
    }
}
