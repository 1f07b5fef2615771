/*
 * Drives the methanation kind lookup control, whose entities are keyed by int. They are fetched
 * through the LookupOFAGMethanationKindDataProvider instance registered under its Description and
 * filtered by the module's parameters. They are listed in alphabetical order of name and shown as
 * that name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module pour le fonctionnement de la liste des types de méthanisation.
    /// </summary>
    public class LookupOFAGMethanationKindModule : UICustomLookupModule<LookupOFAGMethanationKindModule, LookupOFAGMethanationKind, int, LookupOFAGMethanationKindFilter>
    {
        #region Private Methods

        protected override LookupOFAGMethanationKind KeyToEntity(int key)
        {
            // Resolves one stored int key to its entity through the same provider instance the
            // list uses.
            return InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupOFAGMethanationKind> LoadEntities()
        {
            BusinessResult businessResult;

            // The module's Params.Entity serves as the filter passed to the provider.
            IEnumerable<LookupOFAGMethanationKind> entities = InstanceFor<LookupOFAGMethanationKindDataProvider>(LookupOFAGMethanationKindDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);
            // Violations are raised through ThrowBusinessResult, so sorting happens only on a
            // result without violations.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return entities.OrderBy(e => e.Name);
        }

        #endregion

        #region IUICustomLookupModule

        protected override string ViewToText(EntityViewBase<LookupOFAGMethanationKind> view)
        {
            return view.Entity.Name;
        }

        #endregion
    }
}
