using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// The lookup of the OFAG crops (the crop description's OFAG crop), loaded through their data provider as the norm crops
    /// are.
    /// </summary>
    public class LookupOFAGCropModule : UICustomLookupModule<LookupOFAGCropModule, LookupOFAGCrop, System.Guid, LookupOFAGCropFilter>
    {
        #region Methods

        /// <summary>The text shown for an OFAG crop: its name.</summary>
        protected override string ViewToText(EntityViewBase<LookupOFAGCrop> view)
        {
            return view.Entity.Name;
        }

        /// <summary>The OFAG crops of the lookup's filter, by name.</summary>
        protected override IEnumerable<LookupOFAGCrop> LoadEntities()
        {
            BusinessResult result;
            IEnumerable<LookupOFAGCrop> items = InstanceFor<LookupOFAGCropDataProvider>().GetEntities(Params.Entity, out result);
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }

            return items.OrderBy(e => e.Name);
        }

        /// <summary>The OFAG crop of a key, through the provider (its cached entity).</summary>
        protected override LookupOFAGCrop KeyToEntity(System.Guid key)
        {
            return InstanceFor<LookupOFAGCropDataProvider>().GetEntity(key);
        }

        #endregion
    }
}
