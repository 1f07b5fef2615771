/*
 * Form for stocked and delivered harvest invoices. It passes that kind to the shared base form,
 * then sets the window title, the source column header, the line tab header and the detail label
 * from localized resource strings.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Microsoft.Windows.Controls;
using Lanlavik.Windows.Data;
using System.Linq.Expressions;
using Lanlavik.PV.Core.List.Crop;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>Formulaire de factures de récoltes</summary>
	/// <remarks>Formulaire de factures de récoltes</remarks>
	public class InputHarvestInvoiceStockedAndDeliveredForm : InputHarvestInvoiceForm
	{
		public InputHarvestInvoiceStockedAndDeliveredForm()
			: base(HarvestInvoiceFormKind.StockedAndDelivered)
		{
			// These texts are set after the base constructor has run, so they replace anything the
			// base form put in these controls.
			Title = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.FormTitleStockedAndDelivered");
			// The column header and the detail label both use the HarvestInvoiceSource text. The
			// picking and auto-consumption form shows HarvestInvoiceKind in these two places.
			xColumnKind.Header = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceSource");
			// This form uses the LineTab key, while the picking form uses LineTabSimple.
			xInputHarvestInvoiceDetailControl.xInputHarvestInvoiceLine.Header = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.LineTab");
			xInputHarvestInvoiceDetailControl.xDetailKind.Text = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceSource");
		}
	}
}
