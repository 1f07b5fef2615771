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
    /// The roles of the users the screens loaded (the loading lists keep those a user role filter gives), by id.
    /// </summary>
    public class RoleDataProvider : DataProviderBase<Guid, UserRole, UserRoleFilter>
    {
        /// <summary>
        /// The description of the provider (of the Context scope).
        /// </summary>
        public static readonly BusinessDataProviderDescription<RoleDataProvider> ContextDescription = new BusinessDataProviderDescription<RoleDataProvider>(ComponentModel.ObjectScope.Context);

        /// <summary>
        /// Loads the entities of the filter through the loading lists' service (one list for the filter).
        /// </summary>
        protected override IEnumerable<UserRole> LoadEntities(UserRoleFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            List<LookupLoadingEntity> loaded = ServiceProviderHelper<Lanlavik.PV.Core.ILoadService>.Instance.LoadEntities(new List<LookupFilterBase> { parameters }, out businessResult);
            return loaded == null ? null : loaded.Where(item => item.Entities != null).SelectMany(item => item.Entities.OfType<UserRole>()).ToList();
        }
    }
}
