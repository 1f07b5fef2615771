/*
 * Provides orchard planting date lookup entries for one harvest year. It loads them through
 * ILoadPACListService and caches them at application scope with Int16 keys. The cache equality
 * callback extends the base filter comparison with HarvestYearId, so a result cached for one
 * harvest year is never reused for a filter naming another. LoadData sends only the harvest year
 * to the service.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.PACList;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public sealed class LookupOrchardPlantingDateDataProvider : QueryPVDataProviderBase<LookupOrchardPlantingDateDataProvider, Int16, LookupOrchardPlantingDate, LookupOrchardPlantingDateFilter>
    {
        #region Static part

        static LookupOrchardPlantingDateDataProvider()
        {
            // First parameter must be the same as the type provided in ObjectCacheManager attribute
            Description.QueryCacheDescription = new QueryCacheDescription<Int16, LookupOrchardPlantingDate, LookupOrchardPlantingDateFilter>(ObjectScope.Application);
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupOrchardPlantingDateFilter>(QueryCacheDescriptionAreEqualsEvent);
        }

        #region QueryCacheDescription part

        private static bool QueryCacheDescriptionAreEqualsEvent(LookupOrchardPlantingDateFilter publicQuery, LookupOrchardPlantingDateFilter cachedQuery)
        {
            bool result = QueryPVDataProviderBase<LookupOrchardPlantingDateDataProvider, Int16, LookupOrchardPlantingDate, LookupOrchardPlantingDateFilter>.AreEqualsEvent(publicQuery, cachedQuery);
            // The harvest year is compared only when the base comparison already matches. For
            // example, two filters that are equal for the base but carry HarvestYearId 2 and 3
            // count as different queries and are loaded separately.
            if (result == true)
            {
                result = publicQuery.HarvestYearId == cachedQuery.HarvestYearId;
            }
            return result;
        }

        #endregion QueryCacheDescription part

        #endregion Static part

        #region Methods
        protected override IEnumerable<LookupOrchardPlantingDate> LoadData(LookupOrchardPlantingDateFilter query, out BusinessResult businessResult)
        {
            BusinessResult<List<LookupOrchardPlantingDate>> lookupOrchardPlantingDate = this.InstanceOf<ILoadPACListService>().LoadOrchardPlantingDates(query.HarvestYearId);
            // The service's own result object is returned directly rather than merged into a new
            // one, so the caller sees exactly the messages the service produced.
            businessResult = lookupOrchardPlantingDate;

            return lookupOrchardPlantingDate.Value;
        }

        #endregion
    }
}
