/*
 * Lists crop names for a lookup. It fetches crop entities through the crop data provider using the
 * lookup's current filter, then reduces each one to its Name string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupCropReferentialModule : Lanlavik.PV.Common.Lookup.LookupValueModule<LookupCropReferentialModule, string, Lanlavik.PV.Common.List.Crop.LookupCropFilter>
    {

        protected override IEnumerable<string> LoadData()
        {
            Data.BusinessResult businessResult;
            // Params.Entity is the lookup's current filter, and it is sent as the query.
            IEnumerable<Common.List.Crop.LookupCrop> cropList = this.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            return GetValuesOf<Common.List.Crop.LookupCrop>(cropList, (crop) => crop.Name);
        }
    }
}
