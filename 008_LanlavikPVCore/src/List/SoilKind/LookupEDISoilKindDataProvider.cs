using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Fournisseur de données pour la liste SIG type de sol EDI.
    /// </summary>
    public class LookupEDISoilKindDataProvider : QueryPVDataProviderBase<LookupEDISoilKindDataProvider,int, LookupEDISoilKind, LookupEDISoilKindFilter>
    {
        #region Static constructor

        /// <summary>
        /// Constructeur statique.
        /// </summary>
        static LookupEDISoilKindDataProvider()
        {
            // Cache entries are scoped per entity, so cached results are reused only while the
            // filter compares equal through the handler registered below.
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupEDISoilKind, LookupEDISoilKindFilter>(ObjectScope.Entity);
            // Without this handler, only the base criteria would be compared and a query with
            // different DataKinds could be answered from the cache.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Teste si les criitères de chargement demandés correspondent à ceux précédemment chargés.
        /// </summary>
        /// <param name="publicQuery">Paramètres de l'interrogation.</param>
        /// <param name="cachedQuery">Paramètres de l'interrogation associés aux entités du cache.</param>
        /// <returns>True si les deux objets Query sont "égaux", false sinon.</returns>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupEDISoilKindFilter publicQuery, LookupEDISoilKindFilter cachedQuery)
        {
            bool equalsQuery;
            // The base comparison runs first; DataKinds is checked only when the base criteria
            // already match, so both must agree for the cache to be reused.
            equalsQuery = AreEqualsEvent(publicQuery, cachedQuery);
            if (equalsQuery)
                equalsQuery = publicQuery.DataKinds == cachedQuery.DataKinds;

            return equalsQuery;
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Convertit les paramètres de l'interrogation pour le cache.
        /// </summary>
        /// <param name="publicQuery">Paramètres de l'interrogation.</param>
        /// <returns>Paramètres de l'interrogation réduits pour le cache.</returns>
        protected override LookupEDISoilKindFilter ConvertToCachedQuery(LookupEDISoilKindFilter publicQuery)
        {

            // The query is passed through unchanged, so every criterion the base keeps is also
            // part of the cache key.
            return base.ConvertToCachedQuery(publicQuery);
        }

        /// <summary>
        /// Charge l'ensemble des entités depuis le serveur ou le web service.
        /// </summary>
        /// <param name="query">Paramètres de l'interrogation.</param>
        /// <param name="businessResult">Résultat des opérations qui ont pu être faites lors du chargement.</param>
        /// <returns>Ensemble des entités.</returns>
        protected override IEnumerable<LookupEDISoilKind> LoadData(LookupEDISoilKindFilter query, out BusinessResult businessResult)
        {
            // The business result comes straight from the service; callers have to inspect it for
            // violations, because an empty list alone does not mean failure.
            return ServiceProviderHelper<ILoadListService>.Instance.LoadEDISoilKinds(query, out businessResult);
        }

        /// <summary>
        /// Retourne la liste des entités visibles dans la liste des valeurs déroulantes.
        /// </summary>
        /// <param name="values">Liste de toutes les entités.</param>
        /// <param name="parameters">Paramètres de l'interrogation.</param>
        /// <returns>Entités visibles.</returns>
        protected override IEnumerable<LookupEDISoilKind> GetDisplayableEntities(IEnumerable<LookupEDISoilKind> values, LookupEDISoilKindFilter parameters)
        {
            // Every cached entry is shown, with no visibility filter, sorted by name only.
            return values.OrderBy(item => item.Name);
        }

        /// <summary>
        /// Retourne l'entité qui correspond aux paramètres de l'interrogation.
        /// </summary>
        /// <param name="query">Paramètres de l'interrogation.</param>
        /// <param name="cachedEntities">Entités du cache.</param>
        /// <returns>Entité si elle existe, null sinon.</returns>
        protected override LookupEDISoilKind GetEntityByQuery(LookupEDISoilKindFilter query, IEnumerable<LookupEDISoilKind> cachedEntities)
        {
            // A name lookup against the cache applies only to minimal-level queries that carry a
            // filter value. In every other case null is returned and the base falls back to its
            // own resolution.
            if (query.LoadingLevel == LoadingLevel.Minimal && query.FilterValue != null)
                return cachedEntities.FirstOrDefault(ediSoilKind => ediSoilKind.Name == query.FilterValue);
            return null;
        }

        #endregion
    }
}
