using System;
using System.Collections.Generic;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Data provider pour UserRole.
    /// </summary>
    /// <since>V26R1 - 25/03/2025 - Création</since>
    /// <seealso cref="QueryPVDataProviderBase{TDataProvider, TId, Role, TQuery}" />
    public class UserRoleDataProvider : QueryPVDataProviderBase<UserRoleDataProvider, Guid, Role, UserRoleFilter>
    {
        /// <summary>
        /// Initializes the <see cref="UserRoleDataProvider"/> class.
        /// </summary>
        /// <since>V26R1 - 25/03/2025 - Création</since>
        static UserRoleDataProvider()
        {
            // The query cache is set up once per type in the static constructor. It is scoped to
            // the module, so cached role lists are shared by every user of this provider within
            // one module and are not shared across modules.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, Role, UserRoleFilter>(Lanlavik.ComponentModel.ObjectScope.Module);
            // The handler below replaces plain filter equality for cache lookups. Without it, two
            // queries differing only by Directory could return the same cached result.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Two filters count as the same cached query only if the base comparison AreEqualsEvent
        /// accepts them and their Directory values are also equal. Directory is compared with ==,
        /// so two null directories match each other.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(UserRoleFilter publicQuery, UserRoleFilter cachedQuery)
        {
            bool result = AreEqualsEvent(publicQuery, cachedQuery);

            // Directory is only checked when the base comparison already succeeds, so a mismatch
            // there returns false before Directory is read.
            if (result)
            {
                result = publicQuery.Directory == cachedQuery.Directory;
            }

            return result;
        }

        #region IMPLEMENTATION QueryBusinessDataProviderBase
        /// <summary>
        /// Recherche des données.
        /// </summary>
        /// <param name="query">Le query.</param>
        /// <param name="businessResult">résultat metier.</param>
        /// <returns>Une liste de <see cref="Role"/> data.</returns>
        /// <since>V26.0R1 - 25/03/2025 - Création</since>
        protected override IEnumerable<Role> LoadData(UserRoleFilter query, out BusinessResult businessResult)
        {
            // The third-loading service is resolved on every load rather than kept in a field.
            // Whatever instance the ServiceProviderHelper hands out at call time is the one used.
            var _service = ServiceProviderHelper<ILoadThirdService>.Instance;
            // The service fills businessResult itself, and the roles it returns become the cached
            // content for this filter.
            return _service.LoadRoles(query, out businessResult);
        }
        #endregion IMPLEMENTATION QueryBusinessDataProviderBase
    }
}
