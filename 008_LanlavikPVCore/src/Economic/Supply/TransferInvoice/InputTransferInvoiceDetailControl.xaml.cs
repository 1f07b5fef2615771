/*
 * Code-behind for a XAML control whose only logic is loading its markup.
 */
namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    public partial class InputTransferInvoiceDetailControl : Lanlavik.Windows.UIControl
    {
        public InputTransferInvoiceDetailControl()
        {
            // Builds the elements declared in the paired XAML markup.
            this.InitializeComponent();
        }
    }
}
