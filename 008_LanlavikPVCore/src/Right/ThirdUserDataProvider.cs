using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// The users of the thirds the screens loaded (the loading lists keep those a third user lookup filter gives), by user.
    /// </summary>
    public class ThirdUserDataProvider : DataProviderBase<Guid, ThirdUser, LookupThirdUserFilter>
    {
        /// <summary>
        /// The description of the provider (of the Context scope).
        /// </summary>
        public static readonly BusinessDataProviderDescription<ThirdUserDataProvider> ContextDescription = new BusinessDataProviderDescription<ThirdUserDataProvider>(ComponentModel.ObjectScope.Context);

        /// <summary>
        /// Loads the entities of the filter through the loading lists' service (one list for the filter).
        /// </summary>
        protected override IEnumerable<ThirdUser> LoadEntities(LookupThirdUserFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            List<LookupLoadingEntity> loaded = ServiceProviderHelper<Lanlavik.PV.Core.ILoadService>.Instance.LoadEntities(new List<LookupFilterBase> { parameters }, out businessResult);
            return loaded == null ? null : loaded.Where(item => item.Entities != null).SelectMany(item => item.Entities.OfType<ThirdUser>()).ToList();
        }

        /// <summary>
        /// A third's user is kept by the id of the user.
        /// </summary>
        protected override Guid EntityToKey(ThirdUser entity)
        {
            return entity.UserId.GetValueOrDefault();
        }
    }
}
