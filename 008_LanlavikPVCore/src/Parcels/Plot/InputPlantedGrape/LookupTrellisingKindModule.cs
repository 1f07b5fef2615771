/*
 * Lets the user pick a trellising kind for a planted-grape parcel. Entries come from
 * LookupTrellisingKindDataProvider and are sorted and shown by name. A stored key is turned back
 * into an entity through the same provider.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    /// <summary>
    /// Objet de saisie de "Type de palissage" d'une parcelle plantée vigne
    /// </summary>
    public class LookupTrellisingKindModule : UICustomLookupModule<LookupTrellisingKindModule, LookupTrellisingKind, int, LookupTrellisingKindFilter>
    {
        #region Overrides

        protected override LookupTrellisingKind KeyToEntity(int key)
        {
            var lookupTrellisingKindProvider = InstanceFor<LookupTrellisingKindDataProvider>();
            LookupTrellisingKind entity = lookupTrellisingKindProvider.GetEntity(key);
            return entity;
        }

        protected override IEnumerable<LookupTrellisingKind> LoadEntities()
        {
            var lookupTrellisingKindTypeProvider = InstanceFor<LookupTrellisingKindDataProvider>();
            BusinessResult businessResult;
            var lookupPlantedGrapeTrellisingAspects = lookupTrellisingKindTypeProvider.GetEntities(Params.Entity, out businessResult);
            // ThrowBusinessResult is reached only when HasViolations is true; otherwise the
            // entries go on to be sorted.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
            // OrderBy sorts ascending by Name and runs lazily, only when the list is enumerated.
            return lookupPlantedGrapeTrellisingAspects.OrderBy(e => e.Name);
        }

        protected override string ViewToText(EntityViewBase<LookupTrellisingKind> view)
        {
            return view.Entity.Name;
        }
        #endregion
    }
}
