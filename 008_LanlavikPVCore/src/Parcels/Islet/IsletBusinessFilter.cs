/*
 * Keeps an islet filter entity and its view for the business filter, and keeps the city lookup and
 * city cache consistent with that filter. The constructor hooks the notifier, the city lookup's
 * Initialize event and the default settings module's FilterChanged event. Several of those
 * handlers read CurrentEntity, so LoadFilter must have built the entity first. LoadFilter builds
 * the entity once from the current default settings and loads its area unit. ClearFilter resets
 * the cities, kinds and area. A default settings change or an islet notification clears the
 * selected cities or refreshes the city cache.
 */
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Islet
{
	public class IsletBusinessFilterModule : UIItemModule<IsletFilter, IsletFilterView>, IBusinessFilterModule
	{
		#region fields

		/// <summary>
		/// Set by LoadFilter so the entity is built only on the first call; nothing shown resets
		/// it, so later calls keep the existing entity.
		/// </summary>
		private bool _isLoad;

		#endregion fields

		#region Properties

		/// <summary>
		/// Module associé au filtre saisissable des valeurs par défaut du filtre
		/// La saisie des valeurs par défaut se fait dans le panneau d'options 
		/// </summary>
		public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// The module argument must be non-null, because its FilterChanged event is subscribed
		/// straight away.
		/// </summary>
		public IsletBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
			: base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
		{
			InstanceFor<UINotifier<IsletBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.IsletBusinessFilterNotifierDescription).Notified += IsletBusinessFilterModule_Notified;

			LookupCityModule.LookupEvents[IsletFilterView.CityIdsProperty].Initialize += Cities_Initialize;

			DefaultFilterSettingsModule = defaultFilterSettingsModule;
			// Every default filter change goes to DefaultFilterSettingsChanged, which also empties
			// the selected cities.
			DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
		}

		private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
		{
			DefaultFilterSettingsChanged(e.ChangedFilters);
		}

		#endregion Constructors

		#region Private Properties
		
		// Propriétés immédiates -------------------------------------------------------------------

		public static UnitSettings UnitSettings
		{
			// Read from SettingsManager on each access; the value is not cached here.
			get { return SettingsManager.GetSettings<UnitSettings>(); }
		}

		// Propriétés statiques -------------------------------------------------------------------

		public static string SurfaceFormat
		{
			get { return ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.WorkProvision); }
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The city lookup may list only active cities used in islets for the current default farms
		/// and harvest year. Selected ids become SelectedKeys: a null CityIds gives null keys,
		/// empty strings are skipped and duplicates collapse, so ["", a, a] gives {a}.
		/// </summary>
		void Cities_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
		{
			string solutionCountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
			string countryId = string.Empty;
			string cityName = string.Empty;

            List<System.Guid> farmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
            System.Guid harvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
            DataKinds activeDataKinds = DataKinds.Active;
            HashSet<System.Guid> cityIds = null;
            if (CurrentEntity.CityIds != null)
            {
                cityIds = new HashSet<System.Guid>();
                foreach (var id in CurrentEntity.CityIds)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        cityIds.Add(new System.Guid(id));
                    }
                }
            }
            // Country filtering is off, so the farms, harvest year and islet usage bound the list.
            e.Params.CustomFilter = new LocationPVFilter()
            {
                DataKinds = activeDataKinds,
                IsFilteredByCountry = false,
                IsUsedInIsletOnly = true,
                SelectedKeys = cityIds,
                HarvestYearId = harvestYearId,
                FarmIds = farmIds
            };

            LocationHelper.LookupCityInitialize(this, solutionCountryCode, countryId, cityName, e.Params);
        }

		#endregion Private Methods

		#region Private Methods (for Event handler)

		/// <summary>
		/// Null arguments are ignored; otherwise the cache reload result goes through
		/// CheckBusinessResult.
		/// </summary>
		private void IsletBusinessFilterModule_Notified(object sender, IsletBusinessFilterNotifierEventArgs e)
		{
			if (e != null)
			{
				BusinessResult businessResult = new BusinessResult();
                
				businessResult.Merge(ReloadCityCache(e));

				CheckBusinessResult(businessResult);
			}
		}

		/// <summary>
		/// A Deleted or Updated action clears the city cache and reloads the selected ids at list
		/// level, under the same constraints as the lookup. Any other action only invalidates the
		/// cache. With no current item or a null CityIds, the returned result is the fresh empty
		/// one. An empty CityIds list leaves IdsToLoad unset.
		/// </summary>
		private BusinessResult ReloadCityCache(IsletBusinessFilterNotifierEventArgs e)
		{
			BusinessResult businessResult = new BusinessResult();

			if (e.Action == StateContextInfoLevel.Deleted || e.Action == StateContextInfoLevel.Updated)
			{
				// On supprime les éléments du cache de ville (provoquant la redemande au service de la part d'un lookup pour chaque id)
				InstanceFor<CityDataProvider>(CityDataProvider.Description).Clear();

				if (CurrentItem != null && CurrentItem.CityIds != null)
				{
					CityFilter cityFilter = new CityFilter();

					if (CurrentItem.CityIds.Count > 0)
					{
						cityFilter.IdsToLoad = new HashSet<System.Guid>();

						foreach (string id in CurrentItem.CityIds)
						{
							// Empty or malformed ids are skipped so they do not throw here.
							System.Guid cityId;
							if (System.Guid.TryParse(id, out cityId))
							{
								cityFilter.IdsToLoad.Add(cityId);
							}
						}
					}

					cityFilter.LoadingLevel = LoadingLevel.List;
					cityFilter.IsUsedInIsletOnly = true;
                    cityFilter.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
                    cityFilter.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
                    cityFilter.DataKinds = DataKinds.Active;

					// The out parameter replaces businessResult; the returned entities are not
					// used here.
					InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntities(cityFilter, out businessResult);
				}
			}
			else
			{
				InstanceFor<CityDataProvider>(CityDataProvider.Description).Invalidate();
			}

			return businessResult;
		}

		#endregion Private Methods (for Event handler)

		#region Implementation of IBusinessFilterModule Members

		public bool IsALRARIXFilter { get; set; }

		public override bool IsAlive
		{
			// When a host is set, liveness follows the host, so the filter lives exactly as long
			// as the host module.
			get { return HostModule == null ? base.IsAlive : ((IIsAliveProvider)HostModule).IsAlive; }
		}

		public RightType IsletKindsRightType
		{
			get 
			{
				// Kind selection is read-only only in map mode and outside ALRARIX filtering;
				// HostModule must be set and implement IMapModule or the cast fails.
				return ((IMapModule)HostModule).IsMapMode && !IsALRARIXFilter ? RightType.ReadOnly : RightType.NoRight;
			}
		}

		public IPVModule HostModule { get; set; }

		#endregion
		
		/// <summary>
		/// Called at the end of LoadFilter so a loaded filter starts with a non-null, empty city
		/// list.
		/// </summary>
		private void InitializeAdditionalFilter()
		{
		    CurrentEntity.CityIds = new List<string>();
		}

		/// <summary>
		/// An edit is opened only when none is in progress, and it is closed only if validation
		/// passes. An edit started by a caller therefore stays open. Kinds go back to ALRARIX alone
		/// for an ALRARIX filter and to no kind otherwise.
		/// </summary>
		public void ClearFilter()
		{
			bool isEditing = CurrentItem.IsEditing;

			if (!isEditing)
			{
				this.CurrentItem.BeginEdit();
			}

            if (CurrentItem.CityIds != null)
            {
                CurrentItem.CityIds.Clear();
            }

			if (this.IsALRARIXFilter)
			{
				CurrentItem.PVIsletKinds = PVIsletKinds.Alrarix;
			}
			else
			{
			    CurrentItem.PVIsletKinds = 0;
			}

			if (!isEditing && CurrentItem.Validate(CultureInfo.CurrentCulture))
			{
				CurrentItem.EndEdit();
			}

			// The area is reset on the entity first, then again through the view inside its own
			// edit scope.
			CurrentEntity.Area.Reset();

			bool isEditingArea = CurrentItem.Area.IsEditing;

			if (!isEditingArea)
			{
				this.CurrentItem.Area.BeginEdit();
			}

			this.CurrentItem.Area.Reset();

			if (!isEditingArea && CurrentItem.Area.Validate(CultureInfo.CurrentCulture))
			{
				CurrentItem.Area.EndEdit();
			}

			if (this.Validate(CultureInfo.CurrentCulture))
			{
				this.EndEdit();
			}
		}

		#region Implementation of IDefaultFilterViewModule Membres

		/// <summary>
		/// Selected cities are cleared because the lookup restricts cities by the default farms and
		/// harvest year that just changed.
		/// </summary>
		public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
		{
			CurrentEntity.DefaultFilterSettings = defaultFilterSettings;

		    if (CurrentItem.CityIds != null)
		    {
		        CurrentItem.CityIds.Clear();
		    }
		}

		#endregion


		/// <summary>
		/// The new entity takes the default settings module's current entity as its defaults.
		/// </summary>
		public void LoadFilter()
		{
			if (_isLoad)
			{
				return;
			}

			_isLoad = true;
			IsletFilter isletFilter = new IsletFilter
			{
				DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity,
				Area = new AreaFilter()
			};

			if (IsALRARIXFilter)
			{
				// The ALRARIX filter starts with only the ALRARIX kind selected; otherwise no kind is set.
				isletFilter.PVIsletKinds = PVIsletKinds.Alrarix;
			}

			this.CurrentEntity = isletFilter;

			BusinessResult businessResult;
			// Set after CurrentEntity is assigned, because CurrentItem is the view over that new
			// entity.
			CurrentItem.Area.Unit = ServiceProviderHelper<ILoadUnitService>.Instance.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.WorkProvision, out businessResult);

			InitializeAdditionalFilter();
        }

		public void SaveFilter()
		{
		}
	}
    

	#region Notifier

	/// <summary>
	/// Adds nothing to its base; ReloadCityCache reads the inherited Action.
	/// </summary>
	public class IsletBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
    {
    }
    #endregion Notifier
}
