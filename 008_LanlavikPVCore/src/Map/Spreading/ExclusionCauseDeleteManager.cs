/*
 * Deletes exclusion causes through the generic entity delete manager. The constructor sets the
 * message resource path and the entity key. DeleteEntities sends all requested ids to the
 * exclusion cause service in one filter. GetName supplies the display name, falling back to a
 * localized label for unnamed causes.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class ExclusionCauseDeleteManager : EntityDeleteManager<ExclusionCause, ExclusionCauseView, Guid>
    {
        public ExclusionCauseDeleteManager(ReadOnlyCollection<ExclusionCauseView> views)
            : base(views)
        {
            DeleteMessagesPath = "Core.Map.Spreading";
            Entity = "ExclusionCause";
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            var filter = new ExclusionCauseFilter();
            // Copying the ids into a HashSet drops duplicates before the single service call.
            filter.Ids = new HashSet<Guid>(ids);
            businessResult = ServiceProviderHelper<IInputExclusionCauseService>.Instance.Delete(filter);
        }

        protected override string GetName(ExclusionCauseView view)
        {
            // A name for which IsNullOrEmpty holds is replaced by the localized unnamed label, so
            // messages do not show a blank name.
            if (view.Name.IsNullOrEmpty())
                return ApplicationResources.Instance.GetString("Core.Map.Spreading.Message.UnnamedExclusionCause");
            return view.Name;
        }
    }
}
