using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Interaction logic for PERTabContent.xaml.
    /// </summary>
    public partial class PERTabContent : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PERTabContent" /> class.
        /// </summary>
        public PERTabContent()
        {
            // Loads only an empty grid, so this tab shows no fields of its own.
            this.InitializeComponent();
        }
    }
}
