/*
 * Supplies the rootstock names for a lookup list. It fetches the entities through the
 * LookupRootstockDataProvider obtained by its ContextDescription, using Params.Entity as the
 * filter.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Rootstock;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Rootstock
{

    public class LookupRootstockReferentialModule : LookupValueModule<LookupRootstockReferentialModule, string, LookupRootstockFilter>
    {
        protected override IEnumerable<string> LoadData()
        {
            BusinessResult businessResult;

            var dataProvider = this.InstanceFor<LookupRootstockDataProvider>(LookupRootstockDataProvider.ContextDescription);
            IEnumerable<LookupRootstock> values = dataProvider.GetEntities(Params.Entity, out businessResult);
            // The business result is checked before any projection. Each loaded entity then
            // contributes its Name through GetValuesOf.
            CheckBusinessResult(businessResult);

            return GetValuesOf<LookupRootstock>(values, r => r.Name);
        }
    }

}
