/*
 * Supplies preventive-measure lookup entries from the Cuaderno load service through a
 * session-scoped query cache, using the same filter-equality rule as the base class. The full list
 * is loaded regardless of the filter. GetDisplayableEntities then uses the filter's
 * AlreadyAffectedIds to hide measures that are already assigned.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class LookupPreventiveMeasureDataProvider : QueryPVDataProviderBase<LookupPreventiveMeasureDataProvider, short, LookupPreventiveMeasure, LookupPreventiveMeasureFilter>
    {
        #region Static

        static LookupPreventiveMeasureDataProvider()
        {
            // The cache lives as a session singleton, and the handler registered on the next line
            // decides whether two filters are treated as the same query.
            Description.QueryCacheDescription = new Lanlavik.Data.QueryCacheDescription<short, LookupPreventiveMeasure, LookupPreventiveMeasureFilter>(Lanlavik.ComponentModel.ObjectScope.SessionSingleton);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescriptionAreEqualsEvent;
        }

        private static bool QueryCacheDescriptionAreEqualsEvent(LookupPreventiveMeasureFilter queryA, LookupPreventiveMeasureFilter queryB)
        {
            return AreEqualsEvent(queryA, queryB);
        }

        #endregion

     
        #region LoadData

        protected override IEnumerable<LookupPreventiveMeasure> LoadData(LookupPreventiveMeasureFilter query, out Lanlavik.Data.BusinessResult businessResult)
        {
            // No filtering happens at load time; the whole list comes back, and exclusions are
            // applied later in GetDisplayableEntities.
            Lanlavik.Data.BusinessResult<List<LookupPreventiveMeasure>> result = Lanlavik.ServiceModel.ServiceProviderHelper<ILoadCuadernoService>.Instance.LoadAllPreventiveMeasures();

            businessResult = result;
            return result.Value;
        }

        #endregion

        #region GetDisplayableEntities

        protected override IEnumerable<LookupPreventiveMeasure> GetDisplayableEntities(IEnumerable<LookupPreventiveMeasure> values, LookupPreventiveMeasureFilter parameters)
        {
            // A null AlreadyAffectedIds means nothing is excluded. Otherwise each entry whose Id
            // is in the collection is dropped: values with ids 1 to 5 and AlreadyAffectedIds {3,
            // 5} give 1, 2 and 4. The Where is lazy, so it reads the collection when the result is
            // enumerated.
            if (parameters.AlreadyAffectedIds != null)
            {
                return values.Where(x => !parameters.AlreadyAffectedIds.Contains(x.Id));
            }
            else
            {
                return values;
            }
        }

        #endregion
    }
}
