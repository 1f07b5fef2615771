/*
 * Supplies the crop choices for a lookup. The load step fetches crops from the list service and,
 * when that succeeds, appends a synthetic "all crops" entry whose id is Guid.Empty. The display
 * step takes the loaded values and keeps those that match the filter's data kind, are visible and
 * are not excluded, then sorts them. The static Description registers the provider with Main
 * scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>
    /// LookupAllCropDataProvider object.
    /// </summary>
    public class LookupAllCropDataProvider : DataProviderBase<Guid?, LookupAllCrop, LookupAllCropFilter>
    {
        /// <summary>
        /// Description LookupAllCropDataProvider
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupAllCropDataProvider> Description = new BusinessDataProviderDescription<LookupAllCropDataProvider>(Lanlavik.ComponentModel.ObjectScope.Main);

        #region DataProvider

        /// <summary>
        /// Loads Entities.
        /// </summary>
        /// <param name="parameters">The query.</param>
        /// <param name="loadingKind">Kind of the loading.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// Values.
        /// </returns>
        protected override IEnumerable<LookupAllCrop> LoadEntities(LookupAllCropFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // If the service call fails, this empty collection is returned, so there are no crops
            // and no "all crops" entry; the error is carried back in businessResult.
            LookupAllCropCollection values = new LookupAllCropCollection();
            businessResult = new BusinessResult();

            BusinessResult<LookupAllCropCollection> businessResultData = ServiceProviderHelper<ILoadListService>.Instance.LoadAllCrops(parameters);
            businessResult.Merge(businessResultData);
            if (businessResultData.IsSuccess)
            {
                values = businessResultData.Value;
                // The extra entry is marked visible, so the visibility check below keeps it.
                // Listing Guid.Empty in NotDisplayedCropIds would hide it.
                values.Add(new LookupAllCrop { Id = Guid.Empty, IsVisible = 1, IsAllCrop = 1, Name = ApplicationResources.Instance.GetString("Core.Supply.ActiveSubstance.InputActiveSubstanceForm.AllCrops") });
            }

            return values;
        }

        /// <summary>
        /// Gets the displayable entities all crop wathever LookupType and visibility.
        /// Keep all entities selected and potentialy visible.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>
        /// result values
        /// </returns>
        protected override IEnumerable<LookupAllCrop> GetDisplayableEntities(IEnumerable<LookupAllCrop> values, LookupAllCropFilter parameters)
        {
            List<LookupAllCrop> result = new List<LookupAllCrop>();

            // Filter entities according on parameters DataKinds
            if (parameters.DataKinds == DataKinds.User)
            {
                // Only an exact User or Referential value narrows the list; any other DataKinds
                // value, such as a combination of flags, keeps both kinds.
                values = values.Where(item => item.IsReferential == 0);
            }
            else if (parameters.DataKinds == DataKinds.Referential)
            {
                values = values.Where(item => item.IsReferential == 1);
            }

            foreach (LookupAllCrop crop in values)
            {
                if (crop.IsVisible == 1)
                {
                    // A null or empty exclusion list keeps every visible crop; otherwise crops
                    // whose Id appears in it are dropped.
                    if (parameters.NotDisplayedCropIds == null || !parameters.NotDisplayedCropIds.Any() || !parameters.NotDisplayedCropIds.Contains(crop.Id))
                    {
                        result.Add(crop);
                    }
                }
            }

            // The "all crops" entry (IsAllCrop 1) sorts first, then user crops (IsReferential 0)
            // before referential ones (1), each group by name, for example AllCrops, Barley(user),
            // Wheat(user), Oats(ref).
            return result.OrderByDescending(item => item.IsAllCrop).ThenBy(item => item.IsReferential).ThenBy(item => item.Name);
        }
        #endregion
    }
}
