/*
 * Backs a PAC crop lookup control. Both the entity list and single keys are resolved through
 * LookupPACCropDataProvider, and each entry is shown by its name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class LookupPACCropModule :
        UICustomLookupModule<LookupPACCropModule, LookupPACCrop, System.Guid, LookupPACCropFilter>
    {
        #region Methods

        protected override IEnumerable<LookupPACCrop> LoadEntities()
        {
            BusinessResult businessResult;

            // Params.Entity is the filter passed to the provider. Any business violation is thrown
            // instead of returning the list.
            var result = InstanceFor<LookupPACCropDataProvider>().GetEntities(Params.Entity, out businessResult);

            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }  

            return result;
        }

        protected override LookupPACCrop KeyToEntity(System.Guid key)
        {
            return InstanceFor<LookupPACCropDataProvider>().GetEntity(key);
        }

		/// <summary>
		/// The text shown for an entry is the crop name only.
		/// </summary>
		protected override string ViewToText(EntityViewBase<LookupPACCrop> view)
		{
			return view.Entity.Name;
		}

        #endregion Methods
    }
}
