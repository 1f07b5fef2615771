/*
 * Supplies the environmental certifications for lookups by asking the third-party load service for
 * the whole list. Results go through a query cache scoped to the session. The cache's equality
 * handler treats any two filters as equal, and LoadData ignores its filter too, so every query for
 * this lookup resolves to the same full list.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Data provider for the lookups of environmental certifications
    /// </summary>
    public class LookupEnvironmentalCertificationDataProvider : QueryPVDataProviderBase<LookupEnvironmentalCertificationDataProvider, short, LookupEnvironmentalCertification, LookupEnvironmentalCertificationFilter>
    {
        #region Constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static LookupEnvironmentalCertificationDataProvider()
        {
            // This is set in the static constructor, so the cache description is configured once
            // for the type before any instance uses it.
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupEnvironmentalCertification, LookupEnvironmentalCertificationFilter>(ObjectScope.Session);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// QueryCacheDescription_AreEqualsEvent
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupEnvironmentalCertificationFilter publicQuery, LookupEnvironmentalCertificationFilter cachedQuery)
        {
            // Returning true makes every incoming filter match a cached one, which fits LoadData
            // returning the same list whatever the filter holds.
            return true;
        }

        #endregion Constructors

        #region Implements DataProviderBase methods

        /// <summary>
        /// <see cref="QueryPVDataProviderBase{TDataObject, TKey, TEntity, TFilter}.LoadData"/>
        /// </summary>
        protected override IEnumerable<LookupEnvironmentalCertification> LoadData(LookupEnvironmentalCertificationFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The service result is merged into the out result, so its violations reach the
            // caller, and its value is returned unchanged.
            BusinessResult<List<LookupEnvironmentalCertification>> result = ServiceProviderHelper<ILoadThirdService>.Instance.LoadEnvironmentalCertifications();
            businessResult.Merge(result);

            return result.Value;
        }

        #endregion Implements DataProviderBase methods
    }
}
