using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    #region LookupFertilizerKindDataProvider
    /// <summary>
    /// <see cref="QueryPVDataProviderBase{TDataProvider,TKey,TEntity,TFilter}"/> des types d'epandage d'engrais d'effluents de CIPAN.
    /// </summary>
    /// <remarks>
    /// /!\ Doit être accessible depuis l'intergiciel (PV.Core.Server) pour le cheminement des requêtes (Requête) <br></br>
    /// /!\ Même namespace pour faire la correspondance avec l'implementation dans l'intergiciel (PV.Core.Server) <br></br>
    /// /!\ Doit être création par <see cref="ObjectFactory"/> car le lien entre l'interface et la classe doit être défini dans le fichier ObjectMap.xml
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public class LookupNitrogenFertilizerKindDataProvider : PV.Common.DataProvider.QueryPVDataProviderBase<LookupNitrogenFertilizerKindDataProvider, int, LookupNitrogenFertilizerKind, LookupNitrogenFertilizerKindFilter>
    {
        /// <summary>
        /// Constructeur statique
        /// </summary>
        static LookupNitrogenFertilizerKindDataProvider()
        {
            // Unlike the other lookups, the Program scope is used here rather than Perpetual.
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupNitrogenFertilizerKind, LookupNitrogenFertilizerKindFilter>(ObjectScope.Program);
            // The handler decides when two filters count as the same query for the cache.
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupNitrogenFertilizerKindFilter>(QueryCacheDescription_AreEqualsEvent);
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupNitrogenFertilizerKindFilter publicQuery, LookupNitrogenFertilizerKindFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }

        /// <summary>
        /// Surcharge de la méthode LoadData dans laquel on fait la liaison entre Dataprovider et Service
        /// Lien vers le <see cref="ILoadSupplyService"/>.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        protected override IEnumerable<LookupNitrogenFertilizerKind> LoadData(LookupNitrogenFertilizerKindFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The query is sent to the service, so different filters can return different lists,
            // and each list is cached under its own filter.
            var result = ServiceProviderHelper<ILoadSupplyService>.Instance.LoadNitrogenFertilizerKinds(query);
            // Merging into a new BusinessResult keeps the provider's result separate from the
            // service's object while still carrying its violations.
            businessResult.Merge(result);//pour avoir un businessresult qui est un peu par programme

            return result.Value;
        }
        /// <summary>
        /// Surcharge de la méthode GetDisplayableEntities qui permet de Rajouer un tri sur la listes des résultats avant de les afficher dans les dropdowns
        /// </summary>
        /// <param name="values"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override IEnumerable<LookupNitrogenFertilizerKind> GetDisplayableEntities(IEnumerable<LookupNitrogenFertilizerKind> values, LookupNitrogenFertilizerKindFilter parameters)
        {
            // The list is sorted by Name for display only, and the order is applied each time the
            // list is shown.
            return values.OrderBy(item => item.Name);
        }

        /// <summary>
        /// Fonction qui permet de requêter un objet en fonction d'un filterValue (permet d'initialiser la dropdown sur une valeur)
        /// </summary>
        /// <param name="query"></param>
        /// <param name="cachedEntities"></param>
        /// <returns></returns>
        protected override LookupNitrogenFertilizerKind GetEntityByQuery(LookupNitrogenFertilizerKindFilter query, IEnumerable<LookupNitrogenFertilizerKind> cachedEntities)
        {
            // The result stays null unless the filter asks for the Code loading level and gives a
            // value, so that any other filter finds no entity.
            LookupNitrogenFertilizerKind result = default;
            if (query.LoadingLevel == Common.LoadingLevel.Code && query.FilterValue != null)
            {
                // The filter value is matched against Name, not against a code property. Matching
                // is exact and case-sensitive, and the first match wins when names repeat.
                result = cachedEntities.FirstOrDefault(fertiFertilizer => fertiFertilizer.Name == query.FilterValue);
            }
            return result;
        }


    }
    #endregion
}
