/*
 * Builds the list of chart kinds offered to the user from the user's function rights rather than
 * from a service. The Plot kind is always offered. Each granted right adds further kinds. Results
 * are cached per session. Cache equality uses the base comparison.
 */
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// LookupChartKind Data Provider
    /// </summary>
    public class LookupChartKindDataProvider : Common.DataProvider.QueryPVDataProviderBase<LookupChartKindDataProvider, ChartKind, LookupChartKind, LookupChartKindFilter>
    {
        /// <summary>
        /// The static constructor runs once per type. It installs the session-scoped cache
        /// description and its equality handler before any load.
        /// </summary>
        static LookupChartKindDataProvider()
        {
            Description.QueryCacheDescription =
                new QueryCacheDescription<ChartKind, LookupChartKind, LookupChartKindFilter>(ComponentModel.ObjectScope.Session);

            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;

        }

        #region Methods

        /// <summary>
        /// Method called by the base for the queries
        /// </summary>
        /// <param name="query">personal query</param>
        /// <param name="businessResult">businessResult</param>
        /// <returns>Data Result</returns>
        protected override IEnumerable<LookupChartKind> LoadData(LookupChartKindFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // Each right is looked up by its string identifier with RightKind.Enable; the two
            // results decide which extra entries follow.
            var isHarvesteconomicRight = FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "143", RightKind.Enable);
            var isOperationRight = FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "276", RightKind.Enable);
            var chartsKind = new List<LookupChartKind>();
            // Plot is added unconditionally, so the list is never empty. Display names are read
            // from resource keys.
            chartsKind.Add(new LookupChartKind
            {
                Id = ChartKind.Plot,
                Name = ResourcesString.GetString("ReferenceResources.PV_System.%Activity%.ChartKind.Plot")
            });
            // The first right adds two kinds together, Economic then Operation.
            if (isHarvesteconomicRight)
            {
                chartsKind.Add(new LookupChartKind
                {
                    Id = ChartKind.Economic,
                    Name = ResourcesString.GetString("ReferenceResources.PV_System.%Activity%.ChartKind.Economic")
                });
                chartsKind.Add(new LookupChartKind
                {
                    Id = ChartKind.Operation,
                    Name = ResourcesString.GetString("ReferenceResources.PV_System.%Activity%.ChartKind.Operation")
                });
            }

            // The second right adds HarvestEconomic on its own. With both rights the list holds
            // four kinds in this order: Plot, Economic, Operation, HarvestEconomic. With neither
            // right it holds Plot alone.
            if (isOperationRight)
            {
                chartsKind.Add(new LookupChartKind
                {
                    Id = ChartKind.HarvestEconomic,
                    Name = ResourcesString.GetString("ReferenceResources.PV_System.%Activity%.ChartKind.HarvestEconomic")
                });
            }
           

            // The query filter is never read, so the result depends only on the rights checked
            // above.
            return chartsKind;

        }
        #endregion

        /// <summary>
        /// Delegates to the base equality test for cached queries.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupChartKindFilter publicQuery, LookupChartKindFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }
    }
}
