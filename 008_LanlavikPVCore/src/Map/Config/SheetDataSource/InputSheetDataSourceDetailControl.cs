/*
 * Wires the connection button so that a click opens the download sheet data source lookup.
 */
namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    public partial class InputSheetDataSourceDetailControl : Lanlavik.Windows.UIControl
    {

        /// <summary>
        /// Primary constructor
        /// </summary>
        public InputSheetDataSourceDetailControl()
        {
            this.InitializeComponent();
            this.xConnectionButton.Click += XConnectionButton_Click;
        }

        private void XConnectionButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The enabled state is checked again at click time, so the lookup command runs only
            // while the button is enabled.
            if (this.xConnectionButton.IsEnabled)
                Lanlavik.Windows.Controls.Lookup.ShowLookupCommand.Execute(this.xLookupDownloadSheetDataSource);
        }
    }
}
