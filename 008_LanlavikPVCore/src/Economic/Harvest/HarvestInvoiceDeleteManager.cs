/*
 * Handles deleting harvest invoices from a list module. The constructor picks the message resource
 * path from the form kind. GetName gives the label shown for each view. DeleteEntities sends the
 * selected ids to the input harvest invoice service and passes its result back through the out
 * parameter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary> Services métier pour la suppression de l'entité <see cref="HarvestInvoiceV"/> </summary> 
	public class HarvestInvoiceDeleteManager : EntityDeleteManager<HarvestInvoiceV, HarvestInvoiceVView, Guid>
	{
		public HarvestInvoiceDeleteManager(UIListModule<HarvestInvoiceV, HarvestInvoiceVView> module, HarvestInvoiceFormKind kind)
			: base(module)
		{
			// Each form kind gets its own message path, so pickings and invoices show different
			// delete texts; any other kind throws when the manager is built.
			switch (kind)
			{
				case HarvestInvoiceFormKind.StockedAndDelivered:
					DeleteMessagesPath = "Core.Economic.Harvest.Invoice";
					break;
				case HarvestInvoiceFormKind.PickingAndAutoConsumption:
					DeleteMessagesPath = "Core.Economic.Harvest.Picking";
					break;
				default:
					throw new NotImplementedException();
			}
		}

		protected override String GetName(HarvestInvoiceVView view)
		{
			// The label comes directly from the view's DeleteLabel, with no fallback.
			return view.DeleteLabel;
		}

		protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
		{
			// All ids go to the service in one Delete call, and its BusinessResult is returned
			// unchanged.
			businessResult = ServiceProviderHelper<IInputHarvestInvoiceService>.Instance.Delete(ids);
		}
	}
}
