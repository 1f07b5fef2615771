namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    using Lanlavik.Windows;

    /// <summary>
    /// Interaction logic for SoilTabContent.xaml.
    /// </summary>
    public partial class SoilTabContent : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoilTabContent"/> class.
        /// </summary>
        public SoilTabContent()
        {
            // Loads the layout from SoilTabContent.xaml. Module casts DataContext directly, so a
            // null context yields null and any other type throws InvalidCastException.
            InitializeComponent();
        }

        /// <summary>
        /// Gets the module.
        /// </summary>
        /// <value>
        /// The module.
        /// </value>
        public InputPlotModule Module => (InputPlotModule)DataContext;
    }
}
