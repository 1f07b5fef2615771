/*
 * Deletes supply entries from a list module by passing the selected ids to the input supply entry
 * service in one call, using each view's DeleteLabel as the entry's name.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Supply
{
    public class SupplyEntryDeleteManager : EntityDeleteManager<SupplyEntry, SupplyEntryView, Guid>
    {
        public SupplyEntryDeleteManager(UIListModule<SupplyEntry, SupplyEntryView> module, string deleteMessagePath)
            : base(module)
        {
            base.DeleteMessagesPath = deleteMessagePath;
        }

        protected override void DeleteEntities(List<Guid> ids, out Data.BusinessResult businessResult)
        {
            // The service's BusinessResult is handed back to the base class through the out
            // parameter.
            businessResult = ServiceProviderHelper<IInputSupplyEntryService>.Instance.Delete(ids);
        }

        protected override String GetName(SupplyEntryView view)
        {
            return view.DeleteLabel;
        }
    }
}
