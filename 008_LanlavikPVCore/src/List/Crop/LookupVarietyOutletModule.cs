using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Module of the lookup of the outlets of a Farmstar variety (the OAD tab of the fertilizing screen).
    /// </summary>
    public class LookupVarietyOutletModule : UICustomLookupModule<LookupVarietyOutletModule, LookupVarietyOutlet, int, LookupVarietyOutletFilter>
    {
        /// <summary>The variety outlet of the key.</summary>
        protected override LookupVarietyOutlet KeyToEntity(int key)
        {
            return this.InstanceFor<LookupVarietyOutletDataProvider>().GetEntity(key);
        }

        /// <summary>The variety outlets of the filter entity.</summary>
        protected override IEnumerable<LookupVarietyOutlet> LoadEntities()
        {
            var res = this.InstanceFor<LookupVarietyOutletDataProvider>().GetEntities(Params.Entity);
            this.CheckBusinessResult(res);
            return res.Value;
        }

        /// <summary>The name of the variety outlet.</summary>
        protected override string ViewToText(EntityViewBase<LookupVarietyOutlet> view)
        {
            return view.Entity.Name;
        }
    }
}
