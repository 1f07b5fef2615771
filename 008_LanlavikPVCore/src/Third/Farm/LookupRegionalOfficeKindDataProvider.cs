using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Data provider of the kinds of regional office (the farm screen's list, which the loading list manager fills).
    /// </summary>
    public class LookupRegionalOfficeKindDataProvider : QueryPVDataProviderBase<LookupRegionalOfficeKindDataProvider, int, LookupRegionalOfficeKind, LookupRegionalOfficeKindFilter>
    {
        /// <summary>
        /// Loads the kinds of regional office from the list service.
        /// </summary>
        /// <param name="query">The filter.</param>
        /// <param name="businessResult">The result of the service call.</param>
        /// <returns>The kinds loaded.</returns>
        protected override IEnumerable<LookupRegionalOfficeKind> LoadData(LookupRegionalOfficeKindFilter query, out BusinessResult businessResult)
        {
            BusinessResult<LookupRegionalOfficeKindCollection> result = ServiceProviderHelper<ILoadListService>.Instance.LoadRegionalOfficeKind(query);
            businessResult = result;
            return result.Value;
        }
    }
}
