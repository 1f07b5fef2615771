using Lanlavik.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Interaction logic for PACTabContent.xaml.
    /// </summary>
    public partial class PACTabContent : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PACTabContent" /> class.
        /// </summary>
        public PACTabContent()
        {
            // Loads an empty grid; this content has no fields or behaviour of its own.
            this.InitializeComponent();
        }
    }
}
