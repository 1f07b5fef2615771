/*
 * Builds a lookup list of domain users, each tagged with the id of the third linked to it, and
 * also exposes the SuperAdmin domain id and an empty method used for deployment tests. LoadUsers
 * first gathers users, either one by one from the ids in the filter or all at once for the current
 * domain, and returns null on the first business violation. It then reads a map from user to third
 * for the current domain in a single query and joins it to the users in memory. The businessResult
 * out parameter reports the violation from whichever lookup failed.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.UserDirectory;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// service n°2 :
    /// méthodes manipulant exclusivement des valeurs primitives ou des structures de données valeurs
    /// aucune référence à un type service étendu, aucun état interne
    /// </summary>
    public class LoadCommonService : ServiceBase, ILoadCommonService
    {

        #region [ Les méthodes relatives aux annuaires utilisateurs ]

        /// <summary>
        /// expose les utilisateurs du domaine, avec info : existence d'un tiers correspondant
        /// données pour lookup windows
        /// </summary>
        public PVUserCollection LoadUsers(UserFilter filter, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "filter.LoadingLevel");

            // Only the Id_And_Display level uses IdsToLoad, so that list is checked here and not
            // with the other parameters.
            if (filter.LoadingLevel == LoadingLevel.Id_And_Display)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "filter.IdsToLoad");
                // An empty id list returns an empty collection and a fresh BusinessResult at once,
                // without calling the directory or the database.
                if (filter.IdsToLoad.Count == 0)
                {
                    businessResult = new BusinessResult();
                    return new PVUserCollection();
                }
            }

            businessResult = new BusinessResult();

            var users = new List<User>();

            if (filter.LoadingLevel == LoadingLevel.Id_And_Display)
            {
                // Filtrage des utilisateurs avec les Ids fournis
                foreach (var userId in filter.IdsToLoad)
                {
                    // Each call overwrites businessResult. The first violation ends the method
                    // with null and drops the users already read.
                    var user = UserDirectoryManager.DirectoryService.GetUser(userId, out businessResult);

                    if (!businessResult.HasViolations())
                    {
                        users.Add(user);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                PVUserDirectoryService service = new PVUserDirectoryService();
                // The domain id comes from SqlQueryService, the same source as the @DomainId
                // parameter of the query below, so both lookups work on the same domain.
                users = service.GetUsers(SqlQueryService.GetCurrentDomainId(), false, out businessResult) as List<User>;
                if (businessResult.HasViolations())
                {
                    return null;
                }
            }


            // Chargement de l'id du tiers à partir de l'id utilisateur
            var usersToThirds = new Dictionary<Guid, Guid?>();
            using (Lanlavik.Progiciel.Data.Connect connect = new Connect())
            {

                connect.Open();
                // The left outer join keeps users that have no third, giving them a null ThirdId.
                // Dictionary.Add throws on a repeated user id, so the query must return at most
                // one row per user.
                string sqlCommand = @"
SELECT U.Id AS UserId, T.Id AS ThirdId
FROM PV.Users U 
   LEFT OUTER JOIN PV.Third T ON T.DomainId = U.DomainId AND T.UserId = U.Id
WHERE U.DomainId = @DomainId
 ";
                using (var sqlIdsCmd = connect.CreateSqlCommand(sqlCommand))
                {
                    sqlIdsCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (var dr = sqlIdsCmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            usersToThirds.Add(dr.GetGuidFromDataReader("UserId"), dr.GetNullableGuidFromDataReader("ThirdId"));
                        }
                    }
                }
            }

            var res = new PVUserCollection();
            foreach (var user in users)
            {
                var userLite = new PVUser
                {
                    Id = user.Id,
                    ClientId = user.ClientId,
                    Domain = user.Domain,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    Login = user.Login,
                    Email = user.Email,
                    IsRoot = user.IsRoot
                };
                Guid? thirdId;
                // When the user is not a key in the map, TryGetValue leaves thirdId null, so that
                // user gets no third.
                usersToThirds.TryGetValue(user.Id, out thirdId);
                userLite.ThirdId = thirdId;
                res.Add(userLite);
            }

            // For example, with ExcludeThirdId set to a third T, the user linked to T is removed.
            // Users with no third stay, because null does not equal T.
            if (!filter.ExcludeThirdId.IsNullOrEmpty())
            {
                res.RemoveAll(item => item.ThirdId == filter.ExcludeThirdId);
            }

            return res;
        }
        #endregion

        #region [ Domains ]

        /// <summary>
        /// retourne le domaine SuperAdmin Lanlavik
        /// </summary>
        public int LoadLanlavikDomainId(out BusinessResult businessResult)
        {
            // Delegates to PVContextService, which sets businessResult.
            return PVContextService.GetLanlavikDomain(out businessResult);
        }
        #endregion
        #region [ Management ]

        /// <summary>
        /// pour test déploiement
        /// </summary>
        public void LoadServiceFramework()
        {
        }
        #endregion
    }
}
