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
    /// The advice tool partners the screens loaded (the loading lists keep those a partner lookup filter gives), by id.
    /// </summary>
    public class OADPartnerDataProvider : DataProviderBase<Guid, OADPartner, LookupOADPartnerFilter>
    {
        /// <summary>
        /// The description of the provider (of the Context scope).
        /// </summary>
        public static readonly BusinessDataProviderDescription<OADPartnerDataProvider> ContextDescription = new BusinessDataProviderDescription<OADPartnerDataProvider>(ComponentModel.ObjectScope.Context);

        /// <summary>
        /// Loads the entities of the filter through the loading lists' service (one list for the filter).
        /// </summary>
        protected override IEnumerable<OADPartner> LoadEntities(LookupOADPartnerFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            List<LookupLoadingEntity> loaded = ServiceProviderHelper<Lanlavik.PV.Core.ILoadService>.Instance.LoadEntities(new List<LookupFilterBase> { parameters }, out businessResult);
            return loaded == null ? null : loaded.Where(item => item.Entities != null).SelectMany(item => item.Entities.OfType<OADPartner>()).ToList();
        }
    }
}
