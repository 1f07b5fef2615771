using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Location;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.Location
{
	/// <summary>
	/// Provider pour la géolocatisation du pays.
	/// </summary>
	public class CountryDataProvider : DataProviderBase<string, Country, CountryFilter>
	{
        /// <summary>
        /// Gets the description of the business data provider
        /// </summary>
        public static new readonly BusinessDataProviderDescription<CountryDataProvider> ContextDescription = new BusinessDataProviderDescription<CountryDataProvider>(ComponentModel.ObjectScope.Context);

		/// <summary>
		/// When overridden in a derived class, loads all entities, or entities that meet specified criteria.
		/// </summary>
		/// <param name="parameters">A <see cref="CountryFilter"/> containing the criteria of loading entities.</param>
		/// <param name="loadingKind">Type de chargement demandé.</param>
		/// <param name="businessResult">The business result returned by the service call.</param>
		/// <returns>The loaded entities.</returns> 
		protected override IEnumerable<Country> LoadEntities(CountryFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
		{
			// The service's BusinessResult is passed to the caller unchanged, and a null list is
			// returned as null.
			List<Country> countries = ServiceProviderHelper<ILoadLocationService>.Instance.LoadCountries(parameters, out businessResult);
			if (countries != null)
			{
				return countries;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Obtient la liste des entités sélectionnables.
		/// </summary>
		/// <param name="values">La liste des éléments retournés par le service.</param>
		/// <param name="parameters">Paramètres de récupération.</param>
		/// <returns>La liste sélectionnable</returns>
		protected override IEnumerable<Country> GetDisplayableEntities(IEnumerable<Country> values, CountryFilter parameters)
		{
			// A FilterValue at least FilterValueMinLength long keeps only the countries whose Name
			// starts with it. For example, with a minimum of 2, "fr" filters while "f" returns every country.
			if (!string.IsNullOrEmpty(parameters.FilterValue) && parameters.FilterValue.Length >= parameters.FilterValueMinLength)
			{
				return values.Where(item => item.Name != null && item.Name.StartsWith(parameters.FilterValue, StringComparison.CurrentCultureIgnoreCase)).OrderBy(item => item.Name).ToList();
			}
			else
			{
				// Countries are ordered by Name with the default string comparer, which follows
				// the current culture.
				return values.OrderBy(item => item.Name).ToList();
			}
		}
    }
}
