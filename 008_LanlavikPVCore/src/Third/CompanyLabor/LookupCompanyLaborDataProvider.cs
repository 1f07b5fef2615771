using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.DataProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    /// <summary>
    /// Implémentation du DataProvider LookupCompanyLabor
    /// </summary>
    public class LookupCompanyLaborDataProvider : DataProviderBase<Guid, LookupCompanyLabor, LookupCompanyLaborFilter>
    {
        /// <summary>
        /// Description du LookupCompanyLaborDataProvider
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupCompanyLaborDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupCompanyLaborDataProvider>(ObjectScope.Application);

        /// <summary>
        /// Méthode load qui fait appel à la méthode LoadCompanyLabors du service ILoadThirdService
        /// </summary>
        /// <param name="parameters">Paramètres du filtre.</param>
        /// <param name="loadingKind">Voir <see cref="Lanlavik.PV.Common.LoadingKind"/></param>
        /// <returns>Un résultat métier correspondant à l'appel de la méthode services</returns>
        protected override BusinessResult<IEnumerable<LookupCompanyLabor>> LoadEntities(LookupCompanyLaborFilter parameters, LoadingKind loadingKind)
        {
            // The service result is wrapped in a new result so that the collection type matches
            // the IEnumerable this provider exposes.
            BusinessResult<IEnumerable<LookupCompanyLabor>> result = new BusinessResult<IEnumerable<LookupCompanyLabor>>();

            BusinessResult<LookupCompanyLaborCollection> resultLoadCompanyLabors = this.InstanceOf<ILoadThirdService>().LoadCompanyLabors(parameters);
            // Value is copied before Merge so that any errors from the service are kept next to
            // the data it did return.
            result.Value = resultLoadCompanyLabors.Value;
            result.Merge(resultLoadCompanyLabors);

            return result;
        }

        /// <summary>
        /// Surcharge de la méthode pour ne récupérer que les lignes à afficher par défaut.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="parameters"></param>
        /// <returns>Retourne les lignes à afficher par défaut</returns>
        protected override IEnumerable<LookupCompanyLabor> GetDisplayableEntities(IEnumerable<LookupCompanyLabor> values, LookupCompanyLaborFilter parameters)
        {
            // Only rows flagged visible are displayed by default; hidden rows remain loaded and
            // can still be resolved by key.
            return values.Where(item => item.IsVisible);
        }
    }
}
