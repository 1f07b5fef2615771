using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Interaction logic for HoldingReferenceTabData.xaml.
    /// </summary>
    public partial class HoldingReferenceTabContent : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HoldingReferenceTabContent" /> class.
        /// </summary>
        public HoldingReferenceTabContent()
        {
            // Loads the markup from HoldingReferenceTabData.xaml, whose x:Class names this type
            // although the file names differ.
            this.InitializeComponent();
        }
    }
}
