using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Third;
using Lanlavik.ServiceModel;


namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// DataProvider associé au lookup LookupThirdUser
    /// </summary>
    public class LookupThirdUserDataProvider : QueryPVDataProviderBase<LookupThirdUserDataProvider, Guid, LookupThirdUser, LookupThirdUserFilter>
    {
        /// <summary>
        /// Constructeur Statique
        /// </summary>
        static LookupThirdUserDataProvider()
        {
            // The cache has application scope, so one cache serves the whole process and is built
            // once by this static constructor.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupThirdUser, LookupThirdUserFilter>(ObjectScope.Application);
            // Cache hits depend on this comparison, so every filter field that changes the service
            // result must be checked here.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }
        /// <summary>
        /// Compare la query avec une query mise en cache
        /// </summary>
        /// <param name="targetQuery">Query souhaitée par l'utilisateur</param>
        /// <param name="cachedQuery">Query mise en cache</param>
        /// <returns>Retourne vrai si les paramètres sont égaux</returns>
        /// <remarks>Doit être propagée sur la fonction de Query héritée </remarks>
        private static Boolean QueryCacheDescription_AreEqualsEvent(LookupThirdUserFilter targetQuery, LookupThirdUserFilter cachedQuery)
        {
            // AttachedThirdIds is set to null in cached queries and applied by
            // GetDisplayableEntities, so it is left out of the comparison; the Guid lists are
            // compared by value.
            return
            EqualsHelper<Guid>.AreEquals(targetQuery.CompanyIds, cachedQuery.CompanyIds) &&
            EqualsHelper<Guid>.AreEquals(targetQuery.FarmGroupIds, cachedQuery.FarmGroupIds) &&
            targetQuery.FilterValue == cachedQuery.FilterValue &&
            EqualsHelper<Guid>.AreEquals(targetQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
            targetQuery.LoadingLevel == cachedQuery.LoadingLevel &&
            targetQuery.UserRoleId == cachedQuery.UserRoleId &&
            targetQuery.UserRoleKind == cachedQuery.UserRoleKind;
        }

        /// <summary>
        /// Convertit la query en query utilisable en cache (virer les id des objets parents dont le cache n'a pas besoin)
        /// </summary>
        /// <param name="publicQuery">Query destinée aux appels web métier</param>
        /// <returns>Retourne la query locale au cache</returns>
        protected override LookupThirdUserFilter ConvertToCachedQuery(LookupThirdUserFilter publicQuery)
        {
            // The copy from the base class is changed, and publicQuery keeps its AttachedThirdIds
            // for GetDisplayableEntities.
            LookupThirdUserFilter result = base.ConvertToCachedQuery(publicQuery);
            // Attached third ids are removed after loading, so they are left out of the cached
            // query and two queries that differ only in them can share one cached load.
            result.AttachedThirdIds = null;
            return result;
        }

        /// <summary>
        /// Passe toutes les entrées lors de l'appel à cette fonction
        /// </summary>
        /// <param name="values">Entités retournées par la couche métier</param>
        /// <param name="parameters">Paramètres de la query</param>
        /// <returns>Retourne toutes les entités retournées par la couche métier non passées dans la liste des ids à exclure</returns>
        protected override IEnumerable<LookupThirdUser> GetDisplayableEntities(IEnumerable<LookupThirdUser> values, LookupThirdUserFilter parameters)
        {
            // Exclusion happens here, after caching. For example, with 10 users loaded and
            // AttachedThirdIds holding the ThirdIds of 3 of them, 7 users are shown.
            List<LookupThirdUser> filtered = new List<LookupThirdUser>();
            foreach (LookupThirdUser item in values)
            {
                // A null or empty list excludes nothing, so every loaded user is shown.
                if (parameters.AttachedThirdIds != null && parameters.AttachedThirdIds.Any())
                {
                    // Contains runs once per item, so the cost grows with users times excluded
                    // ids.
                    if (!parameters.AttachedThirdIds.Contains(item.ThirdId))
                        filtered.Add(item);
                }
                else
                    filtered.Add(item);
            }
            return filtered;
        }

        /// <summary>
        /// Appelle la couche métier pour la récupération des données
        /// </summary>
        /// <param name="query">query métier pour les appels web ou autres</param>
        /// <param name="businessResult">Résultat pour l'appel metier</param>
        /// <returns>Retourne les données résultats de la query</returns>
        protected override IEnumerable<LookupThirdUser> LoadData(LookupThirdUserFilter query, out BusinessResult businessResult)
        {
            // businessResult passes back to the base class unchanged, which lets it see service
            // errors.
            return ServiceProviderHelper<ILoadThirdService>.Instance.LoadThirdUsers(query, out businessResult);
        }

        /// <summary>
        /// Recherche d'une entité dans la collection
        /// En lookup, le loading level Real retourne 1 seul résultat contrairement à tous les autres
        /// </summary>
        /// <returns>Retourne l'entité associée à query</returns>
        protected override LookupThirdUser GetEntityByQuery(LookupThirdUserFilter query, IEnumerable<LookupThirdUser> cachedEntities)
        {
            // Cas sélection sur saisie utilisateur 
            if (query.LoadingLevel == LoadingLevel.Real && query.FilterValue != null)
            {
                // This matches LastName exactly and is case-sensitive; the first match wins when
                // names repeat, and no match returns null.
                return cachedEntities.FirstOrDefault(item => item.LastName == query.FilterValue);
            }
            // A null result is returned for every loading level other than Real, and also when
            // FilterValue is null.
            return null;
        }
    }
}
