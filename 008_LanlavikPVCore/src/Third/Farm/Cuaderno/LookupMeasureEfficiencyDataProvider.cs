/*
 * Supplies the measure-efficiency lookup entries by asking the Cuaderno load service for the full
 * list, and sets up a session-scoped query cache for them. Whether two filters count as the same
 * query is decided by the base class's AreEqualsEvent.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class LookupMeasureEfficiencyDataProvider : QueryPVDataProviderBase<LookupMeasureEfficiencyDataProvider, short, LookupMeasureEfficiency, LookupMeasureEfficiencyFilter>
    {
        #region Static

        static LookupMeasureEfficiencyDataProvider()
        {
            // The cache lives as a session singleton, and the handler registered on the next line
            // decides whether two filters are treated as the same query.
            Description.QueryCacheDescription = new Lanlavik.Data.QueryCacheDescription<short, LookupMeasureEfficiency, LookupMeasureEfficiencyFilter>(Lanlavik.ComponentModel.ObjectScope.SessionSingleton);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescriptionAreEqualsEvent;
        }

        private static bool QueryCacheDescriptionAreEqualsEvent(LookupMeasureEfficiencyFilter queryA, LookupMeasureEfficiencyFilter queryB)
        {
            return AreEqualsEvent(queryA, queryB);
        }

        #endregion

        #region LoadData

        protected override IEnumerable<LookupMeasureEfficiency> LoadData(LookupMeasureEfficiencyFilter query, out Lanlavik.Data.BusinessResult businessResult)
        {
            // The filter is not used here: the service returns every entry. Its business result is
            // passed straight out, so callers see any load error next to the value.
            Lanlavik.Data.BusinessResult<List<LookupMeasureEfficiency>> result = Lanlavik.ServiceModel.ServiceProviderHelper<ILoadCuadernoService>.Instance.LoadAllMeasureEfficiencies();

            businessResult = result;
            return result.Value;
        }

        #endregion
    }
}
