/*
 * Supplies hemp cultivation destinations for a given harvest year through the PAC list service.
 * The results are cached per session, with one cache entry for each harvest year.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.PACList;
using Lanlavik.ServiceModel;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Data provider of <see cref="LookupHempCultivationDestination"/>
    /// </summary>
    public sealed class LookupHempCultivationDestinationDataProvider
        : Common.DataProvider.QueryPVDataProviderBase<LookupHempCultivationDestinationDataProvider, short, LookupHempCultivationDestination, LookupHempCultivationDestinationFilter>
    {
        #region Constructors
        static LookupHempCultivationDestinationDataProvider()
        {
            // Static setup runs once per type and attaches the session-scoped cache description
            // with the equality handler defined below.
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupHempCultivationDestination, LookupHempCultivationDestinationFilter>(ComponentModel.ObjectScope.Session);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescriptionAreEqualsEvent;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Two filters match only when the base comparison succeeds and their HarvestYearId values
        /// are equal. The year test runs only after the base check passes.
        /// </summary>
        private static bool QueryCacheDescriptionAreEqualsEvent(LookupHempCultivationDestinationFilter publicQuery, LookupHempCultivationDestinationFilter cachedQuery)
        {
            bool req = AreEqualsEvent(publicQuery, cachedQuery);
            if (req)
            {
                req = publicQuery.HarvestYearId.Equals(cachedQuery.HarvestYearId);
            }

            return req;
        }

        /// <inheritdoc/>
        protected override IEnumerable<LookupHempCultivationDestination> LoadData(LookupHempCultivationDestinationFilter query, out BusinessResult businessResult)
        {
            // Only HarvestYearId from the query is passed to the service.
            var list = this.InstanceOf<ILoadPACListService>().LoadHempCultivationDestinations(query.HarvestYearId);
            // The service result itself is returned as the business result, so its messages reach
            // the caller unchanged, while Value supplies the entries.
            businessResult = list;
            return list.Value;
        }

        #endregion

    }
}
