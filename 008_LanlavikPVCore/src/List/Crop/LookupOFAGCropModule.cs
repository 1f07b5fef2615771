using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Lookup of the OFAG crops (the Swiss federal office of agriculture's crop list the PER data of a plot names).
    /// </summary>
    public class LookupOFAGCropModule : UICustomLookupModule<LookupOFAGCropModule, LookupOFAGCrop, System.Guid, LookupOFAGCropFilter>
    {
        protected override IEnumerable<LookupOFAGCrop> LoadEntities()
        {
            BusinessResult businessResult;
            var result = InstanceFor<LookupOFAGCropDataProvider>().GetEntities(Params.Entity, out businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
            return result;
        }

        protected override LookupOFAGCrop KeyToEntity(System.Guid key)
        {
            return InstanceFor<LookupOFAGCropDataProvider>().GetEntity(key);
        }

        protected override string ViewToText(EntityViewBase<LookupOFAGCrop> view)
        {
            return view.Entity.Name;
        }
    }
}
