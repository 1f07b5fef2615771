/*
 * Form for picking and auto-consumption harvest entries. It passes that kind to the shared base
 * form, then replaces the window title, the kind column header, the line tab header and the detail
 * kind label with localized resource strings.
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
	/// <summary>Formulaire de récoltes</summary>
	/// <remarks>Formulaire de récoltes</remarks>
	public class InputHarvestInvoicePickingAutoConsumptionForm : InputHarvestInvoiceForm
	{
		public InputHarvestInvoicePickingAutoConsumptionForm()
			: base(HarvestInvoiceFormKind.PickingAndAutoConsumption)
		{
			// These texts are set after the base constructor has run, so they replace anything the
			// base form put in these controls.
			Title = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.FormTitlePickingAndAutoConsumption");
			// The grid column and the detail label both use the HarvestInvoiceKind text. The
			// stocked-and-delivered form uses HarvestInvoiceSource in these two places.
			xColumnKind.Header = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceKind");
			// This form uses the LineTabSimple key instead of LineTab.
			xInputHarvestInvoiceDetailControl.xInputHarvestInvoiceLine.Header = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.LineTabSimple");
			xInputHarvestInvoiceDetailControl.xDetailKind.Text = ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceKind");
		}

	}
}
