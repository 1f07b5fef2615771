using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Deletes fertilizers, identified by their Guid keys, through the input fertilizer service; read-only fertilizers
    /// are left out, and a deleted fertilizer is hidden in the list, as the other supplies' delete managers do.
    /// </summary>
    public class FertilizerDeleteManager : EntityDeleteManager<Common.Supply.Fertilizer.Fertilizer, FertilizerView, Guid>
    {
        /// <summary>
        /// Prefix used to find the texts of the delete confirmation dialog.
        /// </summary>
        public FertilizerDeleteManager(UIListModule<Common.Supply.Fertilizer.Fertilizer, FertilizerView> module) : base(module)
        {
            DeleteMessagesPath = "Core.Supply.Fertilizer";
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            businessResult = ServiceProviderHelper<IInputFertilizerService>.Instance.DeleteFertilizers(ids);
        }

        protected override string GetName(FertilizerView view)
        {
            return view.SupplyDescription.Name;
        }

        protected override void UpdateEntityView(FertilizerView view)
        {
            if (view.Entity.SupplyDescription.IsVisible != 0)
            {
                view.Entity.SupplyDescription.IsVisible = 0;
            }
            SupplyDescriptionView.IsVisibleProperty.RaiseProperty(view.SupplyDescription);
        }

        protected override List<FertilizerView> FilterItemsToDelete(List<FertilizerView> deletedItems)
        {
            return deletedItems.FindAll(fertilizer => !fertilizer.IsReadOnly);
        }
    }
}
