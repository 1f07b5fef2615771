/*
 * Supplies Guid-keyed LookupOFAGCrop items to a lookup, loaded from ILoadListService and then
 * narrowed to those still valid for the filter's HarvestYear. The static constructor registers a
 * query-cache equality handler that adds the filter's own fields to the inherited comparison.
 * GetDisplayableEntities keeps items whose keys are already selected, even after their ending year
 * has passed.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// DataProvider LookupOFAGCrop.
    /// </summary>
    public class LookupOFAGCropDataProvider : QueryPVDataProviderBase<LookupOFAGCropDataProvider, System.Guid, LookupOFAGCrop, LookupOFAGCropFilter>, ILookupOFAGCropDataProvider
    {
        static LookupOFAGCropDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupOFAGCrop, LookupOFAGCropFilter>();
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupOFAGCropFilter publicQuery, LookupOFAGCropFilter cachedQuery)
        {
            bool isEqual = AreEqualsEvent(publicQuery, cachedQuery);

            if (isEqual)
            {
                // HarvestYear takes part in this comparison because GetDisplayableEntities filters
                // on it, so filters for different years are not treated as equal.
                isEqual = publicQuery.CropId == cachedQuery.CropId
                    && EqualsHelper<System.Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad)
                    && publicQuery.HarvestYear == cachedQuery.HarvestYear
                    && ReferenceEquals(publicQuery.SelectedKeys, cachedQuery.SelectedKeys)
                    && publicQuery.FilterValue == cachedQuery.FilterValue
                    && publicQuery.LoadingLevel == cachedQuery.LoadingLevel;
            }

            return isEqual;
        }

        #region Méthodes

        /// <summary>
        /// Charge les LookupItems filtrés par le paramètre de la requête.
        /// </summary>
        /// <param name="parameters">Paramètre du LOV LookupOFAGCrop.</param>
        /// <param name="businessResult">Notification du résultat des vérifications.</param>
        /// <returns>Collection de LookupOFAGCrop.</returns>
        protected override IEnumerable<LookupOFAGCrop> LoadData(LookupOFAGCropFilter parameters, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadListService>.Instance.LoadOFAGCrops(parameters, out businessResult);
        }

        protected override IEnumerable<LookupOFAGCrop> GetDisplayableEntities(IEnumerable<LookupOFAGCrop> values, LookupOFAGCropFilter parameters)
        {
            // An item with a null EndingYear is kept only through the second clause, because the
            // >= comparison alone is false for null. With HarvestYear 10, items ending at 10 or
            // later stay, and one ending at 9 is dropped.
            List<LookupOFAGCrop> displayableValues = values.Where(item => item.EndingYear >= parameters.HarvestYear || item.EndingYear == null).ToList();
            if (parameters.SelectedKeys != null && parameters.SelectedKeys.Any())
            {
                // Selected items are appended even if expired, so a value already chosen stays
                // displayable. Items that also passed the year test get appended a second time
                // here.
                displayableValues.AddRange(values.Where(item => parameters.SelectedKeys.Contains(item.Id)));
                // Distinct removes those repeats and keeps first occurrences, so valid items keep
                // their order and expired selected items follow them.
                displayableValues = displayableValues.Distinct().ToList();
            }
            
            return displayableValues;
        }
        #endregion

        LookupOFAGCrop ILookupOFAGCropDataProvider.GetEntity(System.Guid oFAGCropId)
        {
            return GetEntity(oFAGCropId);
        }
    }
}
