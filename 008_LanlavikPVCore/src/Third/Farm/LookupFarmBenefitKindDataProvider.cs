using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Data provider for the lookups of farm benefit kinds
    /// </summary>
    public class LookupFarmBenefitKindDataProvider : QueryPVDataProviderBase<LookupFarmBenefitKindDataProvider, int, LookupFarmBenefitKind, LookupFarmBenefitKindFilter>
    {
        #region Constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static LookupFarmBenefitKindDataProvider()
        {
            // Results are cached per session.
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupFarmBenefitKind, LookupFarmBenefitKindFilter>(ObjectScope.Session);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// QueryCacheDescription_AreEqualsEvent
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFarmBenefitKindFilter publicQuery, LookupFarmBenefitKindFilter cachedQuery)
        {
            // The service loads every benefit kind whatever the filter, so the first loaded list
            // serves every filter.
            return true;
        }

        #endregion Constructors

        #region Implements DataProviderBase methods

        /// <summary>
        /// <see cref="QueryPVDataProviderBase{TDataObject, TKey, TEntity, TFilter}.LoadData"/>
        /// </summary>
        protected override IEnumerable<LookupFarmBenefitKind> LoadData(LookupFarmBenefitKindFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The filter is not sent: the service gives all the benefit kinds, sorted by name.
            BusinessResult<LookupFarmBenefitKindCollection> result = ServiceProviderHelper<ILoadThirdService>.Instance.LoadFarmBenefitKinds();
            businessResult.Merge(result);

            return result.Value;
        }

        /// <summary>
        /// The benefit kinds loaded but those the filter excludes.
        /// </summary>
        protected override IEnumerable<LookupFarmBenefitKind> GetDisplayableEntities(IEnumerable<LookupFarmBenefitKind> values, LookupFarmBenefitKindFilter parameters)
        {
            return parameters?.ExcludedIds == null ? values : values.Where(kind => !parameters.ExcludedIds.Contains(kind.Id));
        }

        #endregion Implements DataProviderBase methods
    }
}
