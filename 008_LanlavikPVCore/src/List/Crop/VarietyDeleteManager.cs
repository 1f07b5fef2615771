/*
 * Deletes the selected varieties by id through IInputCropService, names each one by its Name in
 * messages, and takes message texts from the crop activity path.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lanlavik.PV.Core.List.Crop
{
    public class VarietyDeleteManager : EntityDeleteManager<Variety, VarietyView, System.Guid>
    {
        public VarietyDeleteManager(ReadOnlyCollection<VarietyView> deletedItems)
            : base(deletedItems)
        {
            this.DeleteMessagesPath = "Core.List.Crop.%Activity%";
            this.Entity = "Variety";
        }

        protected override void DeleteEntities(List<System.Guid> ids, out BusinessResult businessResult)
        {
            // The out parameter is assigned first; the service's own out result then replaces it.
            businessResult = new BusinessResult();
            ServiceProviderHelper<IInputCropService>.Instance.DeleteVarieties(ids, out businessResult);
        }

        protected override string GetName(VarietyView view)
        {
            return view.Name;
        }

        /// <summary>
        /// For a non-null view, sets IsVisible to 0 only when it is not already 0. The IsVisible
        /// change is raised in every case so that bindings refresh.
        /// </summary>
        protected override void UpdateEntityView(VarietyView view)
        {
            if (view != null)
            {
                if (view.Entity.IsVisible != 0)
                {
                    view.Entity.IsVisible = 0;
                }
                VarietyView.IsVisibleProperty.RaiseProperty(view);
            }
        }
    }
}
