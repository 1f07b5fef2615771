using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.Wanaka.Lookups;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Wanaka.Lookups
{
  /// <summary>
  /// Module used to manage the lookup list of <see cref="WanakaOrganicFertilizer"/>.
  /// </summary>
  public sealed class LookupOrganicFertilizerModule : UICustomLookupModule<LookupOrganicFertilizerModule, WanakaOrganicFertilizer, int, WanakaOrganicFertilizerFilter>
  {
    /// <summary>
    /// Convert the specified id into an instance of <see cref="WanakaOrganicFertilizer"/>.
    /// </summary>
    /// <param name="key">Entity id to be converted into <see cref="WanakaOrganicFertilizer"/>.</param>
    /// <returns>The instance of <see cref="WanakaOrganicFertilizer"/> corresponding to the specified identifier.</returns>
    protected override WanakaOrganicFertilizer KeyToEntity(int key)
    {
      // Resolves through the shared provider cache rather than querying per key.
      return InstanceFor<LookupOrganicFertilizerDataProvider>(LookupOrganicFertilizerDataProvider.Description).GetEntity(key);
    }

    /// <summary>
    /// View used to convert the selected value into its representation.
    /// </summary>
    /// <param name="view"><see cref="WanakaOrganicFertilizer"/> view to be converted.</param>
    /// <returns>The text corresponding to the object.</returns>
    protected override string ViewToText(EntityViewBase<WanakaOrganicFertilizer> view)
    {
      // Throws if view.Entity is null; the displayed text is the fertilizer name.
      return view.Entity.Name;
    }

    /// <summary>
    /// Load the list of <see cref="WanakaOrganicFertilizer"/> entities.
    /// </summary>
    /// <returns>All the <see cref="WanakaOrganicFertilizer"/> in database.</returns>
    protected override IEnumerable<WanakaOrganicFertilizer> LoadEntities()
    {
      BusinessResult businessResult;
      // Params.Entity carries the offer id used to narrow the list; an empty id shows all
      // fertilizers.
      var result = InstanceFor<LookupOrganicFertilizerDataProvider>(LookupOrganicFertilizerDataProvider.Description).GetEntities(Params.Entity, out businessResult);
      // A failed result is reported but the method still returns whatever the provider gave,
      // possibly null.
      CheckBusinessResult(businessResult);
      return result;
    }
  }
}
