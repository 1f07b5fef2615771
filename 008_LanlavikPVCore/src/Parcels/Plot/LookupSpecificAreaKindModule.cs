/*
 * Backs a lookup for specific area kinds. LoadEntities fetches the list for the current filter,
 * KeyToEntity resolves a stored int key, and ViewToText shows each entry by Name, all through the
 * LifeTime-scoped data provider.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// LookupSpecificAreaKindModule class
    /// </summary>
    public class LookupSpecificAreaKindModule : LookupModuleBase<LookupSpecificAreaKindModule, LookupSpecificAreaKind, EntityViewBase<LookupSpecificAreaKind>, int, LookupSpecificAreaKindFilter, EntityViewBase<LookupSpecificAreaKindFilter>>
    {
        /// <summary>
        /// Loads entities.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupSpecificAreaKind> LoadEntities()
        {
            var result = InstanceFor<LookupSpecificAreaKindDataProvider>(LookupSpecificAreaKindDataProvider.Description).GetEntities(this.Params.Entity);

            // Only a result with violations raises an exception; other messages are ignored and
            // the value is returned.
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }

            return result.Value;
        }

        protected override LookupSpecificAreaKind KeyToEntity(int key)
        {
            // Key resolution uses the base provider's GetEntity, which the provider does not
            // override.
            return InstanceFor<LookupSpecificAreaKindDataProvider>(LookupSpecificAreaKindDataProvider.Description).GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupSpecificAreaKind> view)
        {
            // Entries display Name, whereas the SIE kind lookup displays ShortName.
            return view.Entity.Name;
        }
    }
}
