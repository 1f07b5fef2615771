namespace Lanlavik.PV.Core.Third.Farm
{
    using System.Windows;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;

    /// <summary>
    /// Interaction logic for SyncBasketDetailUserControl.xaml
    /// </summary>
    public partial class SyncBasketDetailUserControl : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncBasketDetailUserControl"/> class.
        /// </summary>
        public SyncBasketDetailUserControl()
        {
            // Loads the XAML, which builds the xBasket grid; members such as xBasket stay null
            // until this call has run.
            this.InitializeComponent();
        }
    }
}
