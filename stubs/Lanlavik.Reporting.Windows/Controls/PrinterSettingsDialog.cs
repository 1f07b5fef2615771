// Stand-in for Lanlavik.Reporting.Windows.Controls.PrinterSettingsDialog: the printer choice dialog (WPF's print dialog) on
// printer settings: it opens on their queue and ticket, and takes back the user's choice when the user confirms.
using System.Windows.Controls;
using Lanlavik.Reporting.Rendering;

namespace Lanlavik.Reporting.Windows.Controls
{
    public static class PrinterSettingsDialog
    {
        /// <summary>Shows the dialog; true, with the settings changed to the choice made, when the user confirms.</summary>
        public static bool ShowDialog(PrinterSettings printerSettings)
        {
            var dialog = new PrintDialog { PrintQueue = printerSettings.PrintQueue };
            if (printerSettings.PrintTicket != null)
            {
                dialog.PrintTicket = printerSettings.PrintTicket;
            }
            if (dialog.ShowDialog() != true)
            {
                return false;
            }
            printerSettings.PrintQueue = dialog.PrintQueue;
            printerSettings.PrintTicket = dialog.PrintTicket;
            return true;
        }
    }
}
