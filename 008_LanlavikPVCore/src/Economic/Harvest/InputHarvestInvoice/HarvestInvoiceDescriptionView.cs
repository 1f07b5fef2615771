/*
 * Reacts to edits of the third-party id and the invoice kind of an invoice description by clearing
 * the parent view's invoice lines, and asks the user to confirm first when lines have already been
 * entered. The Changing handlers, hooked up in the static constructor, run first and can veto a
 * change by setting CancelValue and Handled; the Changed handlers then open edit mode on the
 * parent and clear the lists. Auto-consumption invoices skip all third-party handling. The view
 * also works out the right to override the third party from the form kind, function "127" and
 * FarmId.
 */
namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
	using System;
	using Lanlavik.Data;
	using Lanlavik.Windows;
	using Lanlavik.Windows.Data.PropertyDescription;

	/// <summary>
	/// Vue affichable de la description d'une facture de recolte.
	/// </summary>
	public partial class HarvestInvoiceDescriptionView : Lanlavik.Windows.Data.EntityViewBase<Common.Economic.Harvest.HarvestInvoiceDescription>
	{
		private static void ThirdIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, Guid?> e)
		{
			var parent = e.EntityView.Parent;
			if (parent.Description.HarvestInvoiceKindId == Common.Economic.Harvest.HarvestInvoiceKind.BillForAutoConsumption)
			{
				return;
			}

			// Only delivery lines depend on the third party, so stock lines are kept here.
			parent.BeginEdit();
			parent.DeliveryHarvestInvoiceLines.Clear();
		}

		private static void ThirdIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, Guid?> e)
		{
			var parent = e.EntityView.Parent;
			if (parent.Description.HarvestInvoiceKindId == Common.Economic.Harvest.HarvestInvoiceKind.BillForAutoConsumption)
			{
				return;
			}

			// An empty list, or a single line whose HarvestMovementId is empty, counts as nothing
			// entered, so the change goes through without a prompt.
			if (parent.DeliveryHarvestInvoiceLines.Count == 0 || (parent.DeliveryHarvestInvoiceLines.Count == 1 && parent.DeliveryHarvestInvoiceLines[0].HarvestMovementId == Guid.Empty))
			{
				e.CancelValue = false;
			}
			else if (e.EntityView.HarvestInvoiceKindId == Common.Economic.Harvest.HarvestInvoiceKind.BillForDelivery)
			{
				// Only delivery invoices prompt; answering Cancel keeps the previous third party.
				e.CancelValue = System.Windows.MessageBoxResult.Cancel == DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.ChangeClientWarning"));
			}
			else
			{
				e.CancelValue = false;
			}

			// Handled is set only when the change is vetoed.
			if (e.CancelValue)
			{
				e.Handled = true;
			}
		}

		private static void HarvestInvoiceKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, Common.Economic.Harvest.HarvestInvoiceKind> e)
		{
			var parent = e.EntityView.Parent;

			// Any kind change clears both stock and delivery lines, whatever the old and new kinds
			// are.
			parent.BeginEdit();
			parent.StockHarvestInvoiceLines.Clear();
			parent.DeliveryHarvestInvoiceLines.Clear();
		}

		private static void HarvestInvoiceKindIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Economic.Harvest.HarvestInvoiceDescription, HarvestInvoiceDescriptionView, Common.Economic.Harvest.HarvestInvoiceKind> e)
		{
			var parent = e.EntityView.Parent;
			// The lines checked are the ones for the kind in CurrentValue: stock lines for the
			// three stock-based kinds, delivery lines for delivery. If the first such line has an
			// empty id, nothing counts as entered and no prompt is shown.
			switch (e.CurrentValue)
			{
				case Common.Economic.Harvest.HarvestInvoiceKind.None:
					return;
				case Common.Economic.Harvest.HarvestInvoiceKind.BillForAutoConsumption:
				case Common.Economic.Harvest.HarvestInvoiceKind.BillForStockExit:
				case Common.Economic.Harvest.HarvestInvoiceKind.BillForAutoConsumptionPicking:
					if (parent.StockHarvestInvoiceLines.Count == 0 || parent.StockHarvestInvoiceLines[0].HarvestId == Guid.Empty)
					{
						return;
					}

					break;
				case Common.Economic.Harvest.HarvestInvoiceKind.BillForDelivery:
					if (parent.DeliveryHarvestInvoiceLines.Count == 0 || parent.DeliveryHarvestInvoiceLines[0].Id == Guid.Empty)
					{
						return;
					}

					break;
				// Any other kind value throws.
				default:
					throw new NotImplementedException();
			}
			// The warning text depends on the module's form kind; any other form kind throws.
			var key = (parent.Module as InputHarvestInvoiceModule).FormKind switch
			{
				HarvestInvoiceFormKind.StockedAndDelivered => "Core.Economic.Harvest.InputHarvestInvoiceForm.ChangeKindWarningStockedAndDelivered",
				HarvestInvoiceFormKind.PickingAndAutoConsumption => "Core.Economic.Harvest.InputHarvestInvoiceForm.ChangeKindWarningPickingAndAutoConsumption",
				_ => throw new NotImplementedException(),
			};
			if (DialogBox.Confirm(ApplicationResources.Instance.GetString(key)) == System.Windows.MessageBoxResult.Cancel)
			{
				e.Handled = true;
				e.CancelValue = true;
			}
		}

		/// <summary>Droit de surcharge du fournisseur.</summary>
		[DependOn(nameof(FarmId))]
		public Rights.RightType ThirdOverrideRightType
		{
			// Rules are tried in order. For example, a StockedAndDelivered form without Writing on
			// function "127" and with an empty FarmId falls through to Reading.
			get
			{
				if ((Module as InputHarvestInvoiceModule).FormKind == HarvestInvoiceFormKind.PickingAndAutoConsumption)
				{
					// Picking and auto consumption forms don't have Third
					return Rights.RightType.None;
				}

				var function = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("127");
				// If function "127" exists and grants Writing, the customer may be
				// overridden whatever the farm is.
				if (function != null && function.RightType == Rights.RightType.Writing)
				{
					return Rights.RightType.Writing;
				}

				if (!GuidHelper.IsNullOrEmpty(FarmId))
				{
					// Dès qu'un département est renseigné on autorise la saisie
					return Rights.RightType.Writing;
				}

				return Rights.RightType.Reading;
			}
		}
	}
}
