/*
 * Supplies a lookup's values as the names of the growth stages that the growth stage data provider
 * returns for the lookup parameters' entity.
 */
using Lanlavik.PV.Common.List.Crop;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupGrowthStageReferentialModule : Common.Lookup.LookupValueModule<LookupGrowthStageReferentialModule, string, LookupGrowthStageFilter>
    {
        protected override IEnumerable<string> LoadData()
        {
            return GetValuesOf<LookupGrowthStage>(InstanceFor<LookupGrowthStageDataProvider>().GetEntities(Params.Entity, out _), (growthStage) => growthStage.Name);
        }
    }
}
