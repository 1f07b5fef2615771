using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.OAD;

namespace Lanlavik.PV.Core.OAD
{
    /// <summary>
    /// The advice tool contracts the screens loaded (the loading lists keep those a contract lookup filter gives), by id.
    /// </summary>
    public class OADContractDataProvider : DataProviderBase<Guid, OADContract, LookupOADContractFilter>
    {
        /// <summary>
        /// The description of the provider (of the Context scope).
        /// </summary>
        public static readonly BusinessDataProviderDescription<OADContractDataProvider> ContextDescription = new BusinessDataProviderDescription<OADContractDataProvider>(ComponentModel.ObjectScope.Context);

        /// <summary>
        /// Loads the entities of the filter through the loading lists' service (one list for the filter).
        /// </summary>
        protected override IEnumerable<OADContract> LoadEntities(LookupOADContractFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            List<LookupLoadingEntity> loaded = ServiceProviderHelper<Lanlavik.PV.Core.ILoadService>.Instance.LoadEntities(new List<LookupFilterBase> { parameters }, out businessResult);
            return loaded == null ? null : loaded.Where(item => item.Entities != null).SelectMany(item => item.Entities.OfType<OADContract>()).ToList();
        }
    }
}
