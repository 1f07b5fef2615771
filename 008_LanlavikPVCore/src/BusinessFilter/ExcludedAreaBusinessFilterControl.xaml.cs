namespace Lanlavik.PV.Core.BusinessFilter
{
    /// <summary>
    /// The additional filter of the excluded areas tab of the map's filter form (beside the module's own filter).
    /// </summary>
    public partial class ExcludedAreaBusinessFilterControl : Lanlavik.Windows.UIControl
    {
        /// <inheritdoc />
        public ExcludedAreaBusinessFilterControl()
        {
            InitializeComponent();
        }
    }
}
