namespace Lanlavik.PV.Core.BusinessFilter
{
    /// <summary>
    /// The additional filter of the SIE tab of the map's filter form (beside the module's own filter).
    /// </summary>
    public partial class AdditionalSIEFilterControl : Lanlavik.Windows.UIControl
    {
        /// <inheritdoc />
        public AdditionalSIEFilterControl()
        {
            InitializeComponent();
        }
    }
}
