/*
 * Deletes harvests listed in a UI list module. The base manager passes the selected ids to the
 * harvest input service, and its business result is returned through the out parameter. Display
 * names come from the harvest description. Deleted views are hidden by setting IsVisible to zero.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Harvest.InputHarvest;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Harvest
{
    public class HarvestDeleteManager : EntityDeleteManager<PV.Common.Harvest.Harvest, HarvestView, Guid>
    {
        public HarvestDeleteManager(UIListModule<PV.Common.Harvest.Harvest, HarvestView> module) : base(module)
        {
            base.DeleteMessagesPath = "Core.Harvest";
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            businessResult = ServiceProviderHelper<IInputHarvestService>.Instance.DeleteHarvests(ids);
        }

        protected override string GetName(HarvestView view)
        {
            return view.HarvestDescription.Name;
        }

        protected override void UpdateEntityView(HarvestView view)
        {
            // The assignment is skipped when the harvest is already hidden, but the change
            // notification is raised either way so bound views refresh.
            if (view.Entity.HarvestDescription.IsVisible != 0)
            {
                view.Entity.HarvestDescription.IsVisible = 0;
            }
            HarvestDescriptionView.IsVisibleProperty.RaiseProperty(view.HarvestDescription);
        }

        /// <summary>
        /// Filtrer sur les récoltes saisies en client.
        /// </summary>
        protected override List<HarvestView> FilterItemsToDeleteRequestMessage(List<HarvestView> deletedItems)
        {
            return deletedItems.FindAll(harvest => harvest.HarvestDescription.IsCustom == 1);
        }
    }
}
