/*
 * Drives the fodder kind lookup control. Entities are fetched through the
 * LookupFodderKindDataProvider instance registered under its Description and filtered by the
 * module's parameters. They are listed in alphabetical order of name and displayed by that name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Fertilizing.Fodder;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module pour le fonctionnement de la liste des types de fourrage.
    /// </summary>
    public class LookupFodderKindModule : UICustomLookupModule<LookupFodderKindModule, LookupFodderKind, System.Guid, LookupFodderKindFilter>
    {
        #region Private Methods

        protected override LookupFodderKind KeyToEntity(System.Guid key)
        {
            // Resolves one stored Guid to its entity through the same provider instance the list
            // uses.
            return this.InstanceFor<LookupFodderKindDataProvider>(LookupFodderKindDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupFodderKind> LoadEntities()
        {
            BusinessResult businessResult;

            // Params.Entity is passed as the filter, so the current and affected fodder kind ids
            // it carries decide which rows come back.
            IEnumerable<LookupFodderKind> entities = InstanceFor<LookupFodderKindDataProvider>(LookupFodderKindDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);
            // Violations are raised through ThrowBusinessResult before any sorting is done.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return entities.OrderBy(e => e.Name);
        }

        #endregion

        #region IUICustomLookupModule

        protected override string ViewToText(EntityViewBase<LookupFodderKind> view)
        {
            return view.Entity.Name;
        }

        #endregion
    }
}
