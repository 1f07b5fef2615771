/*
 * Lets the user pick a grassing kind for a planted-grape parcel from a list fetched through
 * LookupGrassingKindDataProvider, sorted by name, with each entry shown as its name.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    /// <summary>
    /// Objet de saisie de "Aspect mélange" d'une parcelle plantée vigne
    /// </summary>
    public class LookupGrassingKindModule : UICustomLookupModule<LookupGrassingKindModule, LookupGrassingKind, int, LookupGrassingKindFilter>
    {
        #region Overrides

        /// <summary>
        /// Resolves a stored key back to its entity by asking the provider directly, without going
        /// through the loaded list.
        /// </summary>
        protected override LookupGrassingKind KeyToEntity(int key)
        {
            var lookupGrassingKindProvider = InstanceFor<LookupGrassingKindDataProvider>();
            LookupGrassingKind entity = lookupGrassingKindProvider.GetEntity(key);
            return entity;
        }

        protected override IEnumerable<LookupGrassingKind> LoadEntities()
        {
            var lookupGrassingKindTypeProvider = InstanceFor<LookupGrassingKindDataProvider>();
            BusinessResult businessResult;
            // The module's current Params.Entity is passed as the filter, and the business result
            // goes to CheckBusinessResult before the entries are sorted.
            var lookupPlantedGrapeGrassingAspects = lookupGrassingKindTypeProvider.GetEntities(Params.Entity, out businessResult);
            CheckBusinessResult(businessResult);
            return lookupPlantedGrapeGrassingAspects.OrderBy(e => e.Name);
        }

        protected override string ViewToText(EntityViewBase<LookupGrassingKind> view)
        {
            return view.Entity.Name;
        }
        #endregion
    }
}
