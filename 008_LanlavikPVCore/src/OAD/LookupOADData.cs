using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.OAD;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.OAD
{
    /// <summary>
    /// The advice tool partners of the partner lookup, loaded through the loading lists' service (one list for the filter).
    /// </summary>
    public static class LookupOADPartnerData
    {
        public static IEnumerable<LookupOADPartner> Get(LookupOADPartnerFilter filter) => LookupOADContractData.Load<LookupOADPartner>(filter);
    }

    /// <summary>
    /// The connected services (contracts) of an advice tool partner, loaded through the loading lists' service.
    /// </summary>
    public static class LookupOADContractData
    {
        public static IEnumerable<LookupOADContract> Get(Guid? partnerId) => Load<LookupOADContract>(new LookupOADContractFilter { PartnerId = partnerId });

        internal static List<TEntity> Load<TEntity>(LookupFilterBase filter)
        {
            List<LookupLoadingEntity> loaded = ServiceProviderHelper<ILoadService>.Instance.LoadEntities(new List<LookupFilterBase> { filter }, out BusinessResult _);
            return loaded == null ? new List<TEntity>() : loaded.Where(item => item.Entities != null).SelectMany(item => item.Entities.OfType<TEntity>()).ToList();
        }
    }
}
