/*
 * Code-behind for the control that shows the lines of a harvest invoice in two grids, one for
 * stock lines and one for delivery lines. The constructor subscribes to each grid's
 * PreviousDataValueCopying event so that one column per grid can block the copy.
 */
using Lanlavik.Data;
using Microsoft.Windows.Controls;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>UI control that displays the details for each line of a <see cref="HarvestInvoiceV"/> </summary>
	public partial class InputHarvestInvoiceDetail : UIControl
	{
		
		 public InputHarvestInvoiceDetail()
		{
			InitializeComponent();
			
			// These handlers must be attached after InitializeComponent, which creates the named
			// grids.
			this.xStockLinesGrid.PreviousDataValueCopying += xStockLinesGrid_PreviousDataValueCopying;
			this.xDeliveryLinesGrid.PreviousDataValueCopying += xDeliveryLinesGrid_PreviousDataValueCopying;
        }
        private void xDeliveryLinesGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
		{
			// Only the column bound to HarvestMovementId is marked handled. The check matches the
			// binding path, not the header.
			if (DataGridColumnHelper.GetBindingPath(e.CurrentColumn) == "HarvestMovementId")
			{
				e.Handled = true;
			}
		}
		void xStockLinesGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
		{
			// In the stock grid, the same check applies to the column bound to HarvestId.
			if (DataGridColumnHelper.GetBindingPath(e.CurrentColumn) == "HarvestId")
			{				
				e.Handled = true;
			}
		}
	}
}
