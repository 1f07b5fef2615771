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
    /// Data provider <see cref="LookupPACSpecification"/> en fonction de <see cref="LookupPACSpecificationFilter"/>
    /// </summary>
    public class LookupPACSpecificationDataProvider : QueryPVDataProviderBase<LookupPACSpecificationDataProvider, System.Guid, LookupPACSpecification, LookupPACSpecificationFilter>
    {
        /// <summary>
        /// Type statique, évènement de mise en cache des paramètres de chargement des LookupPACSpecification
        /// </summary>
        static LookupPACSpecificationDataProvider()
        {
            // On crée un nouvel évènement qui définit comment comparer les requêtes pour savoir si le cache
            // est à jour. Notre classe LookupPACSpecificationFilter contient les propriétés PACSpecificationCategory,
            // PACSpecificationKindId, FilterValue et HarvestYear qui doivent être prises en compte dans la comparaison.
            // On utilise notre méthode AreEqualsEvent qui prends en compte ces propriétés
            Description.QueryCacheDescription = new QueryCacheDescription<System.Guid, LookupPACSpecification, LookupPACSpecificationFilter>(Lanlavik.ComponentModel.ObjectScope.Local);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Evènement qui permet de savoir si 2 requêtes sont égales
        /// </summary>
        /// <param name="publicQuery">requête à comparer</param>
        /// <param name="cachedQuery">requête à comparer comparer</param>
        /// <returns></returns>
        protected static bool QueryCacheDescription_AreEqualsEvent(LookupPACSpecificationFilter publicQuery, LookupPACSpecificationFilter cachedQuery)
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
                // Every property used by GetDisplayableEntities must appear here; leaving one out
                // lets a cached query answer a filter that differs in that property. Collections
                // are compared by reference.
                areEquals = publicQuery.LoadingLevel == cachedQuery.LoadingLevel &&
                            publicQuery.IdsToLoad == cachedQuery.IdsToLoad &&
                            publicQuery.PACSpecificationCategory == cachedQuery.PACSpecificationCategory &&
                            publicQuery.PACSpecificationKindId == cachedQuery.PACSpecificationKindId &&
                            publicQuery.FilterValue == cachedQuery.FilterValue &&
                            publicQuery.HarvestYear == cachedQuery.HarvestYear;
            }
            return areEquals;
        }

        /// <summary>
        /// Permet de récupéerer les LookupPACSpecification via le service
        /// </summary>
        /// <param name="query"><see cref="LookupPACSpecificationFilter"/> utilisé pour filtrer les résultats</param>
        /// <param name="businessResult">résultat métier</param>
        /// <returns>collection des LookupPACSpecification</returns>
        protected override IEnumerable<LookupPACSpecification> LoadData(LookupPACSpecificationFilter query, out BusinessResult businessResult)
        {
            // The service result is merged so its violations reach the caller through
            // businessResult.
            businessResult = new BusinessResult();
            BusinessResult<LookupPACSpecificationCollection> result = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadPACSpecifications(query);
            businessResult.Merge(result);
            return result.Value;
        }

        /// <summary>
        /// Get the displayable Element
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="parameters">parameters</param>
        /// <returns>values</returns>
        protected override IEnumerable<LookupPACSpecification> GetDisplayableEntities(IEnumerable<LookupPACSpecification> values, LookupPACSpecificationFilter parameters)
        {
            // Each filter below keeps any item whose Id is in SelectedKeys, so a value already
            // chosen in the form stays displayable even when it no longer matches.
            IEnumerable<LookupPACSpecification> result = values;

            // Filtre sur la catégorie
            result = result.Where(item => item.PACSpecificationCategory == parameters.PACSpecificationCategory || parameters.SelectedKeys.Contains(item.Id));

            // Filtre sur le type de cahier des charges
            result = result.Where(item => item.PACSpecificationKindId == parameters.PACSpecificationKindId || parameters.SelectedKeys.Contains(item.Id));

            // Filtre sur les dates
            if (parameters.HarvestYear != null)
            {
                // The year is inclusive at both ends and a null EndingYear means open-ended.
                // Example: with HarvestYear 2020, a spec running from 2018 to 2020 is kept and one
                // from 2021 is dropped.
                result = result.Where(item => ((item.StartingYear <= parameters.HarvestYear && (item.EndingYear == null || item.EndingYear >= parameters.HarvestYear)) || parameters.SelectedKeys.Contains(item.Id)));
            }
            else
            {
                // With no harvest year given, only open-ended specifications are shown, plus
                // selected ones.
                result = result.Where(item => item.EndingYear == null || parameters.SelectedKeys.Contains(item.Id));
            }

            // The base filtering runs last, on the already narrowed set.
            return base.GetDisplayableEntities(result, parameters);
        }
    }
}
