/*
 * Supplies the chart kinds for a lookup, built in memory from resource strings rather than read
 * from a store. The static constructor registers a multi-context query cache once for the type and
 * sends its filter comparison to the base AreEqualsEvent. LoadData then returns either four
 * entries or none, depending on a function right read from FunctionManager.Instance.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows.Rights;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// DataProvider des lookups des genres de graphique
    /// </summary>
    public class LookupPERChartKindDataProvider : QueryPVDataProviderBase<
        LookupPERChartKindDataProvider,
        PERChartKind,
        LookupPERChartKind,
        LookupPERChartKindFilter>
    {
        static LookupPERChartKindDataProvider()
        {
            // A static constructor runs once per type, so every instance of the provider shares
            // this single cache description.
            Description.QueryCacheDescription = new QueryCacheDescription<PERChartKind, LookupPERChartKind, LookupPERChartKindFilter>(Lanlavik.ComponentModel.ObjectScope.MultiContext);

            // A cached result is reused for a new filter whenever the base AreEqualsEvent reports
            // the two filters as equal.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        protected override IEnumerable<LookupPERChartKind> LoadData(LookupPERChartKindFilter query, out BusinessResult businessResult)
        {
            // Every path returns this empty BusinessResult, so no business error is ever reported
            // from here.
            businessResult = new BusinessResult();
            // Any right type other than None for code "275" enables the list.
            bool canManageSuisseBilanz = !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "275");

            List<LookupPERChartKind> result = new List<LookupPERChartKind>();
            // Without the right the list stays empty, and the filter query is not read at all.
            if (canManageSuisseBilanz)
            {
                // Entries are added in a fixed order (Global, PER, SuissBilanz, PLVH), which is
                // the order the list returns.
                result.Add(new LookupPERChartKind { Id = PERChartKind.Global, Name = ResourcesString.GetString("ReferenceResources.PV_System.PERChartKind.Global") });
                result.Add(new LookupPERChartKind { Id = PERChartKind.PER, Name = ResourcesString.GetString("ReferenceResources.PV_System.PERChartKind.PER") });
                result.Add(new LookupPERChartKind { Id = PERChartKind.SuissBilanz, Name = ResourcesString.GetString("ReferenceResources.PV_System.PERChartKind.SuissBilanz") });
                result.Add(new LookupPERChartKind { Id = PERChartKind.PLVH, Name = ResourcesString.GetString("ReferenceResources.PV_System.PERChartKind.PLVH") });
            }

            return result;
        }

        /// <summary>
        /// The handler is static because the static constructor registers it.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupPERChartKindFilter publicQuery, LookupPERChartKindFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }
    }
}
