/*
 * Drives a lookup control over farming kinds. Both key resolution and list loading get the shared
 * LookupFarmingKindDataProvider through InstanceFor with its Description, and each entry's Name is
 * its display text.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
	public class LookupFarmingKindModule : UICustomLookupModule<LookupFarmingKindModule, LookupFarmingKind, FarmingKind, LookupFarmingKindFilter>
	{
        #region Handmade
        protected override string ViewToText(EntityViewBase<LookupFarmingKind> view)
        {
            // Reads view.Entity directly, so a view with no entity throws here.
            return view.Entity.Name;
        }

        protected override LookupFarmingKind KeyToEntity(FarmingKind key)
        {
            LookupFarmingKindDataProvider dataProvider = InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description);
            // Resolves the key through the provider, so the session cache set up there can serve
            // the entity.
            return dataProvider.GetEntity(key);
        }

        protected override IEnumerable<LookupFarmingKind> LoadEntities()
        {
            LookupFarmingKindDataProvider dataProvider = InstanceFor<LookupFarmingKindDataProvider>(LookupFarmingKindDataProvider.Description);
            BusinessResult result;
            // The cast picks the GetEntities declared on QueryBusinessDataProviderBase, whose two
            // filter type arguments are both LookupFarmingKindFilter. Params.Entity is the filter
            // passed in.
            IEnumerable<LookupFarmingKind> farmingKinds = ((QueryBusinessDataProviderBase<LookupFarmingKindDataProvider, FarmingKind, LookupFarmingKind, LookupFarmingKindFilter, LookupFarmingKindFilter>)dataProvider).GetEntities(Params.Entity, out result);
            // Throws on violations before returning, so callers never get a list that came with
            // errors.
            if (result.HasViolations()) ThrowBusinessResult(result);
            return farmingKinds;
        }
        #endregion
    }
}
