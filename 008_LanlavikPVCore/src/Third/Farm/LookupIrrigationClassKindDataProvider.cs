using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// The irrigation class kinds of the farms (the farm description's irrigation class), loaded through the list service
    /// and kept by id.
    /// </summary>
    public class LookupIrrigationClassKindDataProvider : DataProviderBase<int, LookupIrrigationClassKind, LookupIrrigationClassKindFilter>
    {
        /// <summary>
        /// The irrigation class kinds of the filter (those of its ids when it names some).
        /// </summary>
        protected override IEnumerable<LookupIrrigationClassKind> LoadEntities(LookupIrrigationClassKindFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            BusinessResult<LookupIrrigationClassKindCollection> result = ServiceProviderHelper<ILoadListService>.Instance.LoadIrrigationClassKind(parameters);
            businessResult = result;
            return result.Value;
        }

        /// <summary>
        /// The key of an irrigation class kind: its id.
        /// </summary>
        protected override int EntityToKey(LookupIrrigationClassKind entity)
        {
            return entity.Id;
        }
    }
}
