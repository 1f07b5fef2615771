using Lanlavik.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Interaction logic for HistoryTabContent.xaml.
    /// </summary>
    public partial class HistoryTabContent : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryTabContent" /> class.
        /// </summary>
        public HistoryTabContent()
        {
            // Builds the previous crop table and its plot lookup from the XAML; nothing else is
            // wired here.
            this.InitializeComponent();
        }
    }
}
