using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Economic.Supply.Inventory
{
    /// <summary>
    ///     Interaction logic for InputSupplyInventoryDetailControl.xaml
    /// </summary>
    public partial class InputSupplyInventoryDetailControl : UIControl
    {
        public InputSupplyInventoryDetailControl()
        {
            InitializeComponent();
            xItemSupplyInventoryDataGrid.PreviousDataValueCopying += XItemSupplyInventoryDataGrid_PreviousDataValueCopying;
        }

        #region Previous Data Value Copying

        /// <summary>
        /// Copy of data falls automatically. Modification of item name reset supplyid so if a value was copied it must be restored
        /// </summary>
        private void XItemSupplyInventoryDataGrid_PreviousDataValueCopying(object sender, Windows.Controls.PreviousDataValueCopyingEventArgs e)
        {
            // Only leaving the supply column is intercepted; copying into any other column is left
            // to the grid's default handling.
            if (e.LostFocusColumn == xInputSupply)
            {
                InputSupplyInvoice.ItemSupplyEntryView currentItemSupplyEntry = (InputSupplyInvoice.ItemSupplyEntryView)e.CurrentItem;
                e.Handled = true;
                // Checks SupplyId against 0 with the copy error message key, then reopens editing
                // on the same line.
                currentItemSupplyEntry.CheckBusinessWarning(() => currentItemSupplyEntry.SupplyId, 0, "Message.CopyErrorMessage");
                currentItemSupplyEntry.BeginEdit();
            }
        }

        #endregion
    }
}
