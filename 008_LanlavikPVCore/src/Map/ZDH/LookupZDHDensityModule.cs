/*
 * Lookup module for ZDH densities. It shows each entry by its Name and resolves single keys and
 * full lists through LookupZDHDensityDataProvider.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Map.ZDH
{
  public class LookupZDHDensityModule : UICustomLookupModule<LookupZDHDensityModule, LookupZDHDensity, int, LookupZDHDensityFilter>
  {
    ///<inheritdoc />
    protected override string ViewToText(EntityViewBase<LookupZDHDensity> view)
    {
      return view.Entity.Name;
    }

    ///<inheritdoc />
    protected override LookupZDHDensity KeyToEntity(int key)
    {
      // A single key is resolved through the provider's GetEntity, which goes through the
      // provider's query cache setup.
      return InstanceFor<LookupZDHDensityDataProvider>(LookupZDHDensityDataProvider.Description).GetEntity(key);
    }

    ///<inheritdoc />
    protected override IEnumerable<LookupZDHDensity> LoadEntities()
    {
      BusinessResult businessResult;
      // Loads with the filter held in Params.Entity; violations are raised through
      // CheckBusinessResult before the entities are returned.
      IEnumerable<LookupZDHDensity> entities = InstanceFor<LookupZDHDensityDataProvider>(LookupZDHDensityDataProvider.Description).GetEntities(Params.Entity, out businessResult);
      CheckBusinessResult(businessResult);
      return entities;
    }
  }
}
