using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Data provider <see cref="LookupPACAssociatedPlotSpecification"/> en fonction de <see cref="LookupPACAssociatedPlotSpecificationFilter"/>
    /// </summary>
    public class LookupPACAssociatedPlotSpecificationDataProvider : QueryPVDataProviderBase<LookupPACAssociatedPlotSpecificationDataProvider, System.Guid, LookupPACAssociatedPlotSpecification, LookupPACAssociatedPlotSpecificationFilter>
    {
        /// <summary>
        /// Type statique, évènement de mise en cache des paramètres de chargement des LookupPACAssociatedPlotSpecification
        /// </summary>
        static LookupPACAssociatedPlotSpecificationDataProvider()
        {
            // On crée un nouvel évènement qui définit comment comparer les requêtes pour savoir si le cache
            // est à jour. Notre classe LookupPACAssociatedPlotSpecificationFilter contient les propriétés ExcludedPlotIds
            // et IsletId qui doivent être prises en compte dans la comparaison. On utilise notre méthode AreEqualsEvent
            // qui prends en compte ces propriétés
            Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupPACAssociatedPlotSpecification, LookupPACAssociatedPlotSpecificationFilter>(Lanlavik.ComponentModel.ObjectScope.Local);
            // The comparer is attached once per type, in the static constructor, so every instance
            // shares the same cache-key rule; a filter property left out of the comparison can let
            // a cached result answer a different query.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescriptionAreEqualsEvent;
        }

        /// <summary>
        /// Evènement qui permet de savoir si 2 requêtes sont égales
        /// </summary>
        /// <param name="publicQuery">requête à comparer</param>
        /// <param name="cachedQuery">requête à comparer comparer</param>
        /// <returns></returns>
        protected static bool QueryCacheDescriptionAreEqualsEvent(LookupPACAssociatedPlotSpecificationFilter publicQuery, LookupPACAssociatedPlotSpecificationFilter cachedQuery)
        {
            // On appelle l'implémentation par défaut pour comparer les propriété de QueryBase
            // IdsToLoad
            // LoadingLevel
            // PageNumber
            // PageSize
            bool areEquals = AreEqualsEvent(publicQuery, cachedQuery);

            // On surcharge la comparaison
            if (areEquals)
            {
                // This runs only when the default comparison already matched, so it can only
                // narrow equality. ExcludedPlotIds and IdsToLoad are compared with ==, so two
                // filters holding equal contents in different collection instances count as
                // different queries unless the types define their own equality.
                areEquals = publicQuery.LoadingLevel == cachedQuery.LoadingLevel &&
                            publicQuery.IdsToLoad == cachedQuery.IdsToLoad &&
                            publicQuery.ExcludedPlotIds == cachedQuery.ExcludedPlotIds &&
                            publicQuery.IsletId == cachedQuery.IsletId;
            }
            return areEquals;
        }

        /// <summary>
        /// Permet de récupéerer les LookupPACAssociatedPlotSpecification via le service
        /// </summary>
        /// <param name="query"><see cref="LookupPACAssociatedPlotSpecificationFilter"/> utilisé pour filtrer les résultats</param>
        /// <param name="businessResult">résultat métier</param>
        /// <returns>collection des LookupPACAssociatedPlotSpecification</returns>
        protected override IEnumerable<LookupPACAssociatedPlotSpecification> LoadData(LookupPACAssociatedPlotSpecificationFilter query, out BusinessResult businessResult)
        {
            // A fresh result is created and the service result merged into it, so the caller gets
            // the service's violations.
            businessResult = new BusinessResult();
            BusinessResult<LookupPACAssociatedPlotSpecificationCollection> result = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadPACAssociatedPlotSpecifications(query);
            businessResult.Merge(result);
            // The value is returned even when the merged result carries violations; callers must
            // check businessResult before trusting it.
            return result.Value;
        }

        /// <summary>
        /// Get the displayable Element
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="parameters">parameters</param>
        /// <returns>values</returns>
        protected override IEnumerable<LookupPACAssociatedPlotSpecification> GetDisplayableEntities(IEnumerable<LookupPACAssociatedPlotSpecification> values, LookupPACAssociatedPlotSpecificationFilter parameters)
        {
            IEnumerable<LookupPACAssociatedPlotSpecification> result = values;
            if (parameters.ExcludedPlotIds != null)
            {
                // A null ExcludedPlotIds means nothing is excluded. An empty list gives the same
                // output but still runs the filter.
                result = values.Where(item => !parameters.ExcludedPlotIds.Contains(item.Id));
            }
            if (!parameters.IsletId.IsNullOrEmpty())
            {
                // This chains on result rather than values, so the islet filter applies after the
                // exclusion. Example: items in islets A and B, with one A item excluded and
                // IsletId A, leave only the other A items.
                result = result.Where(item => item.IsletId == parameters.IsletId);
            }
            return result;
        }
    }
}
