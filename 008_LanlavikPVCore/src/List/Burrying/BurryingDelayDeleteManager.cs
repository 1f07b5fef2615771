/*
 * Plugs burying-delay specifics into the generic entity delete manager. The constructor sets the
 * message path and entity name. The overrides supply a view's display name, send the selected ids
 * to the input service for deletion, and mark a view as no longer visible.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Core.List.Burrying.InputBurrying;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary> 
    /// Classe permettant de gérer la suppression de la liste des BurryingDelays
    /// </summary>
    /// <pdoc>
    /// <chapters>EntityDeleteManager~Shared/Suppression/EntityDeleteManager</chapters>
    /// </pdoc>
    public class BurryingDelayDeleteManager : EntityDeleteManager<BurryingDelay, BurryingDelayView, Guid>
    {
        public BurryingDelayDeleteManager(UIListModule<BurryingDelay, BurryingDelayView> module)
            : base(module)
        {
            DeleteMessagesPath = "Core.List.Burrying";
            Entity = nameof(BurryingDelay);
        }

        protected override string GetName(BurryingDelayView view)
        {
            return view.Name;
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // The service fills businessResult, and it is handed back to the caller through the
            // out parameter as is.
            ServiceProviderHelper<IInputBurryingDelayService>.Instance.DeleteBurryingDelays(ids, out businessResult);
        }

        protected override void UpdateEntityView(BurryingDelayView view)
        {
            // A null view is ignored.
            if (view != null)
            {
                // The write is skipped when IsVisible is already 0.
                if (view.Entity.IsVisible != 0)
                {
                    view.Entity.IsVisible = 0;
                }
                // The property notification is raised even when IsVisible was already 0, so bound
                // controls refresh either way.
                BurryingDelayView.IsVisibleProperty.RaiseProperty(view);
            }
        }
    }
}
