using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Core.List.City;
using City = Lanlavik.Progiciel.Data.PostalAddress.City;
using Country = Lanlavik.Progiciel.Data.PostalAddress.Country;
using ICountryDataProvider = Lanlavik.Progiciel.PostalAddress.ICountryDataProvider;
using IRegionLevel1DataProvider = Lanlavik.Progiciel.PostalAddress.IRegionLevel1DataProvider;
using IRegionLevel2DataProvider = Lanlavik.Progiciel.PostalAddress.IRegionLevel2DataProvider;
using LocationFilter = Lanlavik.Progiciel.Data.PostalAddress.LocationFilter;
using LocationKinds = Lanlavik.Progiciel.Data.PostalAddress.LocationKinds;
using RegionLevel1 = Lanlavik.Progiciel.Data.PostalAddress.RegionLevel1;
using RegionLevel2 = Lanlavik.Progiciel.Data.PostalAddress.RegionLevel2;

namespace Lanlavik.PV.Core.Location
{
    ///	<summary>
    ///	   Classe LocationDataProvider fournit la liste des données localisation
    ///	</summary>
    /// <remarks>
    /// Implements <see cref="Lanlavik.Progiciel.PostalAddress.LocationDataProviderBase" /> and <see cref="ILocationDataProvider" />
    /// </remarks>
    public class LocationDataProvider : Progiciel.PostalAddress.LocationDataProviderBase, ILocationDataProvider
    {
        /// <summary>Objet BusinessDataProviderDescription qui définit la description du manager à instancier</summary>
        public static readonly BusinessDataProviderDescription<LocationDataProvider> AppDescription
            = new BusinessDataProviderDescription<LocationDataProvider>(ObjectScope.Application);

        #region constructeurs

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationDataProvider"/> class.
        /// </summary>
        public LocationDataProvider()
            : base()
        {
            // The CityDataProvider cache is dropped whenever city data changes. Both subscriptions
            // live as long as this application-scoped provider.
            InstanceFor<UINotifier<CityDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.CityDataNotifierChangedDescription).Notified +=
                LocationDataProvider_Notified;
            InstanceFor<UINotifier<ClearCacheNotifierEventArgs>>(ClearCacheNotifierDescription.Description).Notified +=
                ClearCache_Notified;
        }
        #endregion

        #region Methode GetUserCityFromId

        /// <summary>
        /// Récupération de la ville utilisateur en spécifiant l'identifiant
        /// </summary>
        /// <param name="cityId">Identifiant de la ville</param>
        /// <returns>
        ///	<see cref="Lanlavik.Data.BusinessResult{Lanlavik.Progiciel.Data.PostalAddress.City}"/>
        /// </returns>
        public BusinessResult<City> GetUserCityFromId(String cityId)
        {
            BusinessResult businessResult;
            // Goes through the filtered GetCity with the People data kind so that only user cities
            // match this identifier.
            var city = GetCity(new LocationFilter { CityId = cityId, CustomFilter = new LocationPVFilter { DataKinds = DataKinds.People } }, out businessResult);
            var returnedBusinessResult = new BusinessResult<City>();
            // Violations are merged before the value is set. On failure the result carries the
            // errors with no city.
            returnedBusinessResult.Merge(businessResult);
            if (returnedBusinessResult.IsSuccess)
            {
                returnedBusinessResult.Value = city;
            }
            return returnedBusinessResult;
        }
        #endregion

        #region Méthodes privées

        /// <summary>
        /// Gestion de l'événement "Notification" de CityDataProviderChangedNotifier
        /// </summary>
        /// <param name="sender">Objet à l'origine de l'évènement</param>
        /// <param name="e">Données relatives à l'événement CityDataChangedNotifierEventArgs</param>
        void LocationDataProvider_Notified(object sender, CityDataChangedNotifierEventArgs e)
        {
            // A null argument or an action of None leaves the cached city queries in place; any
            // other action invalidates all of them.
            if (e != null && e.Action != StateContextInfoLevel.None)
            {
                InstanceFor<CityDataProvider>(CityDataProvider.Description).InvalidateAllQueries();
            }
        }

