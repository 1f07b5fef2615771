using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Module of the lookup of the Farmstar varieties (the OAD tab of the fertilizing screen).
    /// </summary>
    public class LookupFarmstarVarietyModule : UICustomLookupModule<LookupFarmstarVarietyModule, LookupFarmstarVariety, int, LookupFarmstarVarietyFilter>
    {
        /// <summary>The Farmstar variety of the key.</summary>
        protected override LookupFarmstarVariety KeyToEntity(int key)
        {
            return this.InstanceFor<LookupFarmstarVarietyDataProvider>().GetEntity(key);
        }

        /// <summary>The Farmstar varieties of the filter entity.</summary>
        protected override IEnumerable<LookupFarmstarVariety> LoadEntities()
        {
            var res = this.InstanceFor<LookupFarmstarVarietyDataProvider>().GetEntities(Params.Entity);
            this.CheckBusinessResult(res);
            return res.Value;
        }

        /// <summary>The name of the Farmstar variety.</summary>
        protected override string ViewToText(EntityViewBase<LookupFarmstarVariety> view)
        {
            return view.Entity.Name;
        }
    }
}
