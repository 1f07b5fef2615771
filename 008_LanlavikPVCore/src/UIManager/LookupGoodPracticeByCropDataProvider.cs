using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.UIManager
{
    /// <summary>
    /// The good practices of the crops the screens loaded (the loading lists keep those a good practice filter gives), by id.
    /// </summary>
    public class LookupGoodPracticeByCropDataProvider : DataProviderBase<short, LookupGoodPractice, LookupGoodPracticeFilter>
    {
        /// <summary>
        /// The description of the provider (of the Context scope).
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupGoodPracticeByCropDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupGoodPracticeByCropDataProvider>(ComponentModel.ObjectScope.Context);

        /// <summary>
        /// Loads the good practices of the filter through the loading lists' service (one list for the filter).
        /// </summary>
        protected override IEnumerable<LookupGoodPractice> LoadEntities(LookupGoodPracticeFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            List<LookupLoadingEntity> loaded = ServiceProviderHelper<Lanlavik.PV.Core.ILoadService>.Instance.LoadEntities(new List<LookupFilterBase> { parameters }, out businessResult);
            return loaded == null ? null : loaded.Where(item => item.Entities != null).SelectMany(item => item.Entities.OfType<LookupGoodPractice>()).ToList();
        }
    }
}
