using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    /// Delete manager for <see cref="GrowthStageView"/>.
    /// </summary>
   [EditorBrowsable(EditorBrowsableState.Never)]
    public class GrowthStageDeleteManager : EntityDeleteManager<GrowthStage, GrowthStageView, Guid>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GrowthStageDeleteManager"/> class.
        /// </summary>
        /// <param name="deletedItems">The items to delete.</param>
        public GrowthStageDeleteManager(ReadOnlyCollection<GrowthStageView> deletedItems)
            : base(deletedItems)
        {
            // path pour les libellés Des messages d'erreur
            DeleteMessagesPath = "Core.List.Crop.%Activity%";

            // Names the entity used in the error message labels.
            Entity = "GrowthStage";
        }

        /// <summary>
        /// The service fills a result created here, so businessResult is never null for the caller.
        /// </summary>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            ServiceProviderHelper<IInputCropService>.Instance.DeleteGrowthStages(ids, out businessResult);
        }

        protected override string GetName(GrowthStageView view)
        {
            return view.Name;
        }

        /// <summary>
        /// Only records the deleted name; the view itself is left unchanged.
        /// </summary>
        protected override void UpdateEntityView(GrowthStageView view)
        {
            NameList.Add(view.Name);
        }
    }
}
