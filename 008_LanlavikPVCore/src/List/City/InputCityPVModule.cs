/*
 * Drives an editable city list: it wires handlers into the view, the lookups and the location
 * provider, loads cities in pages, and saves the current edit through the city service. The
 * constructor attaches every handler, so lookup filters, default values, delete messages and saves
 * all run back through this module's CurrentItems. Lookup Initialize handlers copy the current
 * item's country, regions and city into the lookup parameters before the lookup runs. After a
 * successful save or a load, InitLocationCaches fills the location provider's caches for the
 * countries, regions and cities the items use. UnCableGetLocationKind detaches the location-kinds
 * handler wired in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City.InputCityPV;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.List.City
{
	/// <summary>
	/// Each handler below reads the item being edited from CurrentItems.CurrentItem, and most check
	/// it for null first, since a list can have no current item.
	/// </summary>
	public class InputCityPVModule : PVModule<CityPV, CityPVView>
	{

		#region "Constructor"

		public InputCityPVModule()
			: base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
		{
			// Saving goes through Manager_SaveExecuted, which chooses between delete, add and
			// update and reports failure back through e.Success.
			Manager.SaveExecuted += Manager_SaveExecuted;
			CityPVView.CityPVViewInstance.SetDefaultValues += CityPVViewInstance_SetDefaultValues;
			CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
			// Each lookup's events are keyed by the view property it edits, so each Initialize
			// handler below only shapes the lookup for its own field.
			LookupRegionLevel1Module.LookupEvents[CityPVView.RegionLevel1LocationCodeProperty].Initialize += LookupRegionLevel1_Initialize;
			LookupRegionLevel2Module.LookupEvents[CityPVView.RegionLevel2LocationCodeProperty].Initialize += LookupRegionLevel2_Initialize;
			LookupCityModule.LookupEvents[CityPVView.NationalCityIdProperty].Initialize += LookupCity_Initialize;
			LookupCityNameModule.LookupEvents[CityPVView.NameProperty].Initialize += LookupCityName_Initialize; //IW182120
			// Detached again by UnCableGetLocationKind, which must target the same provider
			// instance to undo this subscription.
			InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
				.GetLocationKinds += InputCityPVModule_GetLocationKinds;
			CityPVView.NationalCityIdProperty.Changed += NationalCityIdProperty_Changed;
            CityPVView.NameProperty.Changed += NameProperty_Changed; //IW183278
            CityPVView.CountryCodeProperty.Changed += CountryCodeProperty_Changed; //IW1181427
		}

        /// <summary>
        /// Resolves a typed city name to an id. Cities whose Name matches the criteria are fetched,
        /// limited to the Incubeasy data kind and, when an item is current, to its country. The
        /// first result whose name is exactly equal (case-sensitive ==) and whose Id is not empty
        /// supplies NationalCityId. With no such match NationalCityId keeps its value, and an empty
        /// name does nothing.
        /// </summary>
        private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CityPV, CityPVView, string> e)
        {
	         if (!string.IsNullOrEmpty(e.CurrentValue))
	         {
				 BusinessResult businessResult;
				 //IW183278
                 QueryFilterParams queryParamsCriteria = new QueryFilterParams();
                 queryParamsCriteria.Criteria = e.CurrentValue;
                 queryParamsCriteria.Paths = new[] { "Name" };
                 //IW183278 - end
				 //Rechercher l'ID de la ville
                  var locationFilter = new LocationFilter
                  {
                      CustomFilter = new LocationPVFilter { DataKinds = DataKinds.Incubeasy }
                  };
                 if (CurrentItems != null && CurrentItems.CurrentItem != null)
                     locationFilter.CountryCodeISO = CurrentItems.CurrentItem.CountryCode;

                 var resCities = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
                 .GetCities(locationFilter, queryParamsCriteria, out businessResult);
                if (resCities != null)
                 {
                     if (resCities.Count > 0)
                     {
                             // Example: if the query returns "Lyons" and "Lyon" for the text
                             // "Lyon", only "Lyon" is taken; with several exact matches the first
                             // one wins.
                             var currentCity = resCities.Where(res => res.Name == e.CurrentValue).FirstOrDefault();
                             if (currentCity != null && !string.IsNullOrEmpty(currentCity.Id))
                             {
								 if (CurrentItems != null && CurrentItems.CurrentItem != null)
                                 {
									CurrentItems.CurrentItem.NationalCityId = currentCity.Id;
                                 }
                             }
                     }
                 }
				
	         }           
        }

        #region lookupCityName
		/// <summary>
        /// IW182120
        /// </summary>
        private void LookupCityName_Initialize(object sender, InitializeLookupModuleEventArgs<CityFilter> e)
		{
            //IW182120
			if(e.QueryParams != null)
			{
				// Runs only when the lookup carries query params; the Incubeasy data kind is set
				// both on the params and on the nested location filter's custom filter.
				e.Params.DataKinds = DataKinds.Incubeasy;
				e.Params.LocationFilter = new LocationFilter();
				// IW174626
				if (CurrentItems != null && CurrentItems.CurrentItem != null)
				{
					// With a current item the lookup is restricted to its country and flagged as
					// filtered by country; otherwise no country limit is set.
					e.Params.LocationFilter.CountryCodeISO = CurrentItems.CurrentItem.CountryCode;
					e.Params.IsFilteredByCountry = true;//IW174626
				}
				e.Params.LocationFilter.CustomFilter =  new LocationPVFilter{ DataKinds = DataKinds.Incubeasy };

				e.Params.LoadingLevel = LoadingLevel.Code;
				// The typed search text becomes the filter value, and only the Code loading level
				// is requested.
				e.Params.FilterValue = e.QueryParams.Criteria.ToString();

				// IW183278
				if (CurrentItems != null && CurrentItems.CurrentItem != null)
				{
					// Whether filtering is enabled is decided by the helper from the current item
					// and its NationalCityId.
					e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem,
				   CurrentItems.CurrentItem.NationalCityId);
				}
                //IW183278 - end

			}
		}
		//IW182120 - end
		#endregion
		/// <summary>
		/// IW1181427
		/// </summary>
		private void CountryCodeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CityPV, CityPVView, string> e)
		{
		  	// Acts only when violations are pending and the country really changed; it then clears
		  	// them and raises the Code property on the current item so Code is notified again
		  	// under the new country.
		  	if(GetCurrentBusinessResult().HasViolations() && (e.CurrentValue != e.OldValue))
			{
			 	//IW1181427
		   		ClearBusinessResult(); 
			 	CityPVView.CodeProperty.RaiseProperty(CurrentItems.CurrentItem);
			}
		}
		
		private void NationalCityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CityPV, CityPVView, string> e)
		{
			// Reads the new id from the view passed in the event; a null or empty id leaves the
			// business result and validation as they were.
			if (!String.IsNullOrEmpty(e.EntityView.NationalCityId))
			{
				ClearBusinessResult();

				//IW180279
				e.EntityView.Validate(CultureInfo.CurrentCulture);
			}
		}
			
		/// <summary>
		/// Region level 1 choices are narrowed to the current item's country.
		/// </summary>
		private void LookupRegionLevel1_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
		{
			if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				e.Params.CountryCodeISO = CurrentItems.CurrentItem.CountryCode;
			}
		}

		/// <summary>
		/// Region level 2 choices are narrowed by both the country and the level 1 region already
		/// chosen on the current item.
		/// </summary>
		private void LookupRegionLevel2_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
		{
			if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				e.Params.CountryCodeISO = CurrentItems.CurrentItem.CountryCode;
				e.Params.RegionLevel1Code = CurrentItems.CurrentItem.RegionLevel1LocationCode;
			}
		}


		/// <summary>
		/// Fills the city lookup filter from the current item. When a NationalCityId is set, it
		/// becomes the CityId and the only selected key; it must then be a GUID string, since new
		/// Guid throws FormatException otherwise.
		/// </summary>
		private void LookupCity_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
		{
			if (CurrentItems?.CurrentItem != null)
			{
				e.Params.CountryCodeISO = CurrentItems.CurrentItem.CountryCode;
				e.Params.RegionLevel1Code = CurrentItems.CurrentItem.RegionLevel1LocationCode;
				e.Params.RegionLevel2Code = CurrentItems.CurrentItem.RegionLevel2LocationCode;
				e.Params.CityCode = CurrentItems.CurrentItem.NationalCityCode;
				if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.NationalCityId))
				{
					e.Params.CityId = CurrentItems.CurrentItem.NationalCityId;
					e.Params.CustomFilter = new LocationPVFilter
					{
						SelectedKeys = new HashSet<Guid>(new[] { new Guid(CurrentItems.CurrentItem.NationalCityId) })
					};
				}
			}
			// Without a current item or an id, CustomFilter can still be null here, so a blank one
			// is created before the data kind is set on it.
			if (e.Params.CustomFilter == null)
			{
				e.Params.CustomFilter = new LocationPVFilter();
			}
			(e.Params.CustomFilter as LocationPVFilter).DataKinds = DataKinds.Incubeasy;

			// modif pour IW122364
			if (CurrentItems?.CurrentItem != null)
			{
				// A separate filter built from the same item values and sharing the same
				// CustomFilter instance is used to look up display names, which
				// CompleteLookupCityFilter writes into e.Params.
				var locationFilter = new LocationFilter
				{
					CountryCodeISO = CurrentItems.CurrentItem.CountryCode,
					RegionLevel1Code = CurrentItems.CurrentItem.RegionLevel1LocationCode,
					RegionLevel2Code = CurrentItems.CurrentItem.RegionLevel2LocationCode,
					CityCode = CurrentItems.CurrentItem.NationalCityCode,
					CityId = CurrentItems.CurrentItem.NationalCityId,
                 
					CustomFilter = e.Params.CustomFilter
				};
				var businessResult = CompleteLookupCityFilter(locationFilter, e);
				// A violation marks the event handled and is then shown; without violations
				// Handled is set to false.
				e.Handled = businessResult.HasViolations();
				ThrowBusinessResult(businessResult);
			}

		}

		/// <summary>
		/// Looks up region level 2, then region level 1, then the city, and returns at the first
		/// result with violations, so later names stay unfilled. Each name found is copied into
		/// e.Params, and a null result leaves that field untouched. The result returned is the one
		/// from the last provider call made, because each out parameter replaces the previous
		/// value.
		/// </summary>
		private BusinessResult CompleteLookupCityFilter(LocationFilter locationFilter, InitializeLookupModuleEventArgs<LocationFilter> e)
		{
			var businessResult = new BusinessResult();
			//1- Région
			var regionLevel2 = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
				.GetRegionLevel2(locationFilter, out businessResult);
			if (businessResult.HasViolations())
			{
				return businessResult;
			}
			if (regionLevel2 != null)
			{
				e.Params.RegionLevel2 = regionLevel2.Name;
			}

			//2 - Région complémentaire
			var regionLevel1 = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
				 .GetRegionLevel1(locationFilter, out businessResult);
			if (businessResult.HasViolations())
			{
				return businessResult;
			}
			if (regionLevel1 != null)
			{
				e.Params.RegionLevel1 = regionLevel1.Name;
			}

			//3 - City
			var city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
				 .GetCity(locationFilter, out businessResult);
			if (businessResult.HasViolations())
			{
				return businessResult;
			}
			if (city != null)
			{
				e.Params.City = city.Name;
			}

			return businessResult;
		}

		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<CityPVView> e)
		{
			// The delete confirmation text is built by CityPVDeleteManager for this module, called
			// with false.
			e.Message = new CityPVDeleteManager(this).GetDeleteRequestMessage(false);
		}

		/// <summary>
		/// Fills a new entity with defaults from CityPVRule for the solution's country, then makes
		/// sure that country is present in the provider's cache.
		/// </summary>
		private void CityPVViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<CityPV, CityPVView> e)
		{
			var businessResult = new BusinessResult();

			//Lancement règle d'affectation des valeurs par défaut
			var rule = new CityPVRule();
			rule.InitializeDefaultValues(e.NewEntity, FunctionManagerClientHelper.GetSolutionCountryCode(), businessResult);

			//Si le pays n'est pas présent dans le cache, on le récupère et on l'ajoute au cache
			if (InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCountry(e.NewEntity.CountryCode, out businessResult) == null)
			{
				InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
				.InitializeCountries(new List<string> { e.NewEntity.CountryCode }, out businessResult);
			}
			//Si au moins une erreur est remontée, on affiche un message
			if (businessResult.HasViolations())
			{
				ThrowBusinessResult(businessResult);
			}
		}



		/// <summary>
		/// Deleted entities take priority: if any exist, only the delete runs, even when the
		/// current item is also added or modified. Otherwise the current item is added or updated
		/// according to its state. If it is neither, no service call is made, and the notifier
		/// still fires with the args as constructed.
		/// </summary>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			//Sauvegarde
			BusinessResult businessResult = new BusinessResult();
			//Permet de notifier les listes concernées
			CityDataChangedNotifierEventArgs notifierEventArgs =
				new CityDataChangedNotifierEventArgs();


			//Suppression des objets (sur mode liste : sélection multiple)
			if (DeletedEntities.Count > 0)
			{
				new CityPVDeleteManager(this).TryDeleteEntities(out businessResult);
				notifierEventArgs.Action = StateContextInfoLevel.Deleted;
				notifierEventArgs.Ids = new List<Guid>();
				// The ids sent with the delete notification are taken from the selected items.
				foreach (var item in CurrentItems.SelectedItems)
				{
					notifierEventArgs.Ids.Add(item.Id);
				}
			}
			else if (CurrentItems.CurrentItem != null)
			{
				//Ajout d'un nouvel objet
				if (CurrentItems.CurrentItem.IsAdded)
				{
					ServiceProviderHelper<IInputCityPVService>.Instance.AddCity(CurrentItems.CurrentItem.Entity, out businessResult);
					notifierEventArgs.Action = StateContextInfoLevel.Added;
					notifierEventArgs.Ids = new List<Guid>();
					notifierEventArgs.Ids.Add(CurrentItems.CurrentItem.Id);

				}
				//Modification d'un objet existant
				else if (CurrentItems.CurrentItem.IsModified)
				{
					ServiceProviderHelper<IInputCityPVService>.Instance.UpdateCity(CurrentItems.CurrentItem.Entity, out businessResult);
					notifierEventArgs.Action = StateContextInfoLevel.Modified;
					notifierEventArgs.Ids = new List<Guid>();
					notifierEventArgs.Ids.Add(CurrentItems.CurrentItem.Id);
				}
			}

			//On vérifie si on a des messages
			if (businessResult.HasViolations())
			{
				//Si Oui on les affiche
				ThrowBusinessResult(businessResult);
				// Tells the manager the save failed; the change notification and the cache reload
				// happen only on the else branch.
				e.Success = false;
			}
			else
			{
				//Sinon on notifie les changements
				InstanceFor<UINotifier<CityDataChangedNotifierEventArgs>>
					(ListDataChangedNotifierDescriptions.CityDataNotifierChangedDescription).Notify(notifierEventArgs);
				//IW176592
				InitLocationCaches();
			}

		}

		/// <summary>
		/// Checks the number of cities against the CityPV threshold before loading anything, then
		/// loads them page by page and hands the full list to CurrentEntities. A failing threshold
		/// or count result goes through CheckBusinessResult, and a failing merged load result stops
		/// before any entity is loaded.
		/// </summary>
		public void LoadData()
		{
			//Gestion multi-résultats (dépassement seuil)
			//Permet de concaténer les messages liés aux différents thresholds
			BusinessResult businessResult = new BusinessResult();
			CityPVFilter cityFilter = new CityPVFilter();
			cityFilter.DefaultFilterSettings = PVContextManager.DefaultFilterSettings;
			cityFilter.LoadingLevel = LoadingLevel.Localized3;
			// IW173169 - on force à faux pour obtenir toutes les villes
			cityFilter.LoadFromReferential = false;//IW110339

			//Permet de gérer les seuils et de recevoir le résultat à afficher (bloquant ?)
			cityFilter.RespectThreshold = false; //Pour accéder à la méthode count du service.

			BusinessResult<Threshold> threshold = ServiceProviderHelper<IThresholdService>.Instance.GetThreshold(ThresholdConcept.CityPV);
			CheckBusinessResult(threshold);

			BusinessResult<int> result = ServiceProviderHelper<IInputCityPVService>.Instance.Count(cityFilter);
			CheckBusinessResult(result);

			// The blocking limit is Value times BlockValue: with Value 500 and BlockValue 2, a
			// count of 1001 stops with HasTooManyItems, while 1000 goes on to loading.
			if (result.Value > (threshold.Value.Value * threshold.Value.BlockValue))
			{
				//Too many items.
				businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Error, "Common.Message.HasTooManyItemsSupport");
				CheckBusinessResult(businessResult);
				return;
			}

			//DataPaging loading
			List<CityPV> entities = new List<CityPV>();

			cityFilter.RespectThreshold = true;//We want to retrieve all items. Even the one over the threshold value

			//Initialisation pour la pagination.
			cityFilter.LastLoadedId = Guid.Empty;
			BusinessResult<List<CityPV>> partialResult;

			// Each call passes the Id of the last entity loaded so far as LastLoadedId, starting
			// from Guid.Empty, and the loop ends at the first empty page. Example: pages of 3, 2
			// and 0 items take three Load calls and give 5 entities. Messages from every page are
			// merged and checked once after the loop.
			do
			{
				partialResult = ServiceProviderHelper<IInputCityPVService>.Instance.Load(cityFilter);
				businessResult.Merge(partialResult);
				if (partialResult.Value.Count == 0)
				{
					break;
				}
				entities.AddRange(partialResult.Value);
				cityFilter.LastLoadedId = entities[entities.Count - 1].Id;
			} while (true);

			if (!CheckBusinessResult(businessResult))
			{
				return;
			}

			// Reached only when CheckBusinessResult accepted the merged result of all pages.
			CurrentEntities.LoadFrom(entities);
			InitLocationCaches();
		}

		/// <summary>
		/// Warms the location provider's caches for the values the current items use, merging each
		/// call's result and showing them all once at the end.
		/// </summary>
		private void InitLocationCaches()
		{

			BusinessResult businessResult = new BusinessResult();

			// Initialize caches
			var locationProvider = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription);

			// Country - IW141773
			var countryCodes = CurrentItems.Select(item => item.CountryCode).Distinct().ToList();
            // Distinct makes one call cover all countries; an empty list skips the call.
            if (countryCodes.Count > 0)
			{
				BusinessResult res;
				locationProvider.InitializeCountries(countryCodes, out res);
				businessResult.Merge(res);
			}

			// City
			var nationalCityIds = CurrentItems.Select(item => item.NationalCityId).Where(item => !string.IsNullOrEmpty(item)).Distinct().ToList();
            // Empty city ids are dropped and duplicates removed before the single call.
            if (nationalCityIds.Count > 0)
			{
				BusinessResult res;
				locationProvider.InitializeCities(nationalCityIds, DataKinds.Incubeasy, out res);
				businessResult.Merge(res);
			}

			// RegionLevel1 - IW151013
			var groupByRegionLevel1 = CurrentItems.Select(item => new Tuple<string, string>(item.CountryCode, item.RegionLevel1LocationCode)).ToList().GroupBy(item => item.Item1);
			// Level 1 region codes are grouped by country, and each group is sent with its country
			// code. Example: items (FR, 75), (FR, 69), (FR, 75), (ES, M) give two calls: [75, 69]
			// for FR and [M] for ES.
			foreach (var grp in groupByRegionLevel1)
			{
				BusinessResult res;
				locationProvider.InitializeRegionsLevel1(grp.Select(item => item.Item2).Distinct().ToList(), grp.Key, out res);
				businessResult.Merge(res);
			}
			// RegionLevel2 - IW151013
			var groupByRegionLevel2 = CurrentItems.Select(item => new Tuple<string, string>(item.CountryCode, item.RegionLevel2LocationCode)).ToList().GroupBy(item => item.Item1);
			// Same grouping by country as for level 1, using the level 2 region codes.
			foreach (var grp in groupByRegionLevel2)
			{
				BusinessResult res;
				locationProvider.InitializeRegionsLevel2(grp.Select(item => item.Item2).Distinct().ToList(), grp.Key, out res);
				businessResult.Merge(res);
			}

			//IW176592
			ThrowBusinessResult(businessResult);
		}

		#endregion

		#region "Public static property"

		/// <summary>
		/// Region level 1 gets full rights only when the solution country is FR, ES_MI, ES or CH;
		/// any other country gets none.
		/// </summary>
		public static RightType RegionLevel1RightType
		{
			get
			{
				string countryCodeIso = FunctionManagerClientHelper.GetSolutionCountryCode();
				if (EnumHelper.GetValueOfEnum<TargetCountries>(countryCodeIso) == TargetCountries.FR
				|| EnumHelper.GetValueOfEnum<TargetCountries>(countryCodeIso) == TargetCountries.ES_MI
				|| EnumHelper.GetValueOfEnum<TargetCountries>(countryCodeIso) == TargetCountries.ES
				|| EnumHelper.GetValueOfEnum<TargetCountries>(countryCodeIso) == TargetCountries.CH
				)
				{
					return RightType.All;
				}
				else
				{
					return RightType.None;
				}
			}
		}

		/// <summary>
		/// Region level 2 gets full rights only when the solution country is FR.
		/// </summary>
		public static RightType RegionLevel2RightType
		{
			get
			{
				if (EnumHelper.GetValueOfEnum<TargetCountries>(FunctionManagerClientHelper.GetSolutionCountryCode()) == TargetCountries.FR)
				{
					return RightType.All;
				}
				else
				{
					return RightType.None;
				}
			}
		}

		#endregion

		#region "Labels"

		/// <summary>
		/// Starts from the generic level 2 label and lets the country checks override it in order,
		/// so the last match wins; with no current item the generic label is returned.
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.CountryCode")]
		[DependOn("CurrentItems[AnyItems].IsSelected")]
		public string RegionLevel2Label
		{
			get
			{
				string label = ApplicationResources.Instance.GetString("Core.List.City.InputCityPVForm.RegionLevel2");
				if (CurrentItems.CurrentItem != null)
				{
					if (EnumHelper.GetValueOfEnum<TargetCountries>(CurrentItems.CurrentItem.CountryCode) == TargetCountries.QC
						|| EnumHelper.GetValueOfEnum<TargetCountries>(CurrentItems.CurrentItem.CountryCode) == TargetCountries.ON
						|| EnumHelper.GetValueOfEnum<TargetCountries>(CurrentItems.CurrentItem.CountryCode) == TargetCountries.ES)
					{
						label = ApplicationResources.Instance.GetString("Core.List.City.InputCityPVForm.RegionLevel2ESITNL");
					}
					if (EnumHelper.GetValueOfEnum<TargetCountries>(CurrentItems.CurrentItem.CountryCode) == TargetCountries.PT)
					{
						label = ApplicationResources.Instance.GetString("Core.List.City.InputCityPVForm.RegionLevel2PT");
					}
					if (EnumHelper.GetValueOfEnum<TargetCountries>(CurrentItems.CurrentItem.CountryCode) == TargetCountries.PT)
					{
						label = ApplicationResources.Instance.GetString("Core.List.City.InputCityPVForm.RegionLevel2BE");
					}
					if (EnumHelper.GetValueOfEnum<TargetCountries>(CurrentItems.CurrentItem.CountryCode) == TargetCountries.CH)
					{
						label = ApplicationResources.Instance.GetString("Core.List.City.InputCityPVForm.RegionLevel2CH");
					}
				}
				return label;

			}
		}

        [DependOn("CurrentItems.CurrentItem.CountryCode")]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public string CityCodeLabel
        {
            get
            {
                // The CityCodeFR label is the default and stays when no item is current or the
                // item's country is EU; any other country gets the generic city code label.
                string label = ApplicationResources.Instance.GetString("Core.List.City.InputCityPVForm.CityCodeFR");
                if (CurrentItems.CurrentItem != null && EnumHelper.GetValueOfEnum<TargetCountries>(CurrentItems.CurrentItem.CountryCode) != TargetCountries.EU)
                    label = ApplicationResources.Instance.GetString("Core.List.City.InputCityPVForm.CityCode");
                
				return label;
            }
        }

        #endregion

        #region "LookupDisplayMode"

        /// <summary>
        /// TextOnly only when the provider says so for the current item's country; with no current
        /// item the full lookup view is shown.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.CountryCode")]
		public LookupDisplayMode RegionLevel2LookupDisplayMode
		{
			get
			{
				bool displayModeTextOnly = false;
				if (CurrentItems.CurrentItem != null)
				{
					displayModeTextOnly = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
						.IsRegionLevel2LookupDisplayModeTextOnly(CurrentItems.CurrentItem.CountryCode);
				}
				if (displayModeTextOnly)
				{
					return LookupDisplayMode.TextOnly;
				}
				else
				{
					// IW165297 - en fonction du pays, pour que le lookup ne s'affiche pas quand il n'y a pas de lookup ex USA
					return LookupDisplayMode.TextAndLookupView;
				}
			}
		}

		#endregion

		#region "Private"

		/// <summary>
		/// Picks location kinds from the country code carried by the event, not the current item's;
		/// FR gets Locality only, other countries Locality and SubLocality. Nothing is set when no
		/// item is current.
		/// </summary>
		private void InputCityPVModule_GetLocationKinds(object sender, LocationKindsEventArgs e)
		{
			// IW162732 - La catégorie peut dépendre du code pays
			if (CurrentItems.CurrentItem != null)
			{
				if (EnumHelper.GetValueOfEnum<TargetCountries>(e.CountryCodeIso.ToUpperInvariant()) == TargetCountries.FR)
				{
					e.LocationKinds = LocationKinds.Locality;
				}
				else
				{
					// IW165972 - Mexique
					e.LocationKinds = LocationKinds.Locality | LocationKinds.SubLocality;
				}
			}
		}


		#endregion

		#region "UnCable"

		/// <summary>
		/// Removes the handler attached in the constructor; until this runs the provider keeps the
		/// subscription and so keeps calling into this module.
		/// </summary>
		public void UnCableGetLocationKind()
		{
			InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription)
				.GetLocationKinds -= InputCityPVModule_GetLocationKinds;
		}

		#endregion

    }
}
