namespace Lanlavik.PV.Core.BusinessFilter
{
    /// <summary>
    /// The additional filter of the ZNT excluded areas tab of the map's filter form (beside the module's own filter).
    /// </summary>
    public partial class ExcludedZntAreaBusinessFilterControl : Lanlavik.Windows.UIControl
    {
        /// <inheritdoc />
        public ExcludedZntAreaBusinessFilterControl()
        {
            InitializeComponent();
        }
    }
}
