/*
 * Code-behind for the input supply invoice detail view. On its first Loaded event it reads its
 * InputSupplyInvoiceModule from the parent's DataContext and then stops listening. It also marks
 * the item grid's previous-value copying as handled when focus leaves the batch number, discount
 * or percentage column.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public partial class InputSupplyInvoiceDetailControl : UIControl
    {
        #region Properties

        public InputSupplyInvoiceModule Module
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public InputSupplyInvoiceDetailControl()
        {
            InitializeComponent();
            Loaded += InputSupplyInvoiceDetailControl_Loaded;
            xItemSupplyEntryDataGrid.PreviousDataValueCopying += XItemSupplyEntryDataGrid_PreviousDataValueCopying;
        }

        private void XItemSupplyEntryDataGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            // Only these three columns set Handled. Focus leaving any other column leaves the
            // event as it arrived.
            if ( (e.LostFocusColumn == xSupplyBatchNumberColumn)
                || (e.LostFocusColumn == xInputDiscountAmount)
                || (e.LostFocusColumn == xInputPercentageAmount))
            {
                e.Handled = true;
            }
        }

        private void InputSupplyInvoiceDetailControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects the visual parent to be a ContentPresenter whose DataContext is the module.
            // A DataContext of any other type leaves Module null.
            Module = (this.VisualParent as ContentPresenter).DataContext as InputSupplyInvoiceModule;
            // Unsubscribing here stops a later Loaded, such as WPF raises when the control is
            // re-attached to a visual tree, from reading the DataContext again.
            Loaded -= InputSupplyInvoiceDetailControl_Loaded;
        }

        #endregion
    }
}
