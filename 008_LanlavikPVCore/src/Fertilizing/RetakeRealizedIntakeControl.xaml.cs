using System.Windows;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Interaction logic for RetakeRealizedIntakeControl.xaml
    /// </summary>
    public partial class RetakeRealizedIntakeControl : UIControl
    {
        /// <summary>
        /// constructor of RetakeRealizedIntakeControl class
        /// </summary>
        public RetakeRealizedIntakeControl()
        {
            // Builds the XAML element tree so named parts such as xPlotList and xActionTabContent
            // exist before any use.
            this.InitializeComponent();
        }
    }
}
