using System;
using System.Collections.Generic;
using System.Linq;
using LanlavikProviderModel = Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Core.List.City;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Lookup;
using System.Globalization;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Core.Location
{
	/// <summary>
	/// Provider pour la géolocatisation du client courant
	/// </summary>
	public class CityDataProvider : QueryPVDataProviderBase<CityDataProvider, Guid, CityPV, CityFilter>
	{
        /// <summary>
        /// A cache for custom cities.
        /// </summary>
        private static readonly CacheDescription<string, CityPV> _customCityCacheDescription = new CacheDescription<string, CityPV>(LanlavikProviderModel.ObjectScope.Context);

		/// <summary>
		/// Gets a cache for custom cities.
		/// </summary>
		public Cache<string, CityPV> CustomCityCache
		{
			get { return this.InstanceFor(_customCityCacheDescription); }
		}

        static CityDataProvider()
        {
            // Query results are cached per context scope. AreEqualsEvent decides whether a new
            // filter can reuse a cached result, so it must compare every filter field that changes
            // what LoadData or GetDisplayableEntities returns.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, CityPV, CityFilter>(LanlavikProviderModel.ObjectScope.Context);
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        #region PublicMethods

        /// <summary>
        /// Keeps the city as the one of its INSEE code: a query of a city by that code (a filter of that InseeCode) finds it.
        /// </summary>
        public void AddEntityByQueryKey(string inseeCode, CityPV city)
        {
            AddToCache(new CityFilter { InseeCode = inseeCode }, new[] { city });
        }

        /// <summary>
        /// Génère la ville s'il elle n'est pas issue d'un référentiel national.
        /// </summary>
        /// <param name="customPostalCode">The customPostalCode.</param>
		/// <returns>Id de la ville générée.</returns>
        /// <PermissionLabel>EDIT_CITY</PermissionLabel>
        public Guid InitializeCustomPostalCode(string customPostalCode)
        {
            ParameterHelper.CheckNullParameter(customPostalCode, "customPostalCode");

			// A custom city carries only a fresh identifier and the postal code. It lives in the
			// context-scoped cache and is never sent to the service.
			CityPV city = new CityPV()
			{
				Id = Guid.NewGuid(),
				PostalCode = customPostalCode
			};
			this.CustomCityCache.Add(city.Id.ToString(), city);
			return city.Id;
		}

        /// <summary>
        /// Générer une ville dans la base.
        /// </summary>
        /// <param name="city">La ville à générer.</param>
        /// <param name="businessResult">The businessResult</param>
        /// <PermissionLabel>EDIT_CITY</PermissionLabel>
        public void CreateCity(CityPV city, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(city, "city");

            // The service result is returned to the caller as is.
            ServiceProviderHelper<IInputCityPVService>.Instance.AddCity(city, out businessResult);

            // The city is added to the cache only when the service reported no violations, so a
            // rejected city never shows up in lookups.
            if (!businessResult.HasViolations())
            {
                // Ajouter aussi dans le cache car le service InputCityPVService ne renvoi plus la liste des villes générées. (Data.Cache.Event.ObjectManagedEvent)
                this.AddEntity(city);
            }
        }

		/// <summary>
		/// Generates a city.
		/// </summary>
		/// <param name="city">The city.</param>
        /// <PermissionLabel>NONE</PermissionLabel>
        public void CreateCustomCity(CityPV city)
        {
            ParameterHelper.CheckNullParameter(city, "city");

			this.CustomCityCache.Add(city.Id.ToString(), city);
		}

        /// <summary>
        /// Vérifie si la ville est personnalisée.
        /// </summary>
		/// <param name="city">La ville courante</param>
        /// <returns>La valeur indiquant si la ville est personnalisée.</returns>
        /// <PermissionLabel>NONE</PermissionLabel>
        public bool IsCustomCity(CityPV city)
        {
            ParameterHelper.CheckNullParameter(city, "city");
            return this.IsCustomCity(city.Id);
        }

        /// <summary>
        /// Vérifie si la city est personnalisée.
        /// </summary>
        /// <param name="cityId">L'identifiant de la city courante.</param>
        /// <returns>La valeur indiquant si la ville est personnalisée.</returns>
        /// <PermissionLabel>NONE</PermissionLabel>
        public bool IsCustomCity(Guid cityId)
        {
            // The empty Guid is never reported as a custom city.
            return !GuidHelper.IsNullOrEmpty(cityId) && this.CustomCityCache.ContainsByTechnicalKey(cityId.ToString());
        }
        #endregion PublicMethods

        #region Privates

        /// <summary>
        /// Method to check if the cache entities are equals to query parameters
        /// </summary>
        /// <param name="publicQuery">q query provided by public method</param>
        /// <param name="cachedQuery">the query build for caching</param>
        /// <returns>a boolean indicate if parameters are equals</returns>
        private static bool QueryCacheDescription_AreEqualsEvent(CityFilter publicQuery, CityFilter cachedQuery)
        {
            // A missing LocationFilter is replaced on both filters so the comparisons below never
            // dereference null. This changes the caller's filter object, so a null filter and an
            // empty LocationFilter count as the same query.
            if (publicQuery.LocationFilter == null)
            {
                publicQuery.LocationFilter = new LocationFilter();
            }

            if (cachedQuery.LocationFilter == null)
            {
                cachedQuery.LocationFilter = new LocationFilter();
            }

            // Text criteria are compared without regard to case under the invariant culture, so
            // CountryCodeISO "fr" and "FR" reuse the same cached result. Collections go through
            // EqualsHelper. A new CityFilter field left out of this chain lets two queries that
            // differ only by that field share one cached result.
            return
                // CompanyIds
                EqualsHelper<Guid>.AreEquals(publicQuery.CompanyIds, cachedQuery.CompanyIds) &&
                // DataKinds
                (publicQuery.DataKinds == cachedQuery.DataKinds) &&
                // FarmIds
                EqualsHelper<Guid>.AreEquals(publicQuery.FarmIds, cachedQuery.FarmIds) &&
                // FilterValue
                string.Equals(publicQuery.FilterValue, cachedQuery.FilterValue, StringComparison.InvariantCultureIgnoreCase) &&
                // FilterValueMinLength
                (publicQuery.FilterValueMinLength == cachedQuery.FilterValueMinLength) &&
                // HarvestYearId
                (publicQuery.HarvestYearId == cachedQuery.HarvestYearId) &&
                // IdsToLoad
                EqualsHelper<Guid>.AreEquals(publicQuery.IdsToLoad, cachedQuery.IdsToLoad) &&
                // FarmCityNames
                EqualsHelper<string>.AreEquals(publicQuery.FarmCityNames, cachedQuery.FarmCityNames) &&
                // PlotCityNames
                EqualsHelper<string>.AreEquals(publicQuery.PlotCityNames, cachedQuery.PlotCityNames) &&
                // IsFilteredByCountry
                (publicQuery.IsFilteredByCountry == cachedQuery.IsFilteredByCountry) &&
                // LoadingLevel
                (publicQuery.LoadingLevel == cachedQuery.LoadingLevel) &&
                // SelectedKeys
                EqualsHelper<Guid>.AreEquals(publicQuery.SelectedKeys, cachedQuery.SelectedKeys) &&
                // IsUsedInFarmOnly
                (publicQuery.IsUsedInFarmOnly == cachedQuery.IsUsedInFarmOnly) &&
                // IsUsedInPlotOnly
                (publicQuery.IsUsedInPlotOnly == cachedQuery.IsUsedInPlotOnly) &&
                // IsUsedInFertiPlotOnly
                (publicQuery.IsUsedInFertiPlotOnly == cachedQuery.IsUsedInFertiPlotOnly) &&
                // IsUsedInCadastralPlotOnly
                (publicQuery.IsUsedInCadastralPlotOnly == cachedQuery.IsUsedInCadastralPlotOnly) &&
                // IsUsedInIsletOnly
                (publicQuery.IsUsedInIsletOnly == cachedQuery.IsUsedInIsletOnly) &&
                // City
                string.Equals(publicQuery.LocationFilter.City, cachedQuery.LocationFilter.City, StringComparison.InvariantCultureIgnoreCase) &&
                // CityCode
                string.Equals(publicQuery.LocationFilter.CityCode, cachedQuery.LocationFilter.CityCode, StringComparison.InvariantCultureIgnoreCase) &&
                // CityId
                string.Equals(publicQuery.LocationFilter.CityId, cachedQuery.LocationFilter.CityId, StringComparison.InvariantCultureIgnoreCase) &&
                // CountryCodeISO
                string.Equals(publicQuery.LocationFilter.CountryCodeISO, cachedQuery.LocationFilter.CountryCodeISO, StringComparison.InvariantCultureIgnoreCase) &&
                // PostalCode
                string.Equals(publicQuery.LocationFilter.PostalCode, cachedQuery.LocationFilter.PostalCode, StringComparison.InvariantCultureIgnoreCase) &&
                // RegionLevel1
                string.Equals(publicQuery.LocationFilter.RegionLevel1, cachedQuery.LocationFilter.RegionLevel1, StringComparison.InvariantCultureIgnoreCase) &&
                // RegionLevel1Code
                string.Equals(publicQuery.LocationFilter.RegionLevel1Code, cachedQuery.LocationFilter.RegionLevel1Code, StringComparison.InvariantCultureIgnoreCase) &&
                // RegionLevel2
                string.Equals(publicQuery.LocationFilter.RegionLevel2, cachedQuery.LocationFilter.RegionLevel2, StringComparison.InvariantCultureIgnoreCase) &&
                // RegionLevel2Code
                string.Equals(publicQuery.LocationFilter.RegionLevel2Code, cachedQuery.LocationFilter.RegionLevel2Code, StringComparison.InvariantCultureIgnoreCase);
        }

        protected override IEnumerable<CityPV> LoadData(CityFilter query, out BusinessResult businessResult)
        {
            // Paramètre obligatoire
            ParameterHelper.CheckNullParameter(query, "query");

            businessResult = new BusinessResult();

            // Small and Little loads search by location, so they need a LocationFilter. Any other
            // level loads by identifier, and with no IdsToLoad it returns null without calling the
            // service.
            if (query.LoadingLevel == LoadingLevel.Small || query.LoadingLevel == LoadingLevel.Little)
            {
                ParameterHelper.CheckNullParameter(query.LocationFilter, "query.LocationFilter");
            }
            else if (query.IdsToLoad == null || query.IdsToLoad.Count == 0)
            {
                businessResult = new BusinessResult();
                return null;
            }

            return ServiceProviderHelper<ILoadLocationService>.Instance.LoadCities(query, out businessResult);
        }

        protected override CityPV GetEntityByQuery(CityFilter query, IEnumerable<CityPV> cachedEntities)
        {
            // At Small level a FilterValue is matched exactly and case-sensitively against the
            // city name among the cached entities.
            if (query.LoadingLevel == LoadingLevel.Small && query.FilterValue != null)
            {
                // Charger la ville d'élevage cliquée
                return cachedEntities.FirstOrDefault(city => city.Name == query.FilterValue);
            }
            else
            {
                if (query.LocationFilter == null)
                {
                    return null;
                }

                CityPV city = null;

                // Lookup precedence is CityId, then CityCode, then City name, and only the first
                // non-empty criterion is used. CityId must parse as a Guid, otherwise the Guid
                // constructor throws FormatException.
                if (!string.IsNullOrEmpty(query.LocationFilter.CityId))
                {
                    // Filtrer avec l'identifiant de la ville
                    city = cachedEntities.FirstOrDefault(city_local => city_local.Id == new Guid(query.LocationFilter.CityId));
                    if (city == null)
                    {
                        // Custom cities are keyed by Guid.ToString(), the lowercase hyphenated
                        // form. A CityId written in another form, such as uppercase, does not find
                        // them here.
                        this.CustomCityCache.TryGetByTechnicalKey(query.LocationFilter.CityId, out city);

                        if (city == null)
                        {
                            // As a last resort, the city is reloaded by its identifier through
                            // GetEntities, across all data kinds, so both collaborative and
                            // referential cities can be found.
                            CityFilter filter = new CityFilter();
                            filter.DataKinds = DataKinds.All;
                            filter.IdsToLoad = new HashSet<Guid> { new Guid(query.LocationFilter.CityId) };
                            filter.LoadingLevel = LoadingLevel.LoadedInCollection;

                            BusinessResult localBusinessResult;
                            IEnumerable<CityPV> loadedCities = this.GetEntities(filter, out localBusinessResult);
                            // On violations or an empty result the city stays null. The violations
                            // are not passed on to the caller.
                            if (!localBusinessResult.HasViolations() && !EnumerableHelper.IsNullOrEmpty(loadedCities))
                            {
                                city = loadedCities.First();
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(query.LocationFilter.CityCode))
                {
                    // Filtrer avec le code de la ville
                    city = cachedEntities.FirstOrDefault(city_local => city_local.Code == query.LocationFilter.CityCode);
                }
                else if (!string.IsNullOrEmpty(query.LocationFilter.City))
                {
                    // Filtrer avec le nom de la ville
                    city = cachedEntities.FirstOrDefault(city_local => city_local.Name == query.LocationFilter.City);
                }

                return city;
            }
        }

        protected override IEnumerable<CityPV> GetDisplayableEntities(IEnumerable<CityPV> values, CityFilter parameters)
        {
            if (values == null)
            {
                return new List<CityPV>();
            }

            // Dédoublonnage sur les identifiants
            List<CityPV> entitiesToReturn = values.Distinct(new CityPVComparer()).ToList();

            // Little and Small loads return right after de-duplication. They skip the country,
            // kind, visibility and text filters, and they are not sorted by name.
            if (parameters.LoadingLevel == LoadingLevel.Little || parameters.LoadingLevel == LoadingLevel.Small)
            {
                // On ne charge pas les lieux dit
                return entitiesToReturn;
            }

            // Filtrer les villes en fonction de la catégorie de données
            if (parameters.DataKinds == Common.DataKinds.Collaborative)
            {
                // IsReferential 0 marks a collaborative city created by users.
                entitiesToReturn = entitiesToReturn.Where(item => item.IsReferential == 0).ToList();
            }

            if (parameters.DataKinds == Common.DataKinds.Referential)
            {
                // IsReferential 1 marks a city from the national referential.
                entitiesToReturn = entitiesToReturn.Where(item => item.IsReferential == 1).ToList();
            }

            // A null or empty country code on either side counts as "", and the codes are compared
            // lowercased. When the filter has no CountryCodeISO, only cities without a country
            // code are kept. A missing LocationFilter is replaced by an empty one before it is read.
            if (parameters.LocationFilter == null)
            {
                parameters.LocationFilter = new LocationFilter();
            }

            if (parameters.IsFilteredByCountry)
            {
                // Filtrer les communes par rapport à leur code iso de pays
                entitiesToReturn.RemoveAll(city => string.IsNullOrEmpty(city.CountryCode)
                    ? string.Empty != (string.IsNullOrEmpty(parameters.LocationFilter.CountryCodeISO)
                    ? string.Empty
                    : parameters.LocationFilter.CountryCodeISO.ToLower(CultureInfo.InvariantCulture))
                    : city.CountryCode.ToLower(CultureInfo.InvariantCulture)
                        != (string.IsNullOrEmpty(parameters.LocationFilter.CountryCodeISO) ? string.Empty : parameters.LocationFilter.CountryCodeISO.ToLower(CultureInfo.InvariantCulture)));
            }

            // On ne prend que les villes utilisées au moins une fois (plot, farm, FertiPlot ou Islet)
            if (parameters.DataKinds == Common.DataKinds.All)
            {
                // On récupère les villes collaboratives
                List<CityPV> userDataCities = entitiesToReturn.Where(userDataCity => userDataCity.IsReferential == 0).ToList();

                // On récupère les villes collaboratives dans lesquelles il se trouve une ville référentielle
                entitiesToReturn.RemoveAll(referentialCity => userDataCities.Exists(userDataCity => userDataCity.NationalCityId == referentialCity.Id.ToString()));
            }

            // On enlève les villes non visibles
            entitiesToReturn.RemoveAll(city => city.IsVisible == 0);

            // Traitement du paramètre cityName
            if (!string.IsNullOrEmpty(parameters.LocationFilter.CityCode))
            {
                // Tri des villes dont le code commence par le mot clé passé
                entitiesToReturn.RemoveAll(city => string.IsNullOrEmpty(city.Code) || (parameters.LocationFilter.CityCode.Trim().Length > city.Code.Trim().Length) || string.Compare(city.Code.Trim().Substring(0, parameters.LocationFilter.CityCode.Trim().Length), parameters.LocationFilter.CityCode.Trim(), CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) != 0);
            }

            // Traitement du paramètre word
            if (!string.IsNullOrEmpty(parameters.LocationFilter.City))
            {
                // Tri des villes dont le nom commence par le mot clé passé
                entitiesToReturn.RemoveAll(city => string.IsNullOrEmpty(city.Name) || (parameters.LocationFilter.City.Trim().Length > city.Name.Trim().Length) || string.Compare(city.Name.Trim().Substring(0, parameters.LocationFilter.City.Trim().Length), parameters.LocationFilter.City.Trim(), CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) != 0);
            }

            // Traitement du paramètre postalCode
            if (!string.IsNullOrEmpty(parameters.LocationFilter.PostalCode))
            {
                // Tri des villes dont le code postal commence par le mot clé passé
                entitiesToReturn.RemoveAll(city => string.IsNullOrEmpty(city.PostalCode) || (parameters.LocationFilter.PostalCode.Trim().Length > city.PostalCode.Trim().Length) || string.Compare(city.PostalCode.Trim().Substring(0, parameters.LocationFilter.PostalCode.Trim().Length), parameters.LocationFilter.PostalCode.Trim(), CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) != 0);
            }

            // Traitement du paramètre regionLevel2Code
            if (!string.IsNullOrEmpty(parameters.LocationFilter.RegionLevel2Code))
            {
                // Tri des villes dont le code du niveau 2 correspond au code passé
                entitiesToReturn.RemoveAll(city => city.RegionLevel2LocationCode != parameters.LocationFilter.RegionLevel2Code);
            }

            // Traitement du paramètre regionLevel2
            if (!string.IsNullOrEmpty(parameters.LocationFilter.RegionLevel2))
            {
                // Tri des villes dont le nom du niveau 2 commence par le mot clé passé
                entitiesToReturn.RemoveAll(city =>
                    ((city.RegionLevel2LocationCode ?? string.Empty).Trim().ToUpperInvariant() != parameters.LocationFilter.RegionLevel2.Trim().ToUpperInvariant()) &&
                        (string.IsNullOrEmpty(city.RegionLevel2LocationName) ||
                        (parameters.LocationFilter.RegionLevel2.Trim().Length > city.RegionLevel2LocationName.Trim().Length) ||
                        string.Compare(city.RegionLevel2LocationName.Trim().Substring(0, parameters.LocationFilter.RegionLevel2.Trim().Length), parameters.LocationFilter.RegionLevel2.Trim(), CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) != 0));
            }

            // Récupérer les éléments sélectionnés pour pouvoir les afficher correctement en cas de passage en mode reporting
            if (parameters.SelectedKeys != null)
            {
                // Selected cities are added back even when the filters above removed them, so a
                // saved value still displays. Custom cities are left out, and GetEntity may load a
                // missing city from the service.
                foreach (Guid selectedKey in parameters.SelectedKeys)
                {
                    if (!entitiesToReturn.Exists(city => city.Id == selectedKey) && !this.IsCustomCity(selectedKey))
                    {
                        CityPV city = this.GetEntity(selectedKey);
                        if (city != null)
                        {
                            entitiesToReturn.Add(city);
                        }
                    }
                }
            }

            // Trie sur le nom
            if (entitiesToReturn.Count > 0)
            {
                // Sorting happens after the selected cities are added, so they appear among the
                // others rather than at the end.
                return entitiesToReturn.OrderBy(city => city.Name).ToList();
            }
            else
            {
                return new List<CityPV>();
            }
        }

        /// <summary>
        /// Two cities are the same when their Id is equal, whatever their other fields. For
        /// duplicates, Distinct keeps the first occurrence.
        /// </summary>
        private class CityPVComparer : IEqualityComparer<CityPV>
        {
            public bool Equals(CityPV x, CityPV y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(CityPV obj)
            {
                return obj.Id.GetHashCode();
            }
        }
        #endregion Privates
    }
}
