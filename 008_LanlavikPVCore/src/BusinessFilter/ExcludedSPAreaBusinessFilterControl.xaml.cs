namespace Lanlavik.PV.Core.BusinessFilter
{
    /// <summary>
    /// The additional filter of the spreading plan's excluded areas tab of the map's filter form (beside the module's own filter).
    /// </summary>
    public partial class ExcludedSPAreaBusinessFilterControl : Lanlavik.Windows.UIControl
    {
        /// <inheritdoc />
        public ExcludedSPAreaBusinessFilterControl()
        {
            InitializeComponent();
        }
    }
}
