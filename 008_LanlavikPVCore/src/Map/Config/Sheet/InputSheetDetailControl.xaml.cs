using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    /// <summary>
    /// Interaction logic for InputSheetDetailControl.xaml
    /// </summary>
    public partial class InputSheetDetailControl : UIControl
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InputSheetDetailControl()
        {
            // Builds the tab, table panel and named fields from the XAML; until it runs, those
            // fields are null.
            InitializeComponent();
        }
        #endregion

    }
}
