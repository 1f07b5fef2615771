/*
 * Deletes crops for the crop list through overrides that the base EntityDeleteManager calls.
 * GetName gives each crop's name from its description. DeleteEntities sends all collected Guid ids
 * to the crop input service in one call and returns that service's business result.
 * UpdateEntityView keeps the crop's view and marks it Archived instead of removing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Delete manager for <see cref="CropView"/>.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class CropDeleteManager : EntityDeleteManager<Common.List.Crop.Crop, CropView, Guid>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CropDeleteManager"/> class.
        /// </summary>
        /// <param name="module">The list module.</param>
        public CropDeleteManager(UIListModule<Common.List.Crop.Crop, CropView> module)
            : base(module)
        {
            // path pour les libellés Des messages d'erreur
            DeleteMessagesPath = "Core.List.Crop.%Activity%";
        }

        protected override string GetName(CropView view)
        {
            return view.CropDescription.Name;
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            businessResult = ServiceProviderHelper<IInputCropService>.Instance.DeleteCrops(ids);
        }

        /// <summary>
        /// A null view is skipped. The entity is set to Archived only when it is not Archived
        /// already. The IsVisible change is raised on the description view in both cases, so bound
        /// controls re-read the value.
        /// </summary>
        protected override void UpdateEntityView(CropView view)
        {
            if (view != null)
            {
                if (view.Entity.CropDescription.IsVisible != (short)VisibilityType.Archived)
                {
                    view.Entity.CropDescription.IsVisible = (short)VisibilityType.Archived;
                }

                CropDescriptionView.IsVisibleProperty.RaiseProperty(view.CropDescription);
            }
        }
    }
}
