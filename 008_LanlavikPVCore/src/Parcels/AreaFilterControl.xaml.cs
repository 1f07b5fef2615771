using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// The area criterion of the additional filters of the islets, plots, cadastral plots and spreading units: the area
    /// of its data context (an <see cref="AreaFilterView"/>, bound by the filter holding it) and its unit.
    /// </summary>
    public partial class AreaFilterControl : UIControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AreaFilterControl" /> class.
        /// </summary>
        public AreaFilterControl()
        {
            this.InitializeComponent();
        }
    }
}
