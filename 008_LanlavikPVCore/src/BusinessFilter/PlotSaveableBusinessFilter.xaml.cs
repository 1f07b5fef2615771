namespace Lanlavik.PV.Core.BusinessFilter
{
    /// <summary>
    /// The saveable part of the plots' filter (the plot tab of the map's filter form and the plot synthesis's filter).
    /// </summary>
    public partial class PlotSaveableBusinessFilter : Lanlavik.Windows.UIControl
    {
        /// <inheritdoc />
        public PlotSaveableBusinessFilter()
        {
            InitializeComponent();
        }
    }
}
