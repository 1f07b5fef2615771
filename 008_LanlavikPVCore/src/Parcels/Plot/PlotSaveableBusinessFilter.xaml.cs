using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The part of the plots' business filter that a user may save and apply again (beside
    /// <see cref="PlotAdditionalBusinessFilter"/>), shown by the business filter forms of the plot screens.
    /// </summary>
    public partial class PlotSaveableBusinessFilter : UIControl
    {
        /// <summary>
        /// Initialize a new instance of <see cref="PlotSaveableBusinessFilter"/>
        /// </summary>
        public PlotSaveableBusinessFilter()
        {
            this.InitializeComponent();
        }
    }
}
