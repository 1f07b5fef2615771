using Lanlavik.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Interaction logic for CuadernoDeCampoTabContent.xaml.
    /// </summary>
    public partial class CuadernoDeCampoTabContent : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CuadernoDeCampoTabContent" /> class.
        /// </summary>
        public CuadernoDeCampoTabContent()
        {
            // Builds the field notebook lookups and text boxes declared in the XAML; the class
            // adds no logic of its own.
            this.InitializeComponent();
        }
    }
}
