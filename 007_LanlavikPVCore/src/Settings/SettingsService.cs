using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Third;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Service implementation of ISettingsService.
	/// </summary>
	public class SettingsService :
		ServiceBase, ISettingsService
	{
		#region public method(s)
		/// <summary>
		/// Loads all the settings.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded settings.</returns>
		public List<SettingsBase> LoadSettings(PVContextLevel level, out BusinessResult businessResult)
		{
			List<SettingsBase> settings = new List<SettingsBase>();
			businessResult = new BusinessResult();

			BusinessResult tmpBusinessResult;

			settings.Add(this.LoadAction(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadDiagnosis(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadBotanicalSpecies(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadPlot(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadParcelsGeneration(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadUnit(out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadMap(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadAttraction(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadFertiForm(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadSyncSettings(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);
			settings.Add(this.LoadVideo(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);

			settings.Add(LoadEconomic(level, out tmpBusinessResult));
			businessResult.Merge(tmpBusinessResult);

			// The groups from here on return BusinessResult<SettingsBase> rather than using an out
			// parameter, so the value and its errors come from the same object. The variable is
			// reused for each of these groups.
			BusinessResult<SettingsBase> economicSettings = this.LoadExchange(level);

			settings.Add(economicSettings.Value);
		    businessResult.Merge(economicSettings);

            economicSettings = this.LoadPrintingZoneSettings(level);

            settings.Add(economicSettings.Value);
            businessResult.Merge(economicSettings);

			economicSettings = LoadGrasslandYieldCalculatorSettings(level);

			settings.Add(economicSettings.Value);
			businessResult.Merge(economicSettings);

			economicSettings = LoadFerti(level);

			settings.Add(economicSettings.Value);
			businessResult.Merge(economicSettings);

			return settings;
		}

		/// <summary>
		/// Loads the <see cref="DefaultFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="DefaultFilterSettings"/></returns>
		public DefaultFilterSettings LoadDefaultFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			DefaultFilterSettingsDalService dalService = new DefaultFilterSettingsDalService();
			return (DefaultFilterSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Surcharge les filtres par défaut avec les exploitations de groupement
		/// </summary>
		/// <param name="farmGroupIds">The farm group ids.</param>
		/// <param name="filter">The filter (can be null; in this case it is loaded in this method)</param>
		/// <param name="businessResult">The business result.</param>
		/// <returns>The loaded File</returns>
		public DefaultFilterSettings OverrideFarmGroupsDefaultFilterSettings(List<Guid> farmGroupIds,
		                                                                     DefaultFilterSettings filter,
		                                                                     out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			BusinessResult innerBusinessResult;

			// A null filter is replaced by the USER-level default filter, so the caller may pass
			// null to start from the stored settings.
			if (filter == null)
			{
				filter = this.LoadDefaultFilter(PVContextLevel.USER, out innerBusinessResult);
				businessResult.Merge(innerBusinessResult);
			}

			// The given farm group ids replace any the filter already held. Both the company and
			// farm lookups below are driven by this list.
			filter.FarmGroupIds = farmGroupIds;

			LookupFarmGroupFilter lookupFarmGroupFilter = new LookupFarmGroupFilter();
			lookupFarmGroupFilter.LoadingLevel = LoadingLevel.THIRD_NODE;
			lookupFarmGroupFilter.IdsToLoad = new HashSet<Guid>(filter.FarmGroupIds);

			BusinessResult businessResultInner;
			LookupFarmGroupCollection farmGroups = new LoadThirdService().LoadFarmGroups(lookupFarmGroupFilter, out businessResultInner);
			businessResult.Merge(businessResultInner);

			// CompanyIds is rebuilt from scratch, so an empty or unknown group list leaves it
			// empty rather than keeping old ids.
			filter.CompanyIds = new List<Guid>();

			if ((farmGroups != null) && (farmGroups.Count > 0))
			{
				foreach (LookupFarmGroup farmGroup in farmGroups)
				{
					// A company shared by several farm groups is added once. Groups with a null or
					// empty company id are skipped.
					Predicate<Guid> predicateCompany = id => id == farmGroup.CompanyId;

					if (!filter.CompanyIds.Exists(predicateCompany))
					{
						if (!GuidHelper.IsNullOrEmpty(farmGroup.CompanyId))
						{
							filter.CompanyIds.Add(farmGroup.CompanyId);
						}
					}
				}
			}

			LookupFarmFilter lookupFarmFilter = new LookupFarmFilter();
			lookupFarmFilter.LoadingLevel = LoadingLevel.ROOT_NODES;
			lookupFarmFilter.FarmGroupIds = filter.FarmGroupIds;

			LookupFarmCollection farms = LoadThirdService.LoadFarms(lookupFarmFilter, null, out businessResultInner);
			businessResult.Merge(businessResultInner);

			// FarmIds is also rebuilt. A farm returned more than once is added only once.
			filter.FarmIds = new List<Guid>();

			if ((farms != null) && (farms.Count > 0))
			{
				foreach (LookupFarm farm in farms)
				{
					Predicate<Guid> predicatFarm = id => id == farm.Id;

					if (!filter.FarmIds.Exists(predicatFarm))
					{
						filter.FarmIds.Add(farm.Id);
					}
				}
			}

			return filter;
		}

		/// <summary>
		/// Saves the <see cref="DefaultFilterSettings"/>.
		/// </summary>
		/// <param name="filter">The filter to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveDefaultFilter(DefaultFilterSettings filter, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
			{
				// Farm ids are narrowed to those still present in PV.Farm before saving. For
				// example, three ids of which one was deleted are saved as the remaining two. An
				// empty or null list skips this check.
				if (filter.FarmIds != null && filter.FarmIds.Count > 0)
				{
					List<Guid> existingFarmIds = new CommonRuleService().GetExistingIds(filter.FarmIds, "PV.Farm", "FarmId", session.Connection as Connect, businessResult);
					// The method returns without Complete, so nothing written in this session is
					// kept.
					if (!businessResult.IsSuccess)
					{
						return;
					}
					filter.FarmIds = existingFarmIds;
				}
				DefaultFilterSettingsDalService dalService = new DefaultFilterSettingsDalService();
                dalService.SaveSettings(filter, level, session.Connection, businessResult);
                // The session is completed only on success. Otherwise, disposing it leaves the
                // save uncommitted.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
			}
		}

		/// <summary>
		/// Loads the <see cref="ActionSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public ActionSettings LoadAction(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			ActionSettings settings = new ActionSettings();
			settings.ActionDomainSettings = (ActionDomainSettings)new ActionDomainSettingsDalService().LoadSettings(level, out businessResult);
			// User settings are loaded only when the domain load had no violations. The out result
			// then holds the result of the user load alone.
			if (! businessResult.HasViolations())
			{
				settings.ActionUserSettings = (ActionUserSettings)new ActionUserSettingsDalService().LoadSettings(level, out businessResult);
			}

			return settings;
		}

		public DiagnosisSettings LoadDiagnosis(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			DiagnosisSettings settings = new DiagnosisSettings();
			settings.DiagnosisDomainSettings = (DiagnosisDomainSettings)new DiagnosisDomainSettingsDalService().LoadSettings(level, out businessResult);

			return settings;
		}

		/// <summary>
		/// Loads the <see cref="SyncSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="SyncSettings"/></returns>
		public SyncSettings LoadSyncSettings(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			return (SyncSettings)new SyncSettingsDalService().LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Save the <see cref="SyncSettings"/>.
		/// </summary>
		/// <param name="syncSettings">The sync settings.</param>
		/// <param name="pvContextLevel">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveSyncSettings(SyncSettings syncSettings, PVContextLevel pvContextLevel, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			new SyncSettingsDalService().SaveSettings(syncSettings, pvContextLevel, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="ActionDomainSettings"/>.
		/// </summary>
		/// <param name="filter">The filter to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveAction(ActionSettings filter, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			FunctionManager functions = ComputeRightDalService.GetFunctions(null, businessResult, false);

			if (! businessResult.HasViolations())
			{
				// On ne peut sauvegarder les paramètres domaines que si le droit sur la fonction domaine est OK
				if (
					(functions.GetFunction("118") != null && 
					functions.GetFunction("118").RightType == RightType.DANGEROUS && 
					level == PVContextLevel.DOMAIN) ||
					(functions.GetFunction("118") == null || 
					functions.GetFunction("118").RightType != RightType.DANGEROUS)
					)
					new ActionDomainSettingsDalService().SaveSettings(filter.ActionDomainSettings, level, out businessResult);
				// User settings are saved only when getting the functions and any domain save
				// produced no violations.
				if (! businessResult.HasViolations())
				{
					new ActionUserSettingsDalService().SaveSettings(filter.ActionUserSettings, level, out businessResult);
				}
			}
		}

		/// <summary>
		/// Saves the <see cref="DiagnosisDomainSettings"/>.
		/// </summary>
		/// <param name="filter">The filter to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveDiagnosis(DiagnosisSettings filter, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			FunctionManager functions = ComputeRightDalService.GetFunctions(null, businessResult, false);

			if (!businessResult.HasViolations())
			{
				// On ne peut sauvegarder les paramètres domaines que si le droit sur la fonction domaine est OK
				if (
					(functions.GetFunction("118") != null && 
					functions.GetFunction("118").RightType == RightType.DANGEROUS && 
					level == PVContextLevel.DOMAIN) ||
					(functions.GetFunction("118") == null || 
					functions.GetFunction("118").RightType != RightType.DANGEROUS)
					)
					new DiagnosisDomainSettingsDalService().SaveSettings(filter.DiagnosisDomainSettings, level, out businessResult);
			}
		}

		/// <summary>
		/// Loads the <see cref="BotanicalSpeciesSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="BotanicalSpeciesSettings"/></returns>
		public BotanicalSpeciesSettings LoadBotanicalSpecies(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			return (BotanicalSpeciesSettings)new BotanicalSpeciesSettingsDalService().LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Save the <see cref="BotanicalSpeciesSettings"/>.
		/// </summary>
		/// <param name="botanicalSpeciesSettings">The botanical species settings.</param>
		/// <param name="pvContextLevel">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveBotanicalSpecies(BotanicalSpeciesSettings botanicalSpeciesSettings, PVContextLevel pvContextLevel, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			new BotanicalSpeciesSettingsDalService().SaveSettings(botanicalSpeciesSettings, pvContextLevel, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="ParcelsGenerationSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="ParcelsGenerationSettings"/></returns>
		public ParcelsGenerationSettings LoadParcelsGeneration(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			ParcelsGenerationSettingsDalService dalService = new ParcelsGenerationSettingsDalService();
			return (ParcelsGenerationSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="ParcelsGenerationSettings"/>.
		/// </summary>
		/// <param name="filter">The filter to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveParcelsGeneration(ParcelsGenerationSettings filter, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			ParcelsGenerationSettingsDalService dalService = new ParcelsGenerationSettingsDalService();
			dalService.SaveSettings(filter, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="MapSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="MapSettings"/></returns>
		public MapSettings LoadMap(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			MapSettings settings = new MapSettings();
			settings.MapDomainSettings = (MapDomainSettings)new MapDomainSettingsDalService().LoadSettings(level, out businessResult);
			// Map user settings are loaded only after a clean domain load, as in LoadAction.
			if (! businessResult.HasViolations())
			{
				settings.MapUserSettings = (MapUserSettings)new MapUserSettingsDalService().LoadSettings(level, out businessResult);
			}
			return settings;
		}

		/// <summary>
		/// Saves the <see cref="MapSettings"/>.
		/// </summary>
		/// <param name="mapSettings">The filter to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveMap(MapSettings mapSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			new MapDomainSettingsDalService().SaveSettings(mapSettings.MapDomainSettings, level, out businessResult);
			// User map settings are saved only when the domain save had no violations. Unlike
			// actions, this save is not checked against function "118".
			if (! businessResult.HasViolations())
			{
				new MapUserSettingsDalService().SaveSettings(mapSettings.MapUserSettings, level, out businessResult);
			}
		}

		/// <summary>
		/// Loads the <see cref="PlotSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="PlotSettings"/></returns>
		public PlotSettings LoadPlot(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			PlotSettings settings = (PlotSettings)new PlotSettingsDalService().LoadSettings(level, out businessResult);
			// The plot user part is attached to the loaded PlotSettings only after a clean load of
			// the main part.
			if (! businessResult.HasViolations())
			{
				settings.PlotUserSettings = (PlotUserSettings)new PlotUserSettingsDalService().LoadSettings(level, out businessResult);
			}

			return settings;
		}

		/// <summary>
		/// Saves the <see cref="PlotSettings"/>.
		/// </summary>
		/// <param name="plotSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SavePlot(PlotSettings plotSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			// Is ZNTManaged has canged
			bool isZNTManaged = false;
			if (plotSettings.IsZNTManaged == 0)
			{
				isZNTManaged = PlotSettingsDalService.CheckZNTManagedIsChanged(plotSettings, level, businessResult);
			}

			// Is SPEManaged has been unchecked.
			bool isSPEManaged = PlotSettingsDalService.CheckSPEManagedIsUnchecked(plotSettings, level, businessResult);

			FunctionManager functions = ComputeRightDalService.GetFunctions(null, businessResult, false);
			if (! businessResult.HasViolations())
			{
				// Sauvegarde les paramètres domaines que si le droit sur la fonction domaine est OK
				if (
					(functions.GetFunction("118") != null && 
					functions.GetFunction("118").RightType == RightType.DANGEROUS && 
					level == PVContextLevel.DOMAIN) ||
					(functions.GetFunction("118") == null || 
					functions.GetFunction("118").RightType != RightType.DANGEROUS)
					)
					new PlotSettingsDalService().SaveSettings(plotSettings, level, out businessResult);

				if (! businessResult.HasViolations())
				{
					new PlotUserSettingsDalService().SaveSettings(plotSettings.PlotUserSettings, level, out businessResult);
				}
			}	

			// We should recalculate the quantities of operations if a SurfaceKind has changed.
			if (!businessResult.HasViolations() && (isZNTManaged || isSPEManaged))
			{
				OperationDalService.UpdateOperationsSurfaceKind(plotSettings, level, isZNTManaged, isSPEManaged, businessResult);
			}
		}

		/// <summary>
		/// Loads the <see cref="PlotFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="PlotFilterSettings"/></returns>
		public PlotFilterSettings LoadPlotFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			PlotFilterSettingsDalService dalService = new PlotFilterSettingsDalService();
			return (PlotFilterSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="PlotFilterSettings"/>.
		/// </summary>
		/// <param name="plotFilterSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SavePlotFilter(PlotFilterSettings plotFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			PlotFilterSettingsDalService dalService = new PlotFilterSettingsDalService();
			dalService.SaveSettings(plotFilterSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="AttractionSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="AttractionSettings"/></returns>
		public AttractionSettings LoadAttraction(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			AttractionSettingsDalService dalService = new AttractionSettingsDalService();
			return (AttractionSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="AttractionSettings"/>.
		/// </summary>
		/// <param name="mapSettings">The filter to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveAttraction(AttractionSettings mapSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			AttractionSettingsDalService dalService = new AttractionSettingsDalService();
			dalService.SaveSettings(mapSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="ActionFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="ActionFilterSettings"/></returns>
		public ActionFilterSettings LoadActionFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			ActionFilterSettingsDalService dalService = new ActionFilterSettingsDalService();
			return (ActionFilterSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="FarmFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="FarmFilterSettings"/></returns>
		public FarmFilterSettings LoadFarmFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			FarmFilterSettingsDalService dalService = new FarmFilterSettingsDalService();
			return (FarmFilterSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="OtherSupplyFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="OtherSupplyFilterSettings"/></returns>
		public OtherSupplyFilterSettings LoadOtherSupplyFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			OtherSupplyFilterSettingsDalService dalService = new OtherSupplyFilterSettingsDalService();
			return (OtherSupplyFilterSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="ActionFilterSettings"/>.
		/// </summary>
		/// <param name="actionFilterSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveActionFilter(ActionFilterSettings actionFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			ActionFilterSettingsDalService dalService = new ActionFilterSettingsDalService();
			dalService.SaveSettings(actionFilterSettings, level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="FarmFilterSettings"/>.
		/// </summary>
		/// <param name="actionFilterSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveFarmFilter(FarmFilterSettings actionFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			FarmFilterSettingsDalService dalService = new FarmFilterSettingsDalService();
			dalService.SaveSettings(actionFilterSettings, level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="OtherSupplyFilterSettings"/>.
		/// </summary>
		/// <param name="otherSupplyFilterSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveOtherSupplyFilter(OtherSupplyFilterSettings otherSupplyFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			new OtherSupplyFilterSettingsDalService().SaveSettings(otherSupplyFilterSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="UnitSettings"/>.
		/// </summary>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="UnitSettings"/></returns>
		public UnitSettings LoadUnit(out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			UnitSettings unitSettings;

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
			{
				UnitSettingsDalService dalService = new UnitSettingsDalService()
				{
					Connect = session.Connection as Connect,
					Br = businessResult
				};

				// Unit settings are loaded with Guid.Empty as the key, independently of any
				// context level.
				unitSettings = dalService.Load(Guid.Empty);

				// The read session is completed only when the load reported no errors.
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return unitSettings;
		}

		/// <summary>
		/// Saves the <see cref="UnitSettings"/>.
		/// </summary>
		/// <param name="unitSettings">The settings to save.</param>
		/// <param name="level">The level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveUnit(UnitSettings unitSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
			{
				UnitSettingsDalService dalService = new UnitSettingsDalService()
				{
					Connect = session.Connection as Connect,
					Br = businessResult
				};

				dalService.Save(unitSettings);
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
		}

		/// <summary>
		/// Loads the <see cref="FertilizerFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="FertilizerFilterSettings"/></returns>
		public FertilizerFilterSettings LoadFertilizerFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			return (FertilizerFilterSettings)new FertilizerFilterSettingsDalService().LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="FertilizerFilterSettings"/>.
		/// </summary>
		/// <param name="fertilizerFilterSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveFertilizerFilter(FertilizerFilterSettings fertilizerFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			new FertilizerFilterSettingsDalService().SaveSettings(fertilizerFilterSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="PhytoFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="PhytoFilterSettings"/></returns>
		public PhytoFilterSettings LoadPhytoFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			return (PhytoFilterSettings)new PhytoFilterSettingsDalService().LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="PhytoFilterSettings"/>.
		/// </summary>
		/// <param name="phytoFilterSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SavePhytoFilter(PhytoFilterSettings phytoFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			new PhytoFilterSettingsDalService().SaveSettings(phytoFilterSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="SeedFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="SeedFilterSettings"/></returns>
		public SeedFilterSettings LoadSeedFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			return (SeedFilterSettings)new SeedFilterSettingsDalService().LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="SeedFilterSettings"/>.
		/// </summary>
		/// <param name="seedFilterSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveSeedFilter(SeedFilterSettings seedFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			new SeedFilterSettingsDalService().SaveSettings(seedFilterSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="PrintingSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="PrintingSettings"/></returns>
		public PrintingSettings LoadPrinting(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			PrintingSettingsDalService dalService = new PrintingSettingsDalService();
			return (PrintingSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="PrintingSettings"/>.
		/// </summary>
		/// <param name="printingSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SavePrinting(PrintingSettings printingSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			// Printing settings are saved only when they pass the rule checks. On failure, the
			// check's errors are what the caller receives.
			SettingsRuleService.CheckPrintingSettings(printingSettings, businessResult);

			if (businessResult.IsSuccess)
			{
				PrintingSettingsDalService dalService = new PrintingSettingsDalService();
				dalService.SaveSettings(printingSettings, level, out businessResult);
			}
		}

		/// <summary>
		/// Loads the <see cref="DocumentKindSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="DocumentKindSettings"/></returns>
		public DocumentKindSettings LoadDocumentKind(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			DocumentKindSettingsDalService dalService = new DocumentKindSettingsDalService();
			return (DocumentKindSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="DocumentKindSettings"/>.
		/// </summary>
		/// <param name="documentKindSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveDocumentKind(DocumentKindSettings documentKindSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			DocumentKindSettingsDalService dalService = new DocumentKindSettingsDalService();
			dalService.SaveSettings(documentKindSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="IESelectedConceptSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="concept">The concept.</param>
		/// <returns>The loaded <see cref="IESelectedConceptSettings"/></returns>
		public BusinessResult<IESelectedConceptSettings> LoadIEConceptSettings(PVContextLevel level, Concept concept)
		{
			return new BusinessResult<IESelectedConceptSettings>
			       	{
			       		Value =
			       			(IESelectedConceptSettings) new IEConceptSettingsDalService().LoadSettings(level, concept).Value
			       	};
		}

		/// <summary>
		/// Saves the <see cref="IESelectedConceptSettings"/>.
		/// </summary>
		/// <param name="filter">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <returns>The business result</returns>
		public BusinessResult SaveIEConceptSettings(IESelectedConceptSettings filter, PVContextLevel level)
		{
			return new IEConceptSettingsDalService().SaveSettings(filter, level);
		}

		/// <summary>
		/// Loads the <see cref="UpdatesSettings"/>.
		/// </summary>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="UpdatesSettings"/></returns>
		public UpdatesSettings LoadUpdates(out BusinessResult businessResult)
		{
			// settings stays null when getting the task reported violations, so callers must check
			// the result before using the value.
			UpdatesSettings settings = null;

			businessResult = new BusinessResult();
			BusinessResult<TaskPV> tmpResult;


			// The referential update settings are not stored as ordinary settings. They come from
			// the task identified by the REFERENTIAL_UPDATE value, and that same id is stored as
			// SettingsId so SaveUpdates can target the task.
			tmpResult = new TaskPVManagerService().GetTaskPV(new Guid(EnumHelperPV.StringValueOf(TaskPVs.REFERENTIAL_UPDATE)));
			businessResult.Merge(tmpResult);
			if (! businessResult.HasViolations())
			{
				settings = new UpdatesSettings();
				settings.UpdatesMode = tmpResult.Value.ExecutionMode;
				settings.IsAvailable = tmpResult.Value.IsAvailable;
				settings.SettingsId = new Guid(EnumHelperPV.StringValueOf(TaskPVs.REFERENTIAL_UPDATE));
			}
			return settings;
		}

		/// <summary>
		/// Saves the <see cref="UpdatesSettings"/>.
		/// </summary>
		/// <param name="updatesSettings">The settings to save.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveUpdates(UpdatesSettings updatesSettings, out BusinessResult businessResult)
		{
			// The task is updated at USER level whatever context the caller is in. Only the
			// execution mode and availability are carried over.
			TaskPV taskUpdatesSettings = new TaskPV();
			taskUpdatesSettings.Id = updatesSettings.SettingsId;
			taskUpdatesSettings.ExecutionMode = updatesSettings.UpdatesMode;
			taskUpdatesSettings.IsAvailable = updatesSettings.IsAvailable;
			businessResult = new TaskPVSettingDalService().UpdateTaskPVSetting(PVContextLevel.USER, taskUpdatesSettings, null);
		}

		/// <summary>
		/// Loads the <see cref="DebugParamsSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="DebugParamsSettings"/></returns>
		public DebugParamsSettings LoadDebugParams(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			DebugParamsSettingsDalService dalService = new DebugParamsSettingsDalService();
			return (DebugParamsSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the <see cref="DebugParamsSettings"/>.
		/// </summary>
		/// <param name="debugParamsSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveDebugParams(DebugParamsSettings debugParamsSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			DebugParamsSettingsDalService dalService = new DebugParamsSettingsDalService();
			dalService.SaveSettings(debugParamsSettings, level, out businessResult);
		}

		/// <summary>
		/// Get the value for a paramater key
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The parameter value</returns>
		public string GetDebugParamsSettingsValue(string key, PVContextLevel level, out BusinessResult businessResult)
		{
			// An empty string is returned when the settings, their items or the key are missing,
			// or when loading failed.
			string paramValue = "";

			DebugParamsSettings debugParamsSettings = this.LoadDebugParams(level, out businessResult);
			if (debugParamsSettings != null &&
				debugParamsSettings.DebugParamsItems != null &&
				debugParamsSettings.DebugParamsItems.Any() &&
				! businessResult.HasViolations())
			{
				// The first item whose key equals the given key exactly is used, with a
				// case-sensitive comparison.
				DebugParamsItem foundItem = debugParamsSettings.DebugParamsItems.Find(item => item.ParameterKey.Equals(key));
				if (foundItem != null)
				{
					paramValue = foundItem.ParameterValue;
				}
			}
			return paramValue;
		}

		/// <summary>
		/// Loads the <see cref="FertiFormSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="FertiFormSettings"/></returns>
		public FertiFormSettings LoadFertiForm(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			FertiFormSettingsDalService dalService = new FertiFormSettingsDalService();
			return (FertiFormSettings)dalService.LoadSettings(level, out businessResult);
		}

        /// <summary>
        /// Loads the <see cref="StockPriceSupplyFilterSettings"/>.
        /// </summary>
        /// <param name="level">The selected level.</param>
        /// <param name="businessResult">All the errors which have been encountered.</param>
        /// <returns>The loaded <see cref="StockPriceSupplyFilterSettings"/></returns>
		public StockPriceSupplyFilterSettings LoadStockFilter(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			StockPriceSupplyFilterDalService dalService = new StockPriceSupplyFilterDalService();
			return (StockPriceSupplyFilterSettings)dalService.LoadSettings(level, out businessResult);
		}

        /// <summary>
        /// Saves the <see cref="StockPriceSupplyFilterSettings"/>
        /// </summary>
        /// <param name="stockFilterSettings">The settings to save.</param>
        /// <param name="level">The selected level.</param>
        /// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveStockFilter(StockPriceSupplyFilterSettings stockFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			StockPriceSupplyFilterDalService dalService = new StockPriceSupplyFilterDalService();
			dalService.SaveSettings(stockFilterSettings, level, out businessResult);
		}

        /// <summary>
        /// Loads the <see cref="VideoSettings"/>.
        /// </summary>
        /// <param name="level">The selected level.</param>
        /// <param name="businessResult">All the errors which have been encountered.</param>
        /// <returns>The loaded <see cref="VideoSettings"/></returns>
		public VideoSettings LoadVideo(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			return (VideoSettings)new VideoSettingsDalService().LoadSettings(level, out businessResult);
		}

        /// <summary>
        /// Saves the <see cref="VideoSettings"/>.
        /// </summary>
        /// <param name="videoSettings">The settings to save.</param>
        /// <param name="level">The selected level.</param>
        /// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveVideo(VideoSettings videoSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			var dalService = new VideoSettingsDalService();
			dalService.SaveSettings(videoSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="SpeSettings"/> for an Exploitation.
		/// </summary>
		/// <param name="farmIds">The farm ids for wich to load settings</param>
		/// <param name="settingsKind">Kind of settings</param>
		/// <returns>
		/// The business result.
		/// </returns>
		public BusinessResult<List<SpeSettings>> LoadSpeSettings(IList<Guid> farmIds, SPESettingsKind settingsKind)
		{
			BusinessResult<List<SpeSettings>> result = new BusinessResult<List<SpeSettings>>();
			// The session is completed only on success. The result is returned from inside the
			// using block, so the session is disposed after the return value is computed.
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
			{
				SpeSettingsDalService speSettingsDalService = new SpeSettingsDalService();
				speSettingsDalService.Br = result;
				speSettingsDalService.Connect = session.Connection as Connect;
				result.Value = speSettingsDalService.Load(farmIds, settingsKind);
				if (result.IsSuccess)
				{
					session.Complete();
				}

				return result;
			}
		}

		/// <summary>
		/// Saves the <see cref="SpeSettings"/> for an Exploitation.
		/// </summary>
		/// <param name="settings">The settings to save.</param>
		/// <returns>
		/// The business result.
		/// </returns>
		public BusinessResult SaveSpeSettings(SpeSettings settings)
		{
			BusinessResult result = new BusinessResult();
			// The settings are committed only when the save left no errors in result.
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
			{
				new SpeSettingsDalService()
				{
					Connect = session.Connection as Connect,
					Br = result
				}.Save(settings);

				if (result.IsSuccess)
				{
					session.Complete();
				}

				return result;
			}
		}

		/// <summary>
		/// Loads the <see cref="GroupPrintingSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The loaded <see cref="GroupPrintingSettings"/></returns>
		public GroupPrintingSettings LoadGroupPrinting(PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			GroupPrintingSettingsDalService dalService = new GroupPrintingSettingsDalService();
			return (GroupPrintingSettings)dalService.LoadSettings(level, out businessResult);
		}

		/// <summary>
		/// Saves the  the <see cref="GroupPrintingSettings"/>.
		/// </summary>
		/// <param name="groupPrintingSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveGroupPrinting(GroupPrintingSettings groupPrintingSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			GroupPrintingSettingsDalService dalService = new GroupPrintingSettingsDalService();
			dalService.SaveSettings(groupPrintingSettings, level, out businessResult);
		}

		/// <summary>
		/// Loads the <see cref="ExchangeExportSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <returns>The loaded <see cref="ExchangeExportSettings"/></returns>
		public BusinessResult<SettingsBase> LoadExchange(PVContextLevel level)
		{
			return new ExchangeSettingsDalService().LoadSettings(level, null);
		}

		/// <summary>
		/// Saves the <see cref="ExchangeExportSettings"/>.
		/// </summary>
		/// <param name="exchangeExportSettings">The settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <returns>The business result</returns>
		public BusinessResult SaveExchange(ExchangeExportSettings exchangeExportSettings, PVContextLevel level)
		{
			return new ExchangeSettingsDalService().SaveSettings(exchangeExportSettings, level);
		}

		/// <summary>
		/// Loads the <see cref="PrintingZoneSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <returns>The loaded <see cref="PrintingZoneSettings"/></returns>
        public BusinessResult<SettingsBase> LoadPrintingZoneSettings(PVContextLevel level)
		{
			return new PrintingZoneSettingsDalService().LoadSettings(level, null);
		}

		/// <summary>
		/// Save <see cref="PrintingZoneSettings"/>.
		/// </summary>
		/// <param name="settings">The settings.</param>
		/// <param name="level">The selected level.</param>
		/// <returns>The result of execution.</returns>
		public BusinessResult SavePrintingZoneSettings(PrintingZoneSettings settings, PVContextLevel level)
		{
			return new PrintingZoneSettingsDalService().SaveSettings(settings, level);
		}

		/// <summary>
		/// Loads the operation price settings.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <returns>The result of execution.</returns>
		public BusinessResult<OperationPriceSettings> LoadOperationPriceSettings(PVContextLevel level)
		{
			var operationPriceSettingsDalService = new OperationPriceSettingsDalService();
			var operationPriceSettingsbaseBusinessResult = operationPriceSettingsDalService.LoadSettings(level);

			var operationPriceSettingsBusinessResult = new BusinessResult<OperationPriceSettings>();

			operationPriceSettingsBusinessResult.Merge(operationPriceSettingsbaseBusinessResult);
			operationPriceSettingsBusinessResult.Value = (OperationPriceSettings)operationPriceSettingsbaseBusinessResult.Value;

			return operationPriceSettingsBusinessResult;
		}

		/// <summary>
		/// Save OperationPriceFilter.
		/// </summary>
		/// <param name="operationPriceSettings">The settings.</param>
		/// <param name="level">The selected level.</param>
		/// <returns>The result of execution.</returns>
		public BusinessResult SaveOperationPriceFilter(OperationPriceSettings operationPriceSettings, PVContextLevel level)
		{
			var operationPriceSettingsDalService = new OperationPriceSettingsDalService();
			return operationPriceSettingsDalService.SaveSettings(operationPriceSettings, level);
		}

		/// <summary>
		/// Loads the fertilisation settings.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <returns>The result of execution.</returns>
		public static BusinessResult<SettingsBase> LoadFerti(PVContextLevel level) {
			FertiSettings settings = new FertiSettings();
			BusinessResult<SettingsBase> businessResult = new BusinessResult<SettingsBase>();
			BusinessResult<SettingsBase> innerBusinessResult;

			innerBusinessResult = new FertiDomainSettingsDalService().LoadSettings(level);
			// When the domain load fails, FertiDomainSettings stays unset. A FertiSettings object
			// is still returned, together with the merged errors.
			if(! innerBusinessResult.HasViolations()) {
				settings.FertiDomainSettings = (FertiDomainSettings)innerBusinessResult.Value;
			}
			businessResult.Merge(innerBusinessResult);

			businessResult.Value =(SettingsBase)settings;

			return businessResult;
		}

		/// <summary>
		/// Save <see cref="FertiSettings"/>.
		/// </summary>
		/// <param name="settings">The settings.</param>
		/// <param name="level">The selected level.</param>
		/// <returns>The result of execution.</returns>
		public BusinessResult SaveFerti(FertiSettings settings, PVContextLevel level)
		{
			return new FertiDomainSettingsDalService().SaveSettings(settings.FertiDomainSettings, level);
		}

		/// <summary>
		/// Loads the grassland Yield Calculator Settings.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <returns>The result of execution.</returns>
		public static BusinessResult<SettingsBase> LoadGrasslandYieldCalculatorSettings(PVContextLevel level)
		{
			return new GrasslandYieldCalculatorSettingsDalService().LoadSettings(level);
		}

		/// <summary>
		/// Save Grassland Yield Calculator Settings.
		/// </summary>
		/// <param name="settings">The settings.</param>
		/// <param name="level">The selected level.</param>
		/// <returns>The result of execution.</returns>
		public BusinessResult SaveGrasslandYieldCalculatorSettings(GrasslandYieldCalculatorSettings settings, PVContextLevel level)
		{
			return new GrasslandYieldCalculatorSettingsDalService().SaveSettings(settings, level);
		}

		/// <summary>
		/// Loads the <see cref="DefaultFilterSettings"/>.
		/// </summary>
		/// <param name="level">The selected level.</param>
		/// <param name="thirdId">The third id.</param>
		/// <param name="domainId">The domain id.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		/// <returns>The specific DefaultFilterSettings for the third and the domain</returns>
		public DefaultFilterSettings LoadDefaultSettings(
			PVContextLevel level, Guid thirdId, int domainId, out BusinessResult businessResult)
		{
			// Unlike LoadDefaultFilter, this loads the stored settings for the given third and
			// domain rather than for the current context.
			return (DefaultFilterSettings)new DefaultFilterSettingsDalService().LoadDataBaseSettings(level, thirdId, domainId, null, out businessResult);
		}

		/// <summary>
		/// Saves the default settings for every year/farm.
		/// </summary>
		/// <param name="defaultFilterSettings">The default filter settings to save.</param>
		/// <param name="level">The selected level.</param>
		/// <param name="businessResult">All the errors which have been encountered.</param>
		public void SaveDefaultSettings(DefaultFilterSettings defaultFilterSettings, PVContextLevel level, out BusinessResult businessResult)
		{
			new DefaultFilterSettingsDalService().SaveSettings(defaultFilterSettings, level, out businessResult);
		}

	    /// <summary>
		/// Resets the debug params settings on the server.
		/// </summary>
	    public static BusinessResult ResetDebugParamsSettings()
	    {
	        var businessResult = new BusinessResult();

	        DebugParamsSettingsDalService.ResetDebugParamsSettings(businessResult);

	        return businessResult;

	    }

	    /// <summary>
		/// Activate TMCSynchro debugParams.
	    /// </summary>
	    public BusinessResult ActiveTMCSynchroDebugParam()
	    {
	        return DebugParamsSettingsDalService.ActiveTMCSynchroDebugParam();
	    }

		/// <summary>
		/// Saves the economic settings
		/// </summary>
		/// <param name="pVContextLevel">The selected level.</param>
		/// <param name="settings">The settings.</param>
		/// <param name="businessResult">The business result.</param>
		public void SaveEconomic(PVContextLevel pVContextLevel, EconomicUserSettings settings, out BusinessResult businessResult)
		{
			var economicUserSettingsDalService = new EconomicUserSettingsDalService();
			economicUserSettingsDalService.SaveSettings(settings, pVContextLevel, out businessResult);
		}
	    #endregion
        
		#region private method(s)
        /// <summary>
		/// Loads the economic settings
		/// </summary>
		/// <param name="pVContextLevel">The selected level.</param>
		/// <param name="businessResult">The business result.</param>
		/// <returns>Loaded settings.</returns>
		private static SettingsBase LoadEconomic(PVContextLevel pVContextLevel, out BusinessResult businessResult)
		{
			var economicUserSettingsDalService = new EconomicUserSettingsDalService();
			return economicUserSettingsDalService.LoadSettings(pVContextLevel, out businessResult);
		}

	    /// <summary>
	    /// Disables the availability on <see cref="TaskPV" /> for referential update.
	    /// </summary>
	    /// <returns>Result of update.</returns>
	    public BusinessResult DisableReferentialUpdate()
	    {
	        return ReferentialAvailabilityUpdate(false);
	    }

	    /// <summary>
	    /// Enables the availability on <see cref="TaskPV" /> for referential update.
	    /// </summary>
	    /// <returns>
	    /// Result of update.
	    /// </returns>
	    public BusinessResult EnableReferentialUpdate()
	    {
	        return ReferentialAvailabilityUpdate(true);
	    }

        /// <summary>
        /// Verifies if the referential update task is enablable.
        /// </summary>
        /// <returns>Boolean.</returns>
	    public BusinessResult<bool> IsReferentialUpdateTaskEnablable()
	    {
	        return TaskPVSettingDalService.IsReferentialUpdateTaskEnablable(null);
	    }

        /// <summary>
        /// Updates the <see cref="TaskPV.IsAvailable"/> of the referential update.
        /// </summary>
        /// <param name="availability">if set to <c>true</c> [availability].</param>
        /// <returns>The message with the result of the update.</returns>
	    private static BusinessResult ReferentialAvailabilityUpdate(bool availability)
	    {
	        // The current update settings are loaded first so that only IsAvailable changes and
	        // the execution mode is written back unchanged.
	        SettingsService sService = new SettingsService();

	        BusinessResult innerBusinessResult;

	        UpdatesSettings updatesSettings = sService.LoadUpdates(out innerBusinessResult);

	        // If loading failed, updatesSettings is null, so the method returns before touching
	        // it.
	        if (innerBusinessResult.HasViolations())
	        {
	            return innerBusinessResult;
	        }

	        // Availability is stored as a short: 1 when enabled, 0 when disabled.
	        updatesSettings.IsAvailable = availability ? (short)1 : (short)0;
	        sService.SaveUpdates(updatesSettings, out innerBusinessResult);

	        return innerBusinessResult;
	    }

		#endregion
	}
}
