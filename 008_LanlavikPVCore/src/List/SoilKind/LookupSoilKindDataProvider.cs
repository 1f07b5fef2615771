using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.SoilKind;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Fournisseur de données pour la liste SIG type de sol
    /// </summary>
    public class LookupSoilKindDataProvider : QueryPVDataProviderBase<LookupSoilKindDataProvider,Guid,LookupSoilKind,LookupSoilKindFilter>
    {
        #region Static constructor

        /// <summary>
        /// Constructeur statique.
        /// </summary>
        static LookupSoilKindDataProvider()
        {
            // The cache is scoped per entity. Equality below also covers the city and the level-2
            // region, because the list depends on location.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid,LookupSoilKind,LookupSoilKindFilter>(Lanlavik.ComponentModel.ObjectScope.Entity);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Teste si les criitères de chargement demandés correspondent à ceux précédemment chargés.
        /// </summary>
        /// <param name="publicQuery">Paramètres de l'interrogation.</param>
        /// <param name="cachedQuery">Paramètres de l'interrogation associés aux entités du cache.</param>
        /// <returns>True si les deux objets Query sont "égaux", false sinon.</returns>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupSoilKindFilter publicQuery, LookupSoilKindFilter cachedQuery)
        {
            bool equalsQuery;
            // The location criteria are compared only when the base criteria match. A change in
            // DataKinds, CityId or RegionLevel2Code forces a reload.
            equalsQuery = AreEqualsEvent(publicQuery, cachedQuery);
            if (equalsQuery)
                equalsQuery = publicQuery.DataKinds == cachedQuery.DataKinds
                              && publicQuery.CityId == cachedQuery.CityId
                              && publicQuery.RegionLevel2Code == cachedQuery.RegionLevel2Code;
            return equalsQuery;
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Charge l'ensemble des entités depuis le serveur ou le web service.
        /// </summary>
        /// <param name="query">Paramètres de l'interrogation.</param>
        /// <param name="businessResult">Résultat des opérations qui ont pu être faites lors du chargement.</param>
        /// <returns>Ensemble des entités.</returns>
        protected override IEnumerable<LookupSoilKind> LoadData(LookupSoilKindFilter query, out BusinessResult businessResult)
        {
            return this.InstanceOf<ILoadListService>().LoadSoilKinds(query, out businessResult);
        }

        /// <summary>
        /// Retourne la liste des entités visibles dans la liste des valeurs déroulantes.
        /// </summary>
        /// <param name="values">Liste de toutes les entités.</param>
        /// <param name="parameters">Paramètres de l'interrogation.</param>
        /// <returns>Entités visibles.</returns>
        protected override IEnumerable<LookupSoilKind> GetDisplayableEntities(IEnumerable<LookupSoilKind> values, LookupSoilKindFilter parameters)
        {
            // At the full level, hidden items stay in the list when they are among SelectedKeys,
            // so a value that is already chosen but now hidden can still be displayed. A null
            // SelectedKeys simply keeps the visible items.
            if (parameters.LoadingLevel == LoadingLevel.Full)
            {
                List<LookupSoilKind> result = new List<LookupSoilKind>();
                foreach (LookupSoilKind item in values)
                    if ((item.IsVisible == 1) || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id)))
                        result.Add(item);

                return result.OrderBy(item => item.Name);
            }

            // Outside the full level, only visible items are listed, ordered by IsSystem and then
            // by name. Since IsSystem is compared numerically, entries with the lower value come
            // first.
            return values.Where(item => item.IsVisible == 1).OrderBy(item => item.IsSystem).ThenBy(item => item.Name);
        }

        /// <summary>
        /// Retourne l'entité qui correspond aux paramètres de l'interrogation.
        /// </summary>
        /// <param name="query">Paramètres de l'interrogation.</param>
        /// <param name="cachedEntities">Entités du cache.</param>
        /// <returns>Entité si elle existe, null sinon.</returns>
        protected override LookupSoilKind GetEntityByQuery(LookupSoilKindFilter query, IEnumerable<LookupSoilKind> cachedEntities)
        {
            // Only minimal-level queries with a filter value are resolved by an exact,
            // case-sensitive name match in the cache. The first match wins when names are
            // duplicated.
            if (query.LoadingLevel == LoadingLevel.Minimal && query.FilterValue != null)
                return cachedEntities.FirstOrDefault(soilKind => soilKind.Name == query.FilterValue);

            return null;
        }

        #endregion
    }
}
