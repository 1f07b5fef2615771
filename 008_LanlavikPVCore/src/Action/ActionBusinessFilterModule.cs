/*
 * Builds and maintains the filter that selects which agricultural actions are listed, on top of a
 * shared default filter (farms, farm groups, harvest year) held by DefaultFilterSettingsModule.
 * LoadFilter creates the ActionFilter entity from that default filter and the user's saved
 * settings; SaveFilter and ClearFilter then store or reload those settings. The lookup handlers
 * read CurrentEntity.DefaultFilterSettings, so they assume LoadFilter has already run.
 * Notifications clear or reload the cached lookup providers so selected items show current data.
 * When the harvest year changes, the saved date range is moved by the same number of years.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Equipment.InputEquipment;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Windows.Controls;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Right;
using Lanlavik.Collections;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Source;
using Lanlavik.PV.Core.Source;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Modules pour le filtrage des actions agricoles
	/// </summary>
	public class ActionBusinessFilterModule : UIItemModule<ActionFilter, ActionBusinessFilter.ActionFilterView>, IBusinessFilterModule
	{
		/// <summary>
		/// Module de gestion du DefaultFilterSettings
		/// </summary>
		public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

		/// <summary>
		/// Mode d'affichage
		/// </summary>
		public Lanlavik.Windows.Input.DisplayDataMode CurrentDisplayDataMode { get; set; }

		/// <summary>
		/// Module parent
		/// </summary>
		public IPVModule HostModule { get; set; }

		/// <summary>
		/// Indique si le module est actif
		/// </summary>
		public override bool IsAlive 
		{
			// When a host module is set, its IsAlive decides the result, so this filter module
			// lives as long as the action module that uses it.
			get 
			{
				if (HostModule != null)
				{
					return (HostModule as InputActionModule).IsAlive;
				}
				return base.IsAlive;
			}
		}

		/// <summary>
		/// Mode d'affichage des actions agricoles
		/// </summary>
		public ActionViewMode ViewMode { get; set; }

		/// <summary>
		/// Droit sur les actions de tous les tiers
		/// </summary>
		public bool HasRightOnAllActions { get; set; }

		/// <summary>
		/// Paramètres applicatifs liés aux actions agricoles
		/// </summary>
		public Lanlavik.PV.Common.Settings.ActionSettings ActionSettings
		{
			// Read from SettingsManager on every access rather than cached, so each caller sees
			// the settings current at that moment.
			get { return SettingsManager.GetSettings<Lanlavik.PV.Common.Settings.ActionSettings>(); }
		}

		/// <summary>
		/// Droit pour l'override des fournitures
		/// </summary>
		public RightType SupplyOverrideRightType
		{
			get 
			{
				// The result is None only when all seven functions exist and each has no right. If
				// any one is missing or carries any right, the filter offers Consultation.
				if (FunctionManager.Instance.GetFunction("41") != null && FunctionManager.Instance.GetFunction("41").RightType == RightType.None
					&& FunctionManager.Instance.GetFunction("42") != null && FunctionManager.Instance.GetFunction("42").RightType == RightType.None
					&& FunctionManager.Instance.GetFunction("43") != null && FunctionManager.Instance.GetFunction("43").RightType == RightType.None
					&& FunctionManager.Instance.GetFunction("44") != null && FunctionManager.Instance.GetFunction("44").RightType == RightType.None
					&& FunctionManager.Instance.GetFunction("45") != null && FunctionManager.Instance.GetFunction("45").RightType == RightType.None
					&& FunctionManager.Instance.GetFunction("111") != null && FunctionManager.Instance.GetFunction("111").RightType == RightType.None
					&& FunctionManager.Instance.GetFunction("112") != null && FunctionManager.Instance.GetFunction("112").RightType == RightType.None)
				{
					return RightType.None;
				}
				return RightType.Consultation;
			}
		}

		/// <summary>
		/// Gets the advised action right type.
		/// </summary>
		public RightType AdvisedActionRightType
		{
			get
			{
				// Any of consultation, creation or modification on function "130" is enough to
				// expose the filter field. It is only ever exposed for consultation, never for
				// editing.
				if (FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "130") || FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "130") || FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "130"))
				{
					return RightType.Consultation;
				}
				return RightType.None;
			}
		}

		/// <summary>
		/// Droit lié au tiers
		/// </summary>
		public RightType ThirdRightType
		{
			get
			{
				// Third access is None only when all three functions exist with no right.
				// Otherwise it is modification when all actions are visible, and consultation when
				// the user is restricted to their own third.
				if (FunctionManager.Instance.GetFunction("21") != null && FunctionManager.Instance.GetFunction("21").RightType == RightType.None
					&& FunctionManager.Instance.GetFunction("22") != null && FunctionManager.Instance.GetFunction("22").RightType == RightType.None
					&& FunctionManager.Instance.GetFunction("23") != null && FunctionManager.Instance.GetFunction("23").RightType == RightType.None)
				{
					return RightType.None;
				}
				return HasRightOnAllActions ? RightType.Modification : RightType.Consultation;
			}
		}

		/// <summary>
		/// Droit pour l'override du tracker
		/// </summary>
		public RightType TrackerRightType
		{
			get
			{
				var rightType = RightType.None;
				// If function "305" is missing or has no right, the result stays None. Otherwise
				// tracker view mode makes the field modifiable, and any other view mode makes it
				// consultation only.
				if (FunctionManager.Instance.GetFunction("305") != null && FunctionManager.Instance.GetFunction("305").RightType != RightType.None)
				{
					if (ViewMode == ActionViewMode.Tracker)
					{
						rightType = RightType.Modification;
					}
					else
					{
						rightType = RightType.Consultation;
					}
				}
				return rightType;
			}
		}

		/// <summary>
		/// Contructeur
		/// </summary>
		/// <param name="settingsService">Service de paramètrage</param>
		public ActionBusinessFilterModule(ISettingsService settingsService = null) : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
		{
			// Changing the crop selection must reset plots and harvests, because the plot and
			// harvest lookups are filtered by the selected crops.
			ActionBusinessFilter.ActionFilterView.CropIdsProperty.ItemsChanged += CropIdsProperty_ItemsChanged;
			LookupOperationModule.LookupEvents[ActionBusinessFilter.ActionFilterView.OperationIdsProperty].Initialize += Initialize_LookupOperation;
			LookupPlotModule.LookupEvents[ActionBusinessFilter.ActionFilterView.PlotIdsProperty].Initialize += Initialize_LookupPlot;
			LookupHarvestModule.LookupEvents[ActionBusinessFilter.ActionFilterView.HarvestIdsProperty].Initialize += Initialize_LookupHarvest;
			LookupEquipmentModule.LookupEvents[ActionBusinessFilter.ActionFilterView.EquipmentIdsProperty].Initialize += Initialize_LookupEquipment;
			LookupCropModule.LookupEvents[ActionBusinessFilter.ActionFilterView.CropIdsProperty].Initialize += Initialize_LookupCrop;
			LookupThirdModule.LookupEvents[ActionBusinessFilter.ActionFilterView.ThirdIdsProperty].Initialize += Initialize_LookupThird;
			LookupSupplyModule.LookupEvents[ActionBusinessFilter.ActionFilterView.SupplyIdsProperty].Initialize += Initialize_LookupSupply;
			LookupSourceModule.LookupEvents[ActionBusinessFilter.ActionFilterView.SourceIdsProperty].Initialize += Initialize_LookupSource;
			ActionBusinessFilter.ActionFilterSettingsView.StartingFilterDateProperty.Changing += StartingFilterDateProperty_Changing;
			ActionBusinessFilter.ActionFilterSettingsView.EndingFilterDateProperty.Changing += EndingFilterDateProperty_Changing;
			// Data changes elsewhere reach this module through this notifier, so the lookup caches
			// can be cleared or reloaded in ActionBusinessFilterModule_Notified.
			InstanceFor<UINotifier<ActionBusinessFilterNotifierEventArgs>>(ActionBusinessFilterNotifierDescriptions.ActionBusinessFilterNotifierDescription).Notified += ActionBusinessFilterModule_Notified;
			// The default settings module gets the optional settings service, and LoadFilter later
			// uses its ISettingsService to read the saved action filter.
			DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(settingsService);
			DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
			// Defaults to unrestricted. Callers that limit a user to their own third must set this
			// to false before LoadFilter, which then pins ThirdIds to that third.
			HasRightOnAllActions = true;
		}

		/// <summary>
		/// Lors d'une modification du filtre
		/// </summary>
		void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
		{
			// Applies the new default filter and then calls EndEdit, which commits the date edits
			// that UpdateDateWithHarvestYears may have begun.
			DefaultFilterSettingsChanged(e.ChangedFilters);
			EndEdit();
		}

		/// <summary>
		/// Lors d'une notification de modification ou rafraichissement des données
		/// </summary>
		void ActionBusinessFilterModule_Notified(object sender, ActionBusinessFilterNotifierEventArgs e)
		{
			if (e != null)
			{
				// Change and New reload the selected entries; Refresh only invalidates or clears
				// caches without reloading. Any other action is ignored.
				if (e.Action == StateContextInfoLevel.Change || e.Action == StateContextInfoLevel.New)
				{
					BusinessResult result = new BusinessResult();
					// Each flag is tested on its own, so one notification can touch several
					// providers. In each block the cache is cleared first, then only the currently
					// selected ids are reloaded at UI level so the chosen items display fresh
					// data.
					if ((e.ActionInfoLevels & ActionInfoLevels.Equipment) == ActionInfoLevels.Equipment)
					{
						InstanceFor<LookupEquipmentDataProvider>().Clear();
						if (CurrentItem != null && CurrentItem.EquipmentIds != null && CurrentItem.EquipmentIds.Any())
						{
							LookupEquipmentFilter equipmentParams = new LookupEquipmentFilter();
							equipmentParams.IdsToLoad = new HashSet<Guid>(CurrentItem.EquipmentIds);
							equipmentParams.LoadingLevel = LoadingLevel.UI;
							InstanceFor<LookupEquipmentDataProvider>().GetEntities(equipmentParams, out result);
						}
					}
					// Every later block shares the same result variable and is skipped once an
					// earlier load reported violations. The last load that ran decides whether the
					// final check throws.
					if ((e.ActionInfoLevels & ActionInfoLevels.Third) == ActionInfoLevels.Third && !result.HasViolations())
					{
						InstanceFor<LookupThirdDataProvider>().Clear();
						if (CurrentItem != null && CurrentItem.ThirdIds != null && CurrentItem.ThirdIds.Any())
						{
							LookupThirdFilter thirdParams = new LookupThirdFilter();
							thirdParams.IdsToLoad = new HashSet<Guid>(CurrentItem.ThirdIds);
							thirdParams.LoadingLevel = LoadingLevel.UI;
							thirdParams.FarmerMode = false;
							// Selected thirds are reloaded with customer and intermediate
							// categories and farmer mode off, which matches the third lookup's own
							// setup.
							thirdParams.ThirdCategories = ThirdCategories.Customer | ThirdCategories.Intermediate;
							InstanceFor<LookupThirdDataProvider>().GetEntities(thirdParams, out result);
						}
					}
					if ((e.ActionInfoLevels & ActionInfoLevels.Supply) == ActionInfoLevels.Supply && !result.HasViolations())
					{
						InstanceFor<LookupSupplyDataProvider>().Clear();
						if (CurrentItem != null && CurrentItem.SupplyIds != null && CurrentItem.SupplyIds.Any())
						{
							LookupSupplyFilter supplyParams = new LookupSupplyFilter();
							supplyParams.IdsToLoad = new HashSet<Guid>(CurrentItem.SupplyIds);
							supplyParams.LoadingLevel = LoadingLevel.UI;
							supplyParams.DataKinds = DataKinds.Standard;
							supplyParams.MustAddTextToWaterSupplies = true;
							// Reloads the selected supplies with the same four categories the
							// supply lookup offers, and with water supplies receiving their added
							// text.
							supplyParams.SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Soil | SupplyCategories.Seed;
							InstanceFor<LookupSupplyDataProvider>().GetEntities(supplyParams, out result);
						}
					}
					// When the harvest flag is set, the harvest-changed notifier fires even if no
					// harvest is selected, so listeners learn about the change in either case.
					if ((e.ActionInfoLevels & ActionInfoLevels.Harvest) == ActionInfoLevels.Harvest && !result.HasViolations())
					{
						InstanceFor<LookupHarvestDataProvider>().Clear();
						if (CurrentItem != null && CurrentItem.HarvestIds != null && CurrentItem.HarvestIds.Any())
						{
							var harvestParams = new LookupHarvestFilter();
							harvestParams.IdsToLoad = new HashSet<Guid>(CurrentItem.HarvestIds);
							harvestParams.LoadingLevel = LoadingLevel.UI;
							InstanceFor<LookupHarvestDataProvider>().GetEntities(harvestParams, out result);
						}
						// Sent after the harvest cache has been cleared and reloaded, so listeners
						// that read it get the new data.
						InstanceFor<UINotifier<EventArgs>>(ActionHarvestChangedNotifierDescriptions.ActionHarvestDataChangedNotifierDescription).Notify(new EventArgs());
					}
					if ((e.ActionInfoLevels & ActionInfoLevels.Operation) == ActionInfoLevels.Operation && !result.HasViolations())
					{
						InstanceFor<LookupOperationDataProvider>().Clear();
						if (CurrentItem != null && CurrentItem.OperationIds != null && CurrentItem.OperationIds.Any())
						{
							var operationParams = new LookupOperationFilter();
							operationParams.IdsToLoad = new HashSet<Guid>(CurrentItem.OperationIds);
							operationParams.DataKinds = DataKinds.Standard;
							operationParams.LoadingLevel = LoadingLevel.UI;
							operationParams.OperationInfoLevels = OperationInfoLevels.Details | OperationInfoLevels.DetailsCodes;
							InstanceFor<LookupOperationDataProvider>().GetEntities(operationParams, out result);
						}
					}
					// The plot flag also resets the crop cache, since crops are loaded with parcel
					// information; both selections are then reloaded independently.
					if ((e.ActionInfoLevels & ActionInfoLevels.Plot) == ActionInfoLevels.Plot && !result.HasViolations())
					{
						InstanceFor<LookupPlotDataProvider>().Clear();
						InstanceFor<LookupCropDataProvider>().Clear();
						if (CurrentItem != null && CurrentItem.PlotIds != null && CurrentItem.PlotIds.Any())
						{
							LookupPlotFilter plotParams = new LookupPlotFilter();
							plotParams.IdsToLoad = new HashSet<Guid>(CurrentItem.PlotIds);
							plotParams.LoadingLevel = LoadingLevel.UI;
							InstanceFor<LookupPlotDataProvider>().GetEntities(plotParams, out result);
						}
						if (CurrentItem != null && CurrentItem.CropIds != null && CurrentItem.CropIds.Any())
						{
							LookupCropFilter cropParams = new LookupCropFilter();
							cropParams.IdsToLoad = new HashSet<Guid>(CurrentItem.CropIds);
							cropParams.LoadingLevel = LoadingLevel.UI;
							cropParams.DataKinds = DataKinds.Standard;
							cropParams.CropInfoLevels = LookupCropInfoLevels.Parcel;
							InstanceFor<LookupCropDataProvider>().GetEntities(cropParams, out result);
						}
					}

					// Violations from the last load that ran are raised here, after all eligible
					// providers have been handled.
					if (result.HasViolations())
					{
						ThrowBusinessResult(result);
						return;
					}
				}
				else if (e.Action == StateContextInfoLevel.Refresh)
				{
					// Refresh only invalidates the flagged caches. Harvests are cleared rather
					// than invalidated, and plots, crops and operations are reset whatever the
					// flags say.
					if ((e.ActionInfoLevels & ActionInfoLevels.Equipment) == ActionInfoLevels.Equipment)
					{
						InstanceFor<LookupEquipmentDataProvider>().Invalidate();
					}
					if ((e.ActionInfoLevels & ActionInfoLevels.Third) == ActionInfoLevels.Third)
					{
						InstanceFor<LookupThirdDataProvider>().Invalidate();
					}
					if ((e.ActionInfoLevels & ActionInfoLevels.Supply) == ActionInfoLevels.Supply)
					{
						InstanceFor<LookupSupplyDataProvider>().Invalidate();
					}
					if ((e.ActionInfoLevels & ActionInfoLevels.Harvest) == ActionInfoLevels.Harvest)
					{
						InstanceFor<LookupHarvestDataProvider>().Clear();
					}
					// These three resets sit outside any flag test, so they run on every Refresh
					// notification.
					InstanceFor<LookupPlotDataProvider>().Clear();
					InstanceFor<LookupCropDataProvider>().Invalidate();
					InstanceFor<LookupOperationDataProvider>().Invalidate();
				}
			}
		}

		/// <summary>
		/// Chargement du filtre
		/// </summary>
		public void LoadFilter()
		{
			// Starts a fresh filter that shares the default filter module's current settings
			// object, so later default changes start from the same values.
			CurrentEntity = new ActionFilter 
			{
				DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity,
			};
			BusinessResult businessResult;
			// The user-level saved settings become the starting dates and options. Any load error
			// is kept in businessResult and raised only at the end of the method.
			CurrentEntity.ActionFilterSettings = DefaultFilterSettingsModule.InstanceOf<ISettingsService>().LoadActionFilter(PVContextLevel.User, out businessResult);
			
			// For a user restricted to their own actions, that user's third is first loaded into
			// the third lookup cache at UI level with farmer category, so it can be displayed. The
			// selection is then forced to that one id.
			if (!HasRightOnAllActions)
			{
				var provider = InstanceFor<LookupThirdDataProvider>();
				var thirdsLoadingFilter = new LookupThirdFilter();
				thirdsLoadingFilter.IdsToLoad = new HashSet<Guid>() { PVContextManager.GetCurrentThirdUserId() };
				thirdsLoadingFilter.LoadingLevel = LoadingLevel.UI;
				thirdsLoadingFilter.ThirdCategories = ThirdCategories.Farmer;
				var result = provider.GetEntities(thirdsLoadingFilter);
				CheckBusinessResult(result);
				// Replaces any previous list, so the restricted user's third is the only selected
				// third.
				CurrentEntity.ThirdIds = new List<Guid>();
				CurrentEntity.ThirdIds.Add(PVContextManager.GetCurrentThirdUserId());
			}
			// Moves the saved dates to the current harvest year before the filter is shown, using
			// the year offset stored by SaveFilter.
			UpdateActionFilterSettingsDates(CurrentEntity);
			// In tracker mode the source selection is preset to the first source whose code
			// matches the given string. If none matches, SourceIds is left as loaded.
			if (ViewMode == ActionViewMode.Tracker)
			{
				var result = InstanceFor<LookupSourceDataProvider>(LookupSourceDataProvider.ContextDescription).GetEntities(new LookupSourceFilter { Code = "APTIMIZ" });
				businessResult.Merge(result);
				if (result.IsSuccess)
				{
					// Guards both a null Value and an empty list, so an unknown code leaves the
					// selection untouched instead of failing.
					if (result.Value?.Any() == true)
					{
						CurrentEntity.SourceIds = new List<short>()
						{
							result.Value.First().Id
						};
					}
				}
			}

			// Violations from the settings load and from the source lookup are raised together
			// here, after the filter has already been populated.
			if (businessResult.HasViolations())
			{
				ThrowBusinessResult(businessResult);
			}
		}

		/// <summary>
		/// Enregistrement du filtre
		/// </summary>
		public void SaveFilter()
		{
			// Nothing is stored when validation with the current culture fails.
			if (CurrentItem.ActionFilterSettings.Validate(CultureInfo.CurrentCulture))
			{
				// Records how many years the range lies from the current harvest year, so
				// UpdateActionFilterSettingsDates can rebuild it for another harvest year when the
				// filter is loaded again.
				CurrentItem.Entity.ActionFilterSettings.HarvestYearsDiffence = CalculateHarvestAndEndingYearDifference();
				BusinessResult businessResult;
				// Saved at user level through the shared service helper, not through the default
				// settings module's service used in LoadFilter.
				ServiceProviderHelper<ISettingsService>.Instance.SaveActionFilter(CurrentItem.UpdatingEntity.ActionFilterSettings, PVContextLevel.User, out businessResult);
				if (businessResult.HasViolations())
				{
					ThrowBusinessResult(businessResult);
				}
			}
		}

		/// <summary>
		/// Effacement du filtre
		/// </summary>
		public void ClearFilter()
		{
			BusinessResult businessResult;
			// Reverts the date settings to what is saved for the user and realigns them to the
			// current harvest year. ClearLists then empties the selections.
			CurrentEntity.ActionFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadActionFilter(PVContextLevel.User, out businessResult);
			UpdateActionFilterSettingsDates(CurrentEntity);
			// Runs before the violation check, so the selections are cleared even when reloading
			// the settings failed.
			ClearLists();
			if (businessResult.HasViolations())
			{
				ThrowBusinessResult(businessResult);
			}
		}

		#region Gestion des lookups

		/// <summary>
		/// Initialisation du lookup
		/// </summary>
		void Initialize_LookupSupply(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
		{
			// A non-null FilterParams means the lookup is searching with typed text, and only the
			// loading level and search value are reset. On a Custom trigger the full parameters
			// are built; other triggers leave the parameters unchanged. The other lookup handlers
			// follow the same pattern.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Lookup;
				e.Params.FilterValue = string.Empty;
			}
			else
			{
				if (e.CurrentTrigger == InitializeTrigger.Custom)
				{
					e.Params.SupplyCategoriesToDisplay = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Soil | SupplyCategories.Seed;
					e.Params.SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Soil | SupplyCategories.Seed;
					// ORs every value of SupplyKinds into the parameter, so supplies of all kinds
					// are offered.
					foreach (var item in Enum.GetValues(typeof(SupplyKinds)))
					{
						e.Params.SupplyKinds |= (SupplyKinds)item;
					}
					if (CurrentItem.SupplyIds != null)
					{
						// Preselects the supplies already in the filter. When SupplyIds is null,
						// SelectedKeys keeps whatever value it had.
						e.Params.SelectedKeys = new HashSet<Guid>(CurrentItem.SupplyIds);
					}
					e.Params.FarmGroupIds = CurrentEntity.DefaultFilterSettings.FarmGroupIds;
					e.Params.CurrentHarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
					e.Params.UsedActionOnly = true;
					e.Params.DataKinds = DataKinds.Standard;
					e.Params.MustAddTextToWaterSupplies = true;
					e.Params.LoadingLevel = LoadingLevel.Filter;
					// Unapproved phytos are shown, but the user is not allowed to change that
					// display option.
					e.Params.AllowDisplayUnapprovedPhytos = false;
					e.Params.DisplayUnapprovedPhytos = true;
				}
			}
		}
		/// <summary>
		/// Initialisation du lookup
		/// </summary>
		void Initialize_LookupThird(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Lookup;
				e.Params.FilterValue = string.Empty;
			}
			else
			{
				if (e.CurrentTrigger == InitializeTrigger.Custom)
				{
					// The third lookup is restricted to the selected thirds, with no category or
					// farm labor restriction. Farm groups and harvest year come from the default
					// filter.
					e.Params.IsFilterShown = false;
					e.Params.FarmLaborKinds = FarmLaborKinds.None;
					e.Params.ThirdCategories = ThirdCategories.None;
					e.Params.InputKind = InputKinds.SelectedThirdsOnly;
					e.Params.FarmerMode = false;
					e.Params.FarmGroupId = Guid.Empty;
					e.Params.FarmGroupIds = CurrentEntity.DefaultFilterSettings.FarmGroupIds;
					e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
					e.Params.AffectedThirds = new List<Guid>();
					e.Params.LoadingLevel = LoadingLevel.Filter;
				}
			}
		}
		/// <summary>
		/// Initialisation du lookup
		/// </summary>
		private void Initialize_LookupOperation(object sender, InitializeLookupModuleEventArgs<LookupOperationFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Lookup;
				e.Params.FilterValue = string.Empty;
			}
			else
			{
				if (e.CurrentTrigger == InitializeTrigger.Custom)
				{
					e.Params.OperationInfoLevels = OperationInfoLevels.Details;
					e.Params.FarmGroupIds = CurrentEntity.DefaultFilterSettings.FarmGroupIds;
					e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
					e.Params.UsedActionOnly = true;
					e.Params.LoadingLevel = LoadingLevel.Filter;
					e.Params.DataKinds = DataKinds.Standard;
				}
			}
		}

		/// <summary>
		/// Initialisation du lookup
		/// </summary>
		private void Initialize_LookupEquipment(object sender, InitializeLookupModuleEventArgs<LookupEquipmentFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Lookup;
				e.Params.FilterValue = string.Empty;
			}
			else
			{
				if (e.CurrentTrigger == InitializeTrigger.Custom)
				{
					e.Params.IsFilterShown = false;
					// Company names in the equipment lookup can be viewed only when function "29"
					// carries some right.
					if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "29"))
					{
						e.Params.CompanyNameOverrideRightType = RightType.Consultation;
					}
					else
					{
						e.Params.CompanyNameOverrideRightType = RightType.None;
					}
					e.Params.FarmGroupIds = CurrentEntity.DefaultFilterSettings.FarmGroupIds;
					e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
					e.Params.UsedActionOnly = true;
					e.Params.LoadingLevel = LoadingLevel.Filter;
				}
			}
		}

		/// <summary>
		/// Initialisation du lookup
		/// </summary>
		private void Initialize_LookupHarvest(object sender, InitializeLookupModuleEventArgs<LookupHarvestFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Lookup;
				e.Params.FilterValue = string.Empty;
				e.Params.ShowHidden = false;
				e.Params.ShowVisible = true;
			}
			else
			{
				if (e.CurrentTrigger == InitializeTrigger.Custom)
				{
					e.Params.IsFilterShown = false;
					e.Params.BotanicalSpeciesIds = null;
					// Crops are resolved from the crop lookup cache; ids not found there are
					// skipped. Two crops of the same species add that species id twice. With no
					// selected crop, BotanicalSpeciesIds stays null.
					if (CurrentEntity.CropIds != null && CurrentEntity.CropIds.Any())
					{
						List<int> botanicalsIds = new List<int>();
						foreach (Guid cropId in CurrentEntity.CropIds)
						{
							var crop = InstanceFor<LookupCropDataProvider>().GetEntity(cropId);
							if (crop != null)
							{
								botanicalsIds.Add(crop.BotanicalSpeciesId);
							}
						}
						// The harvest lookup is limited to the species of the selected crops,
						// which is why changing crops clears the selected harvests.
						e.Params.BotanicalSpeciesIds = botanicalsIds;
					}
					e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
					e.Params.FarmGroupIds = CurrentEntity.DefaultFilterSettings.FarmGroupIds;
					e.Params.UsedActionOnly = true;
					e.Params.LoadingLevel = LoadingLevel.Filter;
					e.Params.ShowHidden = false;
					e.Params.ShowVisible = true;
				}
			}
		}

		/// <summary>
		/// Initialisation du lookup
		/// </summary>
		private void Initialize_LookupPlot(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Lookup;
				e.Params.FilterValue = string.Empty;
			}
			else
			{
				if (e.CurrentTrigger == InitializeTrigger.Custom)
				{
					e.Params.IsFilterShown = false;
					// Plots are limited to the single harvest year of the default filter, its
					// farms and the selected crops; a null CropIds is passed through as is.
					e.Params.HarvestYearIds = new List<Guid>() { CurrentEntity.DefaultFilterSettings.HarvestYearId };
					e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
					e.Params.CropIds = CurrentEntity.CropIds;
					e.Params.LoadingLevel = LoadingLevel.Filter;
					e.Params.DataKinds = DataKinds.Standard;

					// These flags choose which columns the plot lookup grid shows.
					e.Params.DisplayPlotKindColumn = true;
					e.Params.DisplayIsletNameColumn = false;
					e.Params.DisplayIsletCodeColumn = true;
					e.Params.DisplayIsletCodeRoColumn = false;
					e.Params.DisplayCropNameColumn = true;
					e.Params.DisplaySoilKindColumn = false;
					e.Params.DisplayVarietyNameColumn = false;
				}
			}
		}

		/// <summary>
		/// Méthode appelée lors de l'initialisation du lookup des cultures 
		/// </summary>
		[SuppressMessage("Lanlavik.Rules", "Lanlavik.Rules_Lookup - FilterValue", Justification = "check owned")]
		private void Initialize_LookupCrop(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
		{
			// Set before the branch, so parcel information is requested on every trigger,
			// including text searches.
			e.Params.CropInfoLevels = LookupCropInfoLevels.Parcel;
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Lookup;
				e.Params.FilterValue = string.Empty;
			}
			else if (e.CurrentTrigger == InitializeTrigger.Custom)
			{
				// On a Custom trigger, only crops used in a plot for the default filter's farms
				// and harvest year are offered.
				e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds;
				e.Params.HarvestYearId = CurrentEntity.DefaultFilterSettings.HarvestYearId;
				e.Params.IsUsedInPlotOnly = true;
				e.Params.DataKinds = DataKinds.Standard;
				e.Params.LoadingLevel = LoadingLevel.Filter;
			}
		}
		/// <summary>
		/// Initialisation du lookup
		/// </summary>
		void Initialize_LookupSource(object sender, InitializeLookupModuleEventArgs<LookupSourceFilter> e)
		{
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.Lookup;
				e.Params.FilterValue = string.Empty;
			}
			else
			{
				if (e.CurrentTrigger == InitializeTrigger.Custom)
				{
					// The source lookup needs no extra restriction beyond the filter loading
					// level.
					e.Params.LoadingLevel = LoadingLevel.Filter;
				}
			}
		}

		#endregion

		#region Notification de changement

		/// <summary>
		/// Lors d'une notification des paramètres par defaut
		/// </summary>
		/// <param name="defaultFilterSettings">Paramètre par defaut du filtre</param>
		public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
		{
			// Must run before DefaultFilterSettings is replaced, because the old harvest year id
			// is read from CurrentEntity. Swapping the two lines would compare the new year with
			// itself, and the dates would never move.
			UpdateDateWithHarvestYears(CurrentEntity.DefaultFilterSettings.HarvestYearId, defaultFilterSettings.HarvestYearId, CurrentItem.ActionFilterSettings);
			CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
			// Every lookup cache depends on farms, farm groups or harvest year, so each one is
			// cleared. The third cache is kept for a restricted user, whose single third was
			// loaded in LoadFilter.
			InstanceFor<LookupOperationDataProvider>().Clear();
			InstanceFor<LookupCropDataProvider>().Clear();
			InstanceFor<LookupEquipmentDataProvider>().Clear();
			
			// A restricted user's pinned third stays cached, matching ClearLists, which keeps that
			// user's ThirdIds.
			if (HasRightOnAllActions)
			{
				InstanceFor<LookupThirdDataProvider>().Clear();
			}

			InstanceFor<LookupSupplyDataProvider>().Clear();
			InstanceFor<LookupHarvestDataProvider>().Clear();
			ClearLists();
		}

		/// <summary>
		/// Effacement des listes de sélection du filtre
		/// </summary>
		private void ClearLists()
		{
			// Each list is cleared in place and only when it has items. Null lists stay null.
			if (CurrentItem.OperationIds != null && CurrentItem.OperationIds.Any())
			{
				CurrentItem.OperationIds.Clear();
			}
			if (CurrentItem.CropIds != null && CurrentItem.CropIds.Any())
			{
				CurrentItem.CropIds.Clear();
			}
			if (CurrentItem.PlotIds != null && CurrentItem.PlotIds.Any())
			{
				CurrentItem.PlotIds.Clear();
			}
			if (CurrentItem.EquipmentIds != null && CurrentItem.EquipmentIds.Any())
			{
				CurrentItem.EquipmentIds.Clear();
			}
			// Thirds are cleared only for users who may see every action, so a restricted user
			// stays pinned to their own third.
			if (HasRightOnAllActions && CurrentItem.ThirdIds != null && CurrentItem.ThirdIds.Any())
			{
				CurrentItem.ThirdIds.Clear();
			}
			if (CurrentItem.SupplyIds != null && CurrentItem.SupplyIds.Any())
			{
				CurrentItem.SupplyIds.Clear();
			}
			if (CurrentItem.HarvestIds != null && CurrentItem.HarvestIds.Any())
			{
				CurrentItem.HarvestIds.Clear();
			}
			// In tracker mode the source preset by LoadFilter survives clearing.
			if (ViewMode != ActionViewMode.Tracker)
			{
				if (CurrentItem.SourceIds?.Any() == true)
				{
					CurrentItem.SourceIds.Clear();
				}
			}
		}

		#endregion

		#region Gestion des éléments d'entrée


		/// <summary>
		/// Méthode appelée lors de la modification de la liste des cultures
		/// </summary>
		/// <remarks>
		/// Effacement des parcelles et récoltes lors du changement des cultures
		/// </remarks>
		private void CropIdsProperty_ItemsChanged(object sender, PrimitiveItemsChangedEventArgs<Guid> e)
		{
			// BeginEdit is called before clearing so the change goes through the view's edit
			// cycle; commits happen elsewhere, for example through EndEdit after a default filter
			// change.
			if (CurrentItem.PlotIds != null && CurrentItem.PlotIds.Any())
			{
				CurrentItem.BeginEdit();
				CurrentItem.PlotIds.Clear();
			}
			if (CurrentItem.HarvestIds != null && CurrentItem.HarvestIds.Any())
			{
				CurrentItem.BeginEdit();
				CurrentItem.HarvestIds.Clear();
			}
		}
		#endregion

		#region Gestion des érreurs

		/// <summary>
		/// Méthode appelée si la date de fin de période est changée
		/// </summary>
		[SuppressMessage("Lanlavik.Rules", "Lanlavik.Rules_Lookup - FilterValue", Justification = "Faux Positif")]
		void EndingFilterDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionFilterSettings, ActionBusinessFilter.ActionFilterSettingsView, DateTime?> e)
		{
			// Editing either date removes any violation recorded on the other, since the pair is
			// validated together; a stale error on the start date would otherwise remain after the
			// end date is corrected.
			if (e.EntityView.PropertiesViolations["StartingFilterDate"] != null)
			{
				ActionBusinessFilter.ActionFilterSettingsView.StartingFilterDateProperty.ClearViolations(e.EntityView);
			}
		}

		/// <summary>
		/// Méthode appelée si la date de début de période est changée
		/// </summary>
		[SuppressMessage("Lanlavik.Rules", "Lanlavik.Rules_Lookup - FilterValue", Justification = "Faux Positif")]
		void StartingFilterDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionFilterSettings, ActionBusinessFilter.ActionFilterSettingsView, DateTime?> e)
		{
			// Mirror of the end-date handler: changing the start date clears a violation held by
			// the end date.
			if (e.EntityView.PropertiesViolations["EndingFilterDate"] != null)
			{
				ActionBusinessFilter.ActionFilterSettingsView.EndingFilterDateProperty.ClearViolations(e.EntityView);
			}
		}
		#endregion

		#region Gestion du changement d'annee
		/// <summary>
		/// Méthode de mise à jour des dates en fonction de la campagne sélectionnée
		/// </summary>
		[SuppressMessage("Lanlavik.Rules", "Lanlavik.Rules_Lookup - FilterValue", Justification = "Faux Positif")]
		void UpdateDateWithHarvestYears(Guid oldHarvestYearId, Guid newHarvestYearId, ActionBusinessFilter.ActionFilterSettingsView actionFilterSettingsView)
		{
			// Nothing happens when both dates are empty, when the harvest year did not change, or
			// when either harvest year cannot be found in the lookup cache.
			if (actionFilterSettingsView.StartingFilterDate.HasValue || actionFilterSettingsView.EndingFilterDate.HasValue)
			{
				if (oldHarvestYearId != newHarvestYearId)
				{
					var oldHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(oldHarvestYearId);
					var newHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(newHarvestYearId);
					if (oldHarvestYear != null && newHarvestYear != null)
					{
						// YearId is used as a calendar year. Moving from YearId 2023 to 2024 gives
						// yearDiff 1, so a start in year 2022, month 9, day 1 becomes year 2023,
						// month 9, day 1 with month and day kept.
						var yearDiff = newHarvestYear.YearId - oldHarvestYear.YearId;
						// Opens an edit only if none is in progress; the caller's EndEdit commits
						// it.
						if (!actionFilterSettingsView.IsEditing)
						{
							actionFilterSettingsView.BeginEdit();
						}
						if (actionFilterSettingsView.StartingFilterDate.HasValue)
						{
							// Goes through GetPossibleDate so that a day 29 of February landing in
							// a non-leap year becomes day 28 instead of throwing.
							actionFilterSettingsView.StartingFilterDate = GetPossibleDate(actionFilterSettingsView.StartingFilterDate.Value.Year + yearDiff, actionFilterSettingsView.StartingFilterDate.Value.Month, actionFilterSettingsView.StartingFilterDate.Value.Day);
						}
						if (actionFilterSettingsView.EndingFilterDate.HasValue)
						{
							actionFilterSettingsView.EndingFilterDate = GetPossibleDate(actionFilterSettingsView.EndingFilterDate.Value.Year + yearDiff, actionFilterSettingsView.EndingFilterDate.Value.Month, actionFilterSettingsView.EndingFilterDate.Value.Day);
						}
					}
				}
			}
		}

		/// <summary>
		/// Mise à jour des dates d'intervention en fonction de la campagne sélectionnée
		/// </summary>
		[SuppressMessage("Lanlavik.Rules", "Lanlavik.Rules_Lookup - FilterValue", Justification = "Faux Positif")]
		void UpdateActionFilterSettingsDates(ActionFilter actionFilter)
		{
			// Rebuilds the dates from the current harvest year and the offset saved by SaveFilter.
			// Nothing changes when both dates are empty, when no offset was saved, or when the
			// harvest year is not in the cache.
			if (actionFilter.ActionFilterSettings.StartingFilterDate.HasValue || actionFilter.ActionFilterSettings.EndingFilterDate.HasValue)
			{
				if (actionFilter.ActionFilterSettings.HarvestYearsDiffence.HasValue)
				{				
					var harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(actionFilter.DefaultFilterSettings.HarvestYearId);
					if (harvestYear != null)
					{
						var yearValue = harvestYear.YearId;
						var harvestDiff = actionFilter.ActionFilterSettings.HarvestYearsDiffence;
						// The span between start and end years is captured before EndingFilterDate
						// is overwritten below, so the start is rebuilt from the original span. It
						// stays 0 unless both dates are set.
						var yearDiff = 0;
						if (actionFilter.ActionFilterSettings.StartingFilterDate.HasValue)
						{
							if (actionFilter.ActionFilterSettings.EndingFilterDate.HasValue)
							{
								yearDiff = actionFilter.ActionFilterSettings.EndingFilterDate.Value.Year - actionFilter.ActionFilterSettings.StartingFilterDate.Value.Year;
							}
						}
						// Worked example: harvest YearId 2024, saved offset 1, start year 2024,
						// end year 2025. The span is 1, so the end becomes year 2025 and the start
						// year 2025 - 1 = 2024; months and days are kept.
						if (actionFilter.ActionFilterSettings.EndingFilterDate.HasValue)
						{
							actionFilter.ActionFilterSettings.EndingFilterDate = GetPossibleDate(yearValue + harvestDiff.Value, actionFilter.ActionFilterSettings.EndingFilterDate.Value.Month, actionFilter.ActionFilterSettings.EndingFilterDate.Value.Day);
						}
						if (actionFilter.ActionFilterSettings.StartingFilterDate.HasValue)
						{
							// When only a start date exists, the span is 0 and the start lands on
							// harvest year plus offset, which matches how
							// CalculateHarvestAndEndingYearDifference measured it from the start
							// date.
							actionFilter.ActionFilterSettings.StartingFilterDate = GetPossibleDate(yearValue + harvestDiff.Value - yearDiff, actionFilter.ActionFilterSettings.StartingFilterDate.Value.Month, actionFilter.ActionFilterSettings.StartingFilterDate.Value.Day);					
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a date from its parts. The only adjustment is February 29 in a 28-day February:
		/// year 2023, month 2, day 29 gives DaysInMonth 28, so the day becomes 28.
		/// </summary>
		private DateTime GetPossibleDate(int year, int month, int day)
		{
			var dayFinal = day;
			if (month == 2 && day == 29 && DateTime.DaysInMonth(year, month) == 28)
			{
				dayFinal = 28;
			}
			return new DateTime(year, month, dayFinal);
		}

		/// <summary>
		/// Returns how many years the filter's end date, or its start date when there is no end,
		/// lies after the default harvest year. It returns 0 when the harvest year is not cached or
		/// when both dates are empty.
		/// </summary>
		private int CalculateHarvestAndEndingYearDifference()
		{
			var differenceYears = 0;
			var harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(CurrentEntity.DefaultFilterSettings.HarvestYearId);
			if (harvestYear != null)
			{
				if (CurrentItem.ActionFilterSettings.EndingFilterDate.HasValue)
				{
					// Example: end year 2025 with harvest YearId 2024 gives 1. On the next load
					// with harvest YearId 2026, UpdateActionFilterSettingsDates places the end in
					// year 2027.
					differenceYears = CurrentItem.ActionFilterSettings.EndingFilterDate.Value.Year - harvestYear.YearId;
				}
				else if (CurrentItem.ActionFilterSettings.StartingFilterDate.HasValue)
				{
					differenceYears = CurrentItem.ActionFilterSettings.StartingFilterDate.Value.Year - harvestYear.YearId;
				}
			}
			return differenceYears;
		}

		#endregion
	}
}
