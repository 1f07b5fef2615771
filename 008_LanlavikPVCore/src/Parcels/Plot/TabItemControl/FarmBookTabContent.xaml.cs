using Lanlavik.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Interaction logic for FarmBookTabContent.xaml.
    /// </summary>
    public partial class FarmBookTabContent : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FarmBookTabContent" /> class.
        /// </summary>
        public FarmBookTabContent()
        {
            // Builds the production, nitrogen and soil inputs declared in the XAML; no further
            // code-behind logic follows.
            this.InitializeComponent();
        }
    }
}