        /// <summary>
        /// Gestion de l'événement "Notification" de ClearCache
        /// </summary>
        /// <param name="sender">Objet à l'origine de l'évènement</param>
        /// <param name="e">Données relatives à l'événement ClearCacheNotifierEventArgs</param>
        void ClearCache_Notified(object sender, ClearCacheNotifierEventArgs e)
        {
            // Clears all four reference caches together so that countries, regions and cities come
            // back consistent on the next read.
            InstanceFor<CityDataProvider>(CityDataProvider.Description).ClearCache();
            InstanceFor<CountryDataProvider>(CountryDataProvider.ContextDescription).Clear();
            InstanceFor<RegionLevel1DataProvider>(RegionLevel1DataProvider.Description).Clear();
            InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription).Clear();
        }
        #endregion

        #region ILocationDataProvider Membres

        /// <summary>
        /// Retourne les types d'emplacements (pays / regions / villes) pour un pays
        /// </summary>
        /// <param name="countryCodeISO">Code ISO du pays</param>
        /// <returns></returns>
        public override LocationKinds GetLocationKindsForCountry(string countryCodeISO)
        {
            // France or Monaco offer only cities; any other non-empty ISO code adds first-level
            // regions; a null or empty code keeps All. A subscriber to GetLocationKinds overrides
            // all three outcomes.
            LocationKinds locationKinds = LocationKinds.All;

            if (!string.IsNullOrEmpty(countryCodeISO))
            {
                // Lowercased before the enum lookup, so "FR" and "fr" resolve alike. The lowered
                // code is also what subscribers receive in CountryCodeIso.
                countryCodeISO = countryCodeISO.ToLowerInvariant();
                TargetCountries targetCountries = EnumHelper.GetValueOfEnum<TargetCountries>(countryCodeISO);

                if (targetCountries == TargetCountries.France || targetCountries == TargetCountries.Monaco)
                {
                    locationKinds = LocationKinds.City;
                }
                else
                {
                    locationKinds = LocationKinds.City | LocationKinds.RegionLevel1;
                }
            }

            LocationKindsEventArgs locationKindsEventArgs = new LocationKindsEventArgs();
            locationKindsEventArgs.CountryCodeIso = countryCodeISO;
            // A null return means nobody subscribed, which keeps the computed default. With any
            // subscriber, its LocationKinds value wins even if no handler set it.
            locationKindsEventArgs = OnGetLocationKinds(locationKindsEventArgs);

            // Retourner la valeur de l'événement s'il a été géré
            if (locationKindsEventArgs != null)
            {
                return locationKindsEventArgs.LocationKinds;
            }
            // Retourner le résultat par défaut
            return locationKinds;
        }

        /// <summary>
        /// Événement de type d'emplacement proposé par le pays
        /// </summary>
        public event EventHandler<LocationKindsEventArgs> GetLocationKinds;

        private LocationKindsEventArgs OnGetLocationKinds(LocationKindsEventArgs locationKindsEventArgs)
        {
            // Copied to a local so a subscriber leaving between the null check and the call cannot
            // cause a null invocation.
            EventHandler<LocationKindsEventArgs> handler = GetLocationKinds;
            if (handler != null)
            {
                handler(this, locationKindsEventArgs);
                // The same instance handed to the handlers is returned, so the caller reads
                // whatever the last handler wrote into it.
                return locationKindsEventArgs;
            }

            return null;
        }

        /// <summary>
        /// Initialisation d'un contexte de pays à partir de la liste des identifiants passés en argument
        /// </summary>
        /// <param name="countryCodes">Identifiants de pays</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        public void InitializeCountries(List<String> countryCodes, out BusinessResult businessResult)
        {
            CountryDataProvider Mgr = InstanceFor<CountryDataProvider>(CountryDataProvider.ContextDescription);
            CountryFilter filter = new CountryFilter();
            // Duplicate codes collapse in the HashSet. A null list throws from the HashSet
            // constructor.
            filter.IdsToLoad = new HashSet<String>(countryCodes);
            filter.LoadingLevel = LoadingLevel.MiniElements;
            Mgr.InitEntities(filter, out businessResult);
        }

        /// <summary>
        /// Méthode permettant de récupérer tous les pays
        /// </summary>
        public override List<Country> GetCountries(QueryParamsBase queryParams, out BusinessResult br)
        {
            CountryDataProvider mgr = InstanceFor<CountryDataProvider>(CountryDataProvider.ContextDescription);

            CountryFilter filter = new CountryFilter();
            filter.LoadingLevel = LoadingLevel.Elements;
            // Loads every country at Elements level; queryParams does not narrow the result.
            IEnumerable<Country> entities = mgr.GetEntities(filter, out br);

            if (entities != null)
            {
                return entities.ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Récupération d'un pays en spécifiant un code ISO
        /// </summary>
        /// <param name="countryCodeISO">Code ISO du pays</param>
        /// <param name="br">BusinessResult</param>
        /// <returns></returns>
        public override Country GetCountry(String countryCodeISO, out BusinessResult br)
        {
            br = new BusinessResult();

            // Reads the cache first; on a miss, the single country is loaded and then read again.
            // If loading reports violations, null is returned with br holding them.
            Country country = InstanceFor<CountryDataProvider>(CountryDataProvider.ContextDescription).GetEntity(countryCodeISO);
            if (country == null)
            {
                InitializeCountries(new List<string> { countryCodeISO }, out br);
                if (!br.HasViolations())
                {
                    country = InstanceFor<CountryDataProvider>(CountryDataProvider.ContextDescription).GetEntity(countryCodeISO);
                }
            }
           
           return country;
        }

        /// <summary>
        /// Méthode permettant de récupérer les régions de premier niveau d'un pays
        /// </summary>
        public override List<RegionLevel1> GetRegionsLevel1(LocationFilter filter, QueryParamsBase queryParams, out BusinessResult br)
        {
            // Throws on a null filter. The country ISO code is both the cache query key and a
            // filter field.
            ParameterHelper.CheckNullParameter(filter, "filter");

            IEnumerable<RegionLevel1> entities;

            RegionLevel1Filter regionLevel1Filter = new RegionLevel1Filter() { CountryCodeISO = filter.CountryCodeISO };
            // Without query parameters the full level-1 list is loaded. With them only a sample
            // matching the search text is loaded.
            if (queryParams == null)
            {
                regionLevel1Filter.LoadingLevel = LoadingLevel.Elements;
            }
            else
            {
                regionLevel1Filter.LoadingLevel = LoadingLevel.Sample;
                // Only the first three characters of the search text are sent as the filter value,
                // so "Bavaria" filters on "Bav"; shorter text is sent whole.
                if (queryParams.Criteria.ToString().Length > 3)
                {
                    regionLevel1Filter.FilterValue = queryParams.Criteria.ToString().Substring(0, 3);
                }
                else
                {
                    regionLevel1Filter.FilterValue = queryParams.Criteria.ToString();
                }
            }

            entities = InstanceFor<RegionLevel1DataProvider>(RegionLevel1DataProvider.Description).GetEntitiesByQueryKey(regionLevel1Filter.CountryCodeISO, regionLevel1Filter, out br);

            if (entities == null)
            {
                return null;
            }
            else
            {
                return entities.ToList();
            }
        }

        /// <summary>
        /// Récupération d'une région de premier niveau en spécifiant un code de région de premier niveau
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="br">BusinessResult</param>
        /// <returns></returns>
        public override RegionLevel1 GetRegionLevel1(LocationFilter filter, out BusinessResult br)
        {
            // Always returns an empty result; a code that is unknown or not loaded gives a null
            // region with no violation.
            br = new BusinessResult();

            // Throws if filter is null, since RegionLevel1Code is read without a check.
            return InstanceFor<RegionLevel1DataProvider>(RegionLevel1DataProvider.Description).GetEntity(filter.RegionLevel1Code);
        }

        /// <summary>
        /// Initialisation d'un contexte de codes de regions de premier niveau à partir de la liste des identifiants passés en argument
        /// </summary>
        /// <param name="regionCodes">Code de régions de premier niveau</param>
        /// <param name="countryCodeISO">CountryCodeISO</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        public void InitializeRegionsLevel1(List<String> regionCodes, String countryCodeISO, out BusinessResult businessResult)
        {
            RegionLevel1DataProvider Mgr = InstanceFor<RegionLevel1DataProvider>(RegionLevel1DataProvider.Description);
            RegionLevel1Filter filter = new RegionLevel1Filter();
            filter.IdsToLoad = new HashSet<String>(regionCodes);
            filter.LoadingLevel = LoadingLevel.MiniElements;
            filter.CountryCodeISO = countryCodeISO;
            Mgr.InitEntities(filter, out businessResult);
        }

        /// <summary>
        /// Initialisation de la région de second niveau personnalisée
        /// </summary>
        /// <param name="customRegionLevel2Name">Intitulé de la région de second niveau personnalisée</param>
        /// <returns>Code de la région de second niveau personnalisée</returns>
        public string InitializeCustomRegionLevel2(string customRegionLevel2Name)
        {
            return InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription).InitializeCustomRegionLevel2(customRegionLevel2Name);
        }

        /// <summary>
        /// Méthode pour créer une région de second niveau personnalisée
        /// </summary>
        /// <param name="proposedRegionLevel2">Région de second niveau proposée</param>
        /// <returns>
        /// La région créée, ou null si elle n'a pas d'intitulé
        /// </returns>
        public override RegionLevel2 CreateRegionLevel2(RegionLevel2 proposedRegionLevel2)
        {
            
            // Without a name nothing is created and null is returned. A null proposal throws here.
            if (!string.IsNullOrEmpty(proposedRegionLevel2.Name))
            {
                // The code is a fresh GUID, so custom regions never collide with official codes.
                // The proposal is changed in place and returned.
                proposedRegionLevel2.Code = Guid.NewGuid().ToString();
                InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription).CreateCustomRegionLevel2(proposedRegionLevel2);
                return proposedRegionLevel2;
            }
            return null;
        }

        /// <summary>
        /// Initialisation d'un contexte de regions à partir de la liste des identifiants passés en argument
        /// </summary>
        /// <param name="regionsLevel2Codes">Idnetifiants de régions</param>
        /// <param name="countryCodeISO">CountryCodeISO</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        public void InitializeRegionsLevel2(List<String> regionsLevel2Codes, String countryCodeISO, out BusinessResult businessResult)
        {
            RegionLevel2DataProvider Mgr = InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription);
            RegionLevel2Filter filter = new RegionLevel2Filter();
            filter.IdsToLoad = new HashSet<String>(regionsLevel2Codes);
            filter.LoadingLevel = LoadingLevel.MiniElements;
            filter.CountryCodeISO = countryCodeISO;
            Mgr.InitEntities(filter, out businessResult);
        }

        /// <summary>
        /// Récupération d'une région de second niveau en spécifiant un code ISO
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="br">BusinessResult</param>
        /// <returns></returns>
        public override RegionLevel2 GetRegionLevel2(LocationFilter filter, out BusinessResult br)
        {
            br = new BusinessResult();

            return InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription).GetEntity(filter.RegionLevel2Code);
        }

        /// <summary>
        /// Méthode permettant de récupérer les régions lavel 2 (cantons, états, etc.)
        /// </summary>
        public override List<RegionLevel2> GetRegionsLevel2(LocationFilter filter, QueryParamsBase queryParams, out BusinessResult br)
        {
            IEnumerable<RegionLevel2> entities = null;

            LoadingLevel loadingLevel;
            String searchKey = string.Empty;
            List<String> regionsLevel1Codes = new List<string>();
            IEnumerable<RegionLevel1> regionsLevel1 = null;

            HashSet<Guid> companyIds = null;
            // Company restriction applies only when the custom filter is a LocationPVFilter with
            // CompanyIds set; otherwise companyIds stays null.
            if (filter.CustomFilter is LocationPVFilter)
            {
                LocationPVFilter locationPVFilter = filter.CustomFilter as LocationPVFilter;
                if (locationPVFilter.CompanyIds != null)
                {
                    companyIds = new HashSet<Guid>(locationPVFilter.CompanyIds);
                }
            }

            if (queryParams == null)
            {
                loadingLevel = LoadingLevel.Elements;
            }
            else
            {
                loadingLevel = LoadingLevel.Sample;
                // Unlike level 1, the whole search text is passed here, not truncated.
                searchKey = queryParams.Criteria.ToString();
            }

            // Sans région de premier niveau, recherche de toutes les régions de second niveau du pays
            if (string.IsNullOrEmpty(filter.RegionLevel1Code))
            {
                // Without a level-1 code the search covers every level-1 region of the country;
                // with neither code an empty list comes back.
                if (!string.IsNullOrEmpty(filter.CountryCodeISO))
                {
                    // Liste de toutes les Regions de level 1 pour un pays
                    regionsLevel1 = GetRegionsLevel1(filter, null, out br);

                    if (!br.HasViolations() && regionsLevel1 != null)
                    {
                        foreach (RegionLevel1 rgLevel1 in regionsLevel1)
                        {
                            regionsLevel1Codes.Add(rgLevel1.Code);
                        }

                        // A country with no level-1 regions yields an empty list, not null, and br
                        // is the level-1 result.
                        if (regionsLevel1Codes.Count > 0)
                        {
                            // Uses LoadingKind.Search across several level-1 keys, while a single
                            // level-1 code uses the keyed query below.
                            entities = InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription)
                                .GetEntitiesByQueryKeys(new RegionLevel2Filter { CountryCodeISO = filter.CountryCodeISO, LoadingLevel = loadingLevel, FilterValue = searchKey, RegionsLevel1Codes = regionsLevel1Codes, CompanyIds = companyIds }, LoadingKind.Search, out br);

                            if (br.HasViolations() || entities == null)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return new List<RegionLevel2>();
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    br = new BusinessResult();
                    return new List<RegionLevel2>();
                }
            }

            else
            {
                regionsLevel1Codes.Add(filter.RegionLevel1Code);

                entities = InstanceFor<RegionLevel2DataProvider>(RegionLevel2DataProvider.ContextDescription)
                    .GetEntitiesByQueryKey(filter.RegionLevel1Code, new RegionLevel2Filter { CountryCodeISO = filter.CountryCodeISO, LoadingLevel = loadingLevel, FilterValue = searchKey, RegionsLevel1Codes = regionsLevel1Codes, CompanyIds = companyIds }, out br);

                if (br.HasViolations() || entities == null)
                {
                    return null;
                }
            }
            // Results are sorted by name in both branches; failures return null with br carrying
            // the violations.
            return entities.OrderBy(regionLevel2 => regionLevel2.Name).ToList();
        }

        /// <summary>
        /// Méthode permettant de récupérer toutes les villes d'une région
        /// </summary>
        public override List<City> GetCities(LocationFilter filter, QueryParamsBase queryParams, out BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            LoadingLevel loadingLevel = LoadingLevel.Elements;
            String searchKey = string.Empty;
            List<City> iLocationObjects = null;

            // Without a LocationPVFilter no search happens: null is returned with an empty result.
            LocationPVFilter locationPVFilter = filter.CustomFilter as LocationPVFilter;
            if (locationPVFilter != null)
            {
                if (queryParams != null)
                {
                    // Search text under three characters returns an empty list at once; this also
                    // guards the Substring(0, 3) calls below.
                    if (string.IsNullOrEmpty(queryParams.Criteria.ToString())
                        || queryParams.Criteria.ToString().Length < 3)
                    {
                        br = new BusinessResult();
                        return new List<City>();
                    }

                    loadingLevel = LoadingLevel.Sample;
                    // A new filter is built rather than changing the caller's, so the
                    // three-character City or PostalCode prefix does not leak back to the caller.
                    filter = new LocationFilter
                                 {
                                     CountryCodeISO = filter.CountryCodeISO,
                                     CustomFilter = filter.CustomFilter,
                                     RegionLevel1Code = filter.RegionLevel1Code,
                                     RegionLevel2Code = filter.RegionLevel2Code
                                 };

                    // Paths[0] chooses whether the prefix filters on name or postal code, e.g.
                    // criteria "Lyon" on "Name" sets City to "Lyo". Other paths set neither and
                    // rely on FilterValue, which keeps the full text.
                    if (queryParams.Paths[0] == "Name" || queryParams.Paths[0] == "Value")
                    {
                        filter.City = queryParams.Criteria.ToString().Substring(0, 3);
                    }
                    if (queryParams.Paths[0] == "PostalCode")
                    {
                        filter.PostalCode = queryParams.Criteria.ToString().Substring(0, 3);
                    }
                    searchKey = queryParams.Criteria.ToString();
                }

                CityFilter cityFilter = new CityFilter
                                            {
                                                DataKinds = locationPVFilter.DataKinds,
                                                IsFilteredByCountry = locationPVFilter.IsFilteredByCountry,
                                                LoadingLevel = loadingLevel,
                                                FilterValue = searchKey,
                                                LocationFilter = filter,
                                                FarmIds = locationPVFilter.FarmIds,
                                                HarvestYearId = locationPVFilter.HarvestYearId,
                                                IsUsedInPlotOnly = locationPVFilter.IsUsedInPlotOnly,
                                                IsUsedInFarmOnly = locationPVFilter.IsUsedInFarmOnly,
                                                IsUsedInCadastralPlotOnly = locationPVFilter.IsUsedInCadastralPlotOnly,
                                                IsUsedInIsletOnly = locationPVFilter.IsUsedInIsletOnly,
                                                IsUsedInFertiPlotOnly = locationPVFilter.IsUsedInFertiPlotOnly,
                                                CompanyIds = locationPVFilter.CompanyIds,
                                                SelectedKeys = locationPVFilter.SelectedKeys,
                                                FarmCityNames = locationPVFilter.FarmCityNames,
                                                PlotCityNames = locationPVFilter.PlotCityNames
                                            };

                IEnumerable<CityPV> iLocationObjectPVs = InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntities(cityFilter, out br);

                if (iLocationObjectPVs != null)
                {
                    iLocationObjects = CitiesPVToCities(iLocationObjectPVs.ToList());
                }
                else
                {
                    iLocationObjects = null;
                }

            }
            else
            {
                br = new BusinessResult();

            }

            return iLocationObjects;
        }

        /// <summary>
        /// Récupération d'une ville à partir d'un filtre
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <param name="br">BusinessResult</param>
        /// <returns></returns>
        public override City GetCity(LocationFilter filter, out BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            br = new BusinessResult();

            CityFilter cityFilter = new CityFilter { LocationFilter = filter };
            LocationPVFilter locationPVFilter = filter.CustomFilter as LocationPVFilter;
            if (locationPVFilter != null)
            {
                cityFilter.DataKinds = locationPVFilter.DataKinds;
            }

            // Always returns an empty result; a city that is not found comes back as null.
            return CityPVToCity(InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntity(cityFilter));
        }

        /// <summary> Récupération d'une ville en spécifiant un identifiant de ville issu du référentiel communal </summary>
        ///
        /// <param name="referentialCityId"> Identifiant d'une ville du référentiel communal </param>
        ///
        /// <returns> Ville </returns>
        public City GetCityFromReferentialCityId(string referentialCityId)
        {
            if (!string.IsNullOrEmpty(referentialCityId))
            {
                var cityDataProvider = InstanceFor<CityDataProvider>(CityDataProvider.Description);
                var cityFilter = new CityFilter { DataKinds = DataKinds.People, LoadingLevel = LoadingLevel.Elements, LocationFilter = new LocationFilter() };

                BusinessResult businessResult;
                // Loads every People city and searches it in memory; the business result of this
                // load is not used.
                var locationObjectPvs = cityDataProvider.GetEntities(cityFilter, out businessResult)?.ToList();

                // Returns the first city whose NationalCityId matches; an empty or null identifier
                // or no match gives null.
                if (locationObjectPvs != null
                    && locationObjectPvs.FindAll(item => item.NationalCityId == referentialCityId).Count > 0)
                {
                    return CityPVToCity(locationObjectPvs.First(item => item.NationalCityId == referentialCityId));
                }
            }

            return null;
        }

        /// <summary>
        /// Recherche des villes
        /// </summary>
        /// <param name="param">Object QueryFilterParams qui peut être passé par rapport aux champs de recherches disponible sur la vue de récupérer ce paramètre. <see cref="QueryFilterParams"/></param>
        /// <param name="options">Object QueryFilterOptions qui peut configurer le comportement de mise en oeuvre du cache. <see cref="QueryFilterOptions"/></param>
        /// <param name="autocompletion">Autocompletion</param>
        /// <returns></returns>
        public override IEnumerable<City> FilterCities(QueryFilterParams param, QueryFilterOptions options, out String autocompletion)
        {
            // For under three characters the search still runs but without an error message,
            // matching the three-character minimum in GetCities.
            if (param.Criteria.ToString().Length < 3)
            {
                options.WithErrorMessage = false;
            }
            return base.FilterCities(param, options, out autocompletion);
        }
        #endregion

        #region Initialisation ville à code postal custom

        /// <summary>
        /// Initialisation d'une ville avec un code postal custom (Id calculé)
        /// </summary>
        /// <param name="customPostalCode">Valeur du code postal</param>
        /// <returns>Idnetifiant de l'enregistrement de ville avec le code postal personnalisé</returns>
        public Guid InitializeCustomPostalCode(String customPostalCode)
        {
            return InstanceFor<CityDataProvider>(CityDataProvider.Description).InitializeCustomPostalCode(customPostalCode);
        }

        /// <summary>
        /// Initialisation d'un contexte de villes à partir de la liste des identifiants passés en argument
        /// </summary>
        /// <param name="cityIds">identifiants de villes</param>
        /// <param name="dataKinds">DataKinds à passer !</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        public void InitializeCities(List<String> cityIds, DataKinds dataKinds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(cityIds, "cityIds");
            ParameterHelper.CheckNullParameter(dataKinds, "dataKinds");

            HashSet<Guid> identifiers = new HashSet<Guid>();
            // Empty identifiers are skipped; any other string that is not a GUID throws a
            // FormatException.
            foreach (var item in cityIds.Where(item => !string.IsNullOrEmpty(item)))
            {
                identifiers.Add(new Guid(item));
            }

            // The count tested is the input list's, so a list of only empty strings still queries,
            // with an empty IdsToLoad set.
            if (cityIds.Count > 0)
            {
                // Called only to load the cache; the returned entities are dropped.
                InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntities(new CityFilter { DataKinds = dataKinds, IdsToLoad = identifiers, LoadingLevel = LoadingLevel.MiniElements }, out businessResult);
            }
            else
            {
                businessResult = new BusinessResult();
            }
        }

        /// <summary>
        /// Méthode pour créer une ville personnalisée à partir d'un code postal
        /// </summary>
        /// <param name="proposedCity">Ville proposée</param>
        /// <returns>
        /// La ville créée, ou null si elle n'a pas de code postal
        /// </returns>
        public override City CreatePostalCodeCity(City proposedCity)
        {
            // Without a postal code nothing is created and null is returned; a null proposal
            // throws.
            if (!String.IsNullOrEmpty(proposedCity.PostalCode))
            {
                // A new GUID identifier is assigned before conversion, since CityToCityPV parses
                // Id as a Guid.
                proposedCity.Id = Guid.NewGuid().ToString();
                InstanceFor<CityDataProvider>(CityDataProvider.Description).CreateCustomCity(CityToCityPV(proposedCity));
                return proposedCity;
            }
            return null;
        }

        /// <summary>
        /// Création ou mise à jour d'une ville utilisateur
        /// </summary>
        /// <param name="city">Ville</param>
        /// <param name="businessResult">Business result</param>
        public void CreateUserDataCity(CityPV city, out BusinessResult businessResult)
        {
            InstanceFor<CityDataProvider>(CityDataProvider.Description).CreateCity(city, out businessResult);
        }

        /// <summary>
        /// Méthode permettant de savoir si une ville est une ville personnalisée
        /// </summary>
        /// <param name="city">Ville à tester</param>
        /// <returns>true si la ville est une ville personnalisée</returns>
        public override bool IsCustomCity(City city)
        {
            ParameterHelper.CheckNullParameter(city, "city");
            // An empty Id is never custom; the check runs before conversion, which would throw on
            // an empty Guid string.
            return !string.IsNullOrEmpty(city.Id) && InstanceFor<CityDataProvider>(CityDataProvider.Description).IsCustomCity(CityToCityPV(city));
        }

        /// <summary>
        /// Méthode permettant de savoir si une ville est une ville personnalisée
        /// </summary>
        /// <param name="cityId">Id de la ville</param>
        /// <returns>true si la ville est une ville personnalisée</returns>
        public bool IsCustomCity(String cityId)
        {
            // Only Id is set, so the custom-city test must rely on the identifier alone. A
            // non-GUID id throws in conversion.
            return IsCustomCity(new City { Id = cityId });
        }

        /// <summary>
        /// Méthode permettant de savoir si une ville est basée sur le référentiel communal
        /// </summary>
        /// <param name="cityId">Id de la ville</param>
        /// <returns>true si la ville est basée sur le référentiel communal</returns>
        public bool IsReferentialCity(String cityId)
        {
            if (!string.IsNullOrEmpty(cityId))
            {
                // This result is only ever freshly created and is not passed to the lookup.
                BusinessResult cityBusinessResult = new BusinessResult();

                CityPV city = InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntity(new CityFilter { DataKinds = DataKinds.Referential, LocationFilter = new LocationFilter { CityId = cityId } });
                if (city != null && !cityBusinessResult.HasViolations())
                {
                    // The referential flag is compared with 1; any other value counts as
                    // non-referential.
                    return city.IsReferential == 1;
                }
            }

            return false;
        }
        #endregion



        #region Méthodes privées

        /// <summary>
        /// Converts only identifier, code, name, postal code and second-level region fields; a null
        /// input gives null.
        /// </summary>
        private City CityPVToCity(CityPV cityPV)
        {
            if (cityPV == null)
            {
                return null;
            }

            return new City
            {
                Id = cityPV.Id.ToString(),
                Code = cityPV.Code,
                Name = cityPV.Name,
                PostalCode = cityPV.PostalCode,
                RegionLevel2Name = cityPV.RegionLevel2LocationName,
                RegionLevel2Code = cityPV.RegionLevel2LocationCode
            };
        }

        /// <summary>
        /// The Id must be a valid GUID string, otherwise the Guid constructor throws.
        /// </summary>
        private CityPV CityToCityPV(City city)
        {
            if (city == null)
            {
                return null;
            }

            return new CityPV
            {
                Id = new Guid(city.Id),
                Code = city.Code,
                Name = city.Name,
                PostalCode = city.PostalCode,
                RegionLevel2LocationName = city.RegionLevel2Name,
                RegionLevel2LocationCode = city.RegionLevel2Code
            };
        }

        private List<City> CitiesPVToCities(List<CityPV> citiesPV)
        {
            if (citiesPV == null)
            {
                return null;
            }

            var list = new List<City>();
            City city = null;
            
            // Null entries are dropped, so the output can be shorter than the input but keeps its
            // order.
            foreach (var item in citiesPV)
            {
                city = CityPVToCity(item);
                if (city != null)
                {
                    list.Add(city);
                }
            }

            return list;
        }
        #endregion
    }
}
