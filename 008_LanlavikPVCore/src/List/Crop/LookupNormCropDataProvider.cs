/*
 * Supplies Guid-keyed LookupNormCrop items to a lookup. LoadData fetches them from
 * ILoadListService. The static constructor installs a query-cache description whose handler
 * decides whether an incoming LookupNormCropFilter equals a cached one. An explicit
 * ILookupNormCropDataProvider.GetEntity forwards to the inherited GetEntity.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// DataProvider LookupNormCrop.
    /// </summary>
    public class LookupNormCropDataProvider : QueryPVDataProviderBase<LookupNormCropDataProvider, System.Guid, LookupNormCrop, LookupNormCropFilter>, ILookupNormCropDataProvider
    {
        static LookupNormCropDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupNormCrop, LookupNormCropFilter>();
            // The static constructor runs once for this closed type before its first use, so the
            // handler is registered on the shared description a single time.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupNormCropFilter publicQuery, LookupNormCropFilter cachedQuery)
        {
            bool isEqual = AreEqualsEvent(publicQuery, cachedQuery);

            if (isEqual)
            {
                // These checks run only when the inherited comparison has passed. SelectedKeys
                // must be the very same collection object, so two filters holding equal keys in
                // separate collections do not match.
                isEqual = publicQuery.CropId == cachedQuery.CropId
                    && EqualsHelper<System.Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad)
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
        /// <param name="parameters">Paramètre du LOV LookupNormCrop.</param>
        /// <param name="businessResult">Notification du résultat des vérifications.</param>
        /// <returns>Collection de LookupNormCrop.</returns>
        protected override IEnumerable<LookupNormCrop> LoadData(LookupNormCropFilter parameters, out BusinessResult businessResult)
        {
            // businessResult is filled by the service and handed back to the caller as is.
            return ServiceProviderHelper<ILoadListService>.Instance.LoadNormCrops(parameters, out businessResult);
        }

        #endregion

        LookupNormCrop ILookupNormCropDataProvider.GetEntity(System.Guid oFAGCropId)
        {
            return GetEntity(oFAGCropId);
        }
    }
}
