/*
 * Lookup control for OAD phyto entries. It shows each entry by name, resolves a single key through
 * LookupOADPhytoDataProvider, and loads the list with the current filter, passing the resulting
 * business result to CheckBusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class LookupOADPhytoModule : UICustomLookupModule<LookupOADPhytoModule, LookupOADPhyto, LookupOADPhytoView, Int32, LookupOADPhytoFilter>
    {
        protected override string ViewToText(LookupOADPhytoView view)
        {
            return view.Entity.Name;
        }

        protected override LookupOADPhyto KeyToEntity(Int32 key)
        {
            return InstanceFor<LookupOADPhytoDataProvider>().GetEntity(key);
        }

        protected override IEnumerable<LookupOADPhyto> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity is passed as the filter, so the provider's rights, category and
            // selected-key filtering decide which entries the lookup lists.
            IEnumerable<LookupOADPhyto> result = InstanceFor<LookupOADPhytoDataProvider>().GetEntities(Params.Entity, out businessResult);
            CheckBusinessResult(businessResult);
            return result;
        }
    }
}
