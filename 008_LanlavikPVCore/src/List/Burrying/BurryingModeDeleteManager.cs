/*
 * Supplies the burying-mode-specific parts of a delete flow that the generic EntityDeleteManager
 * base drives. The constructor sets the message path and entity name, GetName gives each view's
 * display name, and DeleteEntities sends the ids to IInputBurryingModeService. When the base asks
 * for a view to be updated, this class hides the entity instead of removing it.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Burrying.InputBurrying;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Mode d'enfouissement.
    /// </summary>
    public class BurryingModeDeleteManager : EntityDeleteManager<BurryingMode, BurryingModeView, Guid>
    {
        /// <inheritdoc/>
        public BurryingModeDeleteManager(UIListModule<BurryingMode, BurryingModeView> module)
            : base(module)
        {
            this.DeleteMessagesPath = "Core.List.Burrying";
            this.Entity = "BurryingMode";
        }

        /// <inheritdoc/>
        protected override string GetName(BurryingModeView view)
        {
            return view.Name;
        }

        /// <inheritdoc/>
        protected override void DeleteEntities(List<Guid> ids, out Data.BusinessResult businessResult)
        {
            // The whole id list goes to the service in a single call, and the service fills
            // businessResult.
            ServiceModel.ServiceProviderHelper<IInputBurryingModeService>.Instance.DeleteBurryingModes(ids, out businessResult);
        }

        /// <inheritdoc/>
        protected override void UpdateEntityView(BurryingModeView view)
        {
            if (view != null)
            {
                // The flag is written only when it is not already False, but the notification
                // below is raised in both cases.
                if (view.Entity.IsVisible != BoolShort.False)
                {
                    view.Entity.IsVisible = BoolShort.False;
                }

                // Raising the notification every time makes bound UI re-read IsVisible even when
                // the value did not change.
                BurryingModeView.IsVisibleProperty.RaiseProperty(view);
            }
        }
    }
}
