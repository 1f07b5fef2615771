using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// The content of the cadastral plots tab of the plot detail (made on its first display, as its sibling tabs are).
    /// </summary>
    public partial class CadastralTabContent : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CadastralTabContent" /> class.
        /// </summary>
        public CadastralTabContent()
        {
            this.InitializeComponent();
        }
    }
}
