namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.DataProvider;
    using Lanlavik.PV.Common.Economic.OtherCreditCost;
    using Lanlavik.ServiceModel;

    /// <summary>
    /// Requêteur du dataProvider de lookup typé des types de recettes et dépenses spécifiques.
    /// </summary>
    public class LookupOtherCreditCostDataProvider : QueryPVDataProviderBase<LookupOtherCreditCostDataProvider, System.Guid, LookupOtherCreditCostKind, LookupOtherCreditCostKindFilter>
    {
        #region Constructeur statique

        /// <summary>
        /// Initalise la classe <see cref="LookupOtherCreditCostDataProvider"/>.
        /// </summary>
        static LookupOtherCreditCostDataProvider()
        {
            // The cache is business-scoped, so cached kind lists are shared within that scope
            // rather than held per module instance.
            Description.QueryCacheDescription =
                new QueryCacheDescription<System.Guid, LookupOtherCreditCostKind, LookupOtherCreditCostKindFilter>(Lanlavik.ComponentModel.ObjectScope.Business);

            // Without this extra check, a cached credit list could be served for a cost query,
            // since the base comparison may ignore the category.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        #endregion

        #region Méthodes privées

        private static bool QueryCacheDescription_AreEqualsEvent(LookupOtherCreditCostKindFilter publicQuery,
            LookupOtherCreditCostKindFilter cachedQuery)
        {
            // The base comparison runs first; the category is compared only when it already
            // matches.
            bool isEquals = AreEqualsEvent(publicQuery, cachedQuery);

            if (isEquals)
            {
                // Queries that differ only by credit or cost count as distinct cache entries.
                isEquals = publicQuery.OtherCreditCostCategoryKind == cachedQuery.OtherCreditCostCategoryKind;
            }

            return isEquals;
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Méthode permettant le chargement des données depuis le service.
        /// </summary>
        /// <param name="query">La requête du dataProvider.</param>
        /// <param name="businessResult">Le résultat du service.</param>
        /// <returns>la collection des données.</returns>
        protected override IEnumerable<LookupOtherCreditCostKind> LoadData(
            LookupOtherCreditCostKindFilter query,
            out BusinessResult businessResult)
        {
            // The service result serves as both the business result and the data; the caller
            // checks the business result, not this method.
            var result = ServiceProviderHelper<Core.List.ILoadListService>.Instance.LoadOtherCreditCostKinds(query);
            businessResult = result;
            return result.Value;
        }

        #endregion
    }
}
