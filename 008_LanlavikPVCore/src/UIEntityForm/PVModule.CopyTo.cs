/*
 * Builds the map legend per object business kind, keeps map symbols in step with aspects held by
 * the aspect provider, and runs the copy-to flow of the generic list and map module.
 * OpenCopyToModale creates empty arguments. OnShowCopyToModale fills them and raises
 * ShowCopyToModale so a subscriber can show the dialog. It then checks debris destinations and
 * calls CopyTo, which sends the selection to a CopyToEngine. AfterCopying shows the outcome, saves
 * the user's sheet-activation choice, notifies other modules and asks for a reload through
 * RefreshData. RefreshData climbs to the parent module, or raises NeedDataRefreshed when there is
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Copy;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Reporting;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.IC.Common.Linq;
using MapCategorySheetView = Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategorySheetView;

namespace Lanlavik.PV.Core.UIEntityForm
{
	public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule, IMapModule
		where TEntity : class
		where TEntityView : Lanlavik.Windows.Data.Internal.ViewBase<TEntity>
	{
		#region Properties

		/// <summary>
		/// Resource key of the map form's title while an object is added (none: the modification title is kept).
		/// </summary>
		public virtual string TitleAddId { get; set; }

		/// <summary>
		/// Resource key of the map form's title while an object is modified.
		/// </summary>
		public virtual string TitleModificationId { get; set; }

		/// <summary>
		/// Groups the current items that are visible in the master list and that have a map object,
		/// one legend entry per object business kind. It counts the objects and sums the surface
		/// for each kind, then sets each kind's share of the total. Example: kind A with 30 and 10,
		/// kind B with 60: total 100, A gets Number 2, Surface 40, Percentage 40, and B gets Number
		/// 1, Surface 60, Percentage 60.
		/// </summary>
		private List<LegendItem> GetLegendByObjectBusinessKind()
		{
			var dicLegend = new Dictionary<ObjectBusinessKind, LegendItem>();
			var surfaceTotal = 0m;

			// When the legend function carries no right, the entries fall back to a consultation
			// right.
			var typeLegend = FunctionManager.Instance.GetFunction(AspectRule.LegendObjectKindRightCode).RightType;
			if (typeLegend == RightType.None)
				typeLegend = RightType.Consultation;

			foreach (var mapView in CurrentItems.Select(item => item as IMapObjectView)
				.Where(mapView => mapView.IsVisibleInMaster && mapView.MapObjectId != Guid.Empty))
			{
				// The surface is added before the kind check, so objects without a kind still
				// count in the total. The percentages of the listed kinds can then sum to less
				// than 100.
				surfaceTotal += mapView.SurfaceForLegend;

				if (mapView.ObjectBusinessKind == null) continue;

				LegendItem legend = null;
				// Grouping depends on how ObjectBusinessKind defines equality as a dictionary key.
				dicLegend.TryGetValue(mapView.ObjectBusinessKind, out legend);

				if (legend == null)
				{
					legend = new LegendItem
					{
						MapLegendItem = new MapLegendItem
						{
							AspectId = mapView.ObjectBusinessKind.Aspect.Id,
							Number = 1,
							Surface = mapView.SurfaceForLegend,
							ThemeValue = mapView.ObjectBusinessKind.Name
						},
						SurfaceFormat = SurfaceFormat,
						AspectRightType = typeLegend
					};

					dicLegend.Add(mapView.ObjectBusinessKind, legend);
				}
				else
				{
					legend.MapLegendItem.Surface += mapView.SurfaceForLegend;
					legend.MapLegendItem.Number++;
				}
			}

			// Aspects not yet in the provider are loaded in one batch before the loop below reads
			// them with AspectFromId.
			LoadAspects(dicLegend.Values.Select(legend => legend.MapLegendItem.AspectId));

			foreach (var legend in dicLegend.Values)
			{
				legend.Aspect = AspectDataProvider.AspectFromId(legend.MapLegendItem.AspectId);

				// With no visible surface the division is skipped and Percentage is left unset,
				// which avoids dividing by zero.
				if (surfaceTotal > 0)
				{
					legend.MapLegendItem.Percentage = 100 * (legend.MapLegendItem.Surface / surfaceTotal);
				}
			}

			return dicLegend.Values.ToList();
		}

		/// <summary>
		/// Runs when the aspect provider reports changes. It pushes each changed aspect into the
		/// map engine, refreshes the legend, then lets the current module react through
		/// AspectUpdated.
		/// </summary>
		private void AspectDataProvider_AspectsModified(object sender, AspectDataProvider.AspectsModifiedEventArgs e)
		{
			foreach (var aspect in e.AspectsModified)
			{
				PVMapEngine.UpdateAspect(aspect, ImageDataProvider);
			}

			Legend.RefreshAspects();

			if (CurrentModule != null)
				CurrentModule.AspectUpdated();
		}
		
		/// <summary>
		/// Empty by default; an override runs after the map and legend already show the modified
		/// aspects.
		/// </summary>
		public virtual void AspectUpdated()
		{
			
		}

		public void RefreshMapAspects(List<Guid> mapObjectIds)
		{
			RefreshMapAspects(MapCategorySheetView, mapObjectIds);
		}

		/// <summary>
		/// Asks the map service for the aspect of each given object on the sheet, using the sheet's
		/// kind, its settings and its theme variable. It does nothing when there is no map engine,
		/// no current sheet or no ids. An object missing from the returned dictionary is passed
		/// with Guid.Empty, because TryGetValue leaves the default value.
		/// </summary>
		public void RefreshMapAspects(MapCategorySheetView sheet, List<Guid> mapObjectIds)
		{
			if (MapEngine == null || MapCategorySheetView == null || mapObjectIds.Count == 0)
				return;
			BusinessResult result;
			var dicAspects=ServiceProviderHelper<IMapService>.Instance.LoadAspects(sheet.SheetId,
				mapObjectIds, sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind, sheet.MapSheetSettings.Id,
				sheet.MapSheetSettings.ThemeVariableId, out result);
			// A failing service result is reported before the map is touched.
			CheckBusinessResult(result);
			PVMapEngine.SetAspects(sheet.SheetId, AspectDataProvider, ImageDataProvider,
				mapObjectIds.Select(moId =>
				{
					Guid aspectId;
					dicAspects.TryGetValue(moId, out aspectId);
					return new KeyValuePair<Guid, Guid>(moId, aspectId); }
					).ToList());
		}

		/// <summary>
		/// Collects only the ids the provider does not already hold, and the HashSet drops
		/// duplicates. No call is made when everything is cached. Example: ids a, b, a with a
		/// cached gives one load call for [b].
		/// </summary>
		protected void LoadAspects(IEnumerable<Guid> aspectsId)
		{
			HashSet<Guid> aspectsToLoad = new HashSet<Guid>();
			foreach (var aspectId in aspectsId)
			{
				if (!(AspectDataProvider.ContainsKey(aspectId)))
				{
					aspectsToLoad.Add(aspectId);
				}
			}
			BusinessResult result;
			if (aspectsToLoad.Any())
				AspectDataProvider.LoadAspects(aspectsToLoad.ToList(), out result);
		}

		/// <summary>
		/// Resolved through InstanceFor on each access, so callers get the provider registered for
		/// this context.
		/// </summary>
		public AspectDataProvider AspectDataProvider
		{
			get { return InstanceFor(AspectDataProvider.ContextDescription); }
		}

		public ImageDataProvider ImageDataProvider
		{
			get { return InstanceFor(ImageDataProvider.ContextDescription); }
		}

		public ObjectBusinessKindDataProvider ObjectBusinessKindDataProvider
		{
			get { return InstanceFor(ObjectBusinessKindDataProvider.Description); }
		}
		#endregion

		public event EventHandler<CopyToEventArgs> ShowCopyToModale;

		/// <summary>
		/// Nothing happens without a subscriber. The parameters are built before raising the event
		/// because the handler edits them and sets IsValidate. The destination checks run only
		/// after the handler returns.
		/// </summary>
		protected void OnShowCopyToModale(object sender, CopyToEventArgs e)
		{
			if (ShowCopyToModale != null)
			{
				e.CopyToParameters = InitializeCopyToParameters();

				e.DefaultFilterSettings = DefaultFilter;
				e.MapEngine = IsMapMode ? PVMapEngine : null;

				ShowCopyToModale(sender, e);
				// For a debris destination, the harvest advices of the destination farm are
				// loaded. If any is closed, a warning is shown and the copy is abandoned even when
				// the user validated.
				if (e.CopyToParameters.CopyToSettings.DestinationSheetKindKind == SheetBusinessKindKind.Debris)
				{
					BusinessResult<AdviceCollection> result = ServiceProviderHelper<IAdviceService>.Instance.LoadAdvices(new AdviceFilter()
					{
						AdviceKind = AdviceKind.Harvest,
						DefaultFilterSettings = new DefaultFilterSettings()
						{
							FarmIds = new List<Guid>() { e.CopyToParameters.CopyToSettings.DestinationFarmId }
						},
					});
					CheckBusinessResult(result);
					if (!result.HasViolations() && result.Value != null)
					{
						if (result.Value.Any(it => it.IsClosed == 1))
						{
							result.AddWarning(BusinessErrorKinds.Empty, "Core.Map.Spreading.Message.ImpossibleCopy");
							CheckBusinessResult(result);
							return;
						}
					}
				}
				// The copy runs only when the handler marked the dialog as validated.
				if (e.IsValidate)
					CopyTo(e.CopyToParameters.CopyToSettings);
			}
		}

		/// <summary>
		/// In map mode the source comes from the current map state. The geometry type is taken from
		/// the first selected object that has a kind, the source sheet is the active sheet, and the
		/// destination choices and the activation preference come from user map settings. Both
		/// modes copy the farm, harvest-year and farm-group filter. In list mode
		/// DestinationConceptId is 1 when the user has creation right on function "4", and 0
		/// otherwise.
		/// </summary>
		private CopyToParameters InitializeCopyToParameters()
		{
			CopyToParameters result = new CopyToParameters();
			result.CopyToSettings = new CopyToSettings();
			result.CopyToSettings.ExternalVarMappings = new List<ExternalVariableMapping>();
			if (IsMapMode)
			{
				var selectedItems =
					CurrentModule.GetIMapObjectViews(MapEngine.Content.Selection.Select(item => item.Id));
				var firstWithKind = selectedItems.FirstOrDefault(item => item.ObjectBusinessKind != null);
				if (firstWithKind != null)
					result.CopyToSettings.SourceGeometryType = (firstWithKind.ObjectBusinessKind.GeometryType);
				result.CopyToSettings.GenerateTrace = false;
				result.CopyToSettings.SourceSheetId = ActiveSheetId;
				result.CopyToSettings.SourceSheetBusinessKindKind =
					(LookupActiveSheet.SheetBusinessKind).SheetBusinessKindKind;

				// The order matters: the geometry type must be set first because the compatibility
				// check reads it, and the default destination is picked from the ids computed
				// here.
				result.DestinationSheetIds = GetCopyToDestinationSheetIds(result);
				GetCopyToDefaultDestinationSheet(result);

				result.CopyToSettings.IsDestinationSheetNeedToBeActivate =
					MapSettings.MapUserSettings.CopyToDestinationSheetActivated;

				result.CopyToSettings.SourceFarmIds = DefaultFilter.FarmIds;
				result.CopyToSettings.SourceHarvestYearId = DefaultFilter.HarvestYearId;
				result.CopyToSettings.SourceFarmGroupIds = DefaultFilter.FarmGroupIds;
			}
			else
			{
				result.CopyToSettings.SourceFarmIds = DefaultFilter.FarmIds;
				result.CopyToSettings.SourceHarvestYearId = DefaultFilter.HarvestYearId;
				result.CopyToSettings.SourceFarmGroupIds = DefaultFilter.FarmGroupIds;

				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4"))
				{
					result.CopyToSettings.DestinationConceptId = 1;
				}
				else
				{
					result.CopyToSettings.DestinationConceptId = 0;
				}
			}

			return result;
		}

		/// <summary>
		/// A single candidate is always chosen. When the main sheet is not active, the first
		/// candidate that is a main sheet, is not Pulverization and has creation right is chosen.
		/// Otherwise the active sheet is chosen unless it is Pulverization, Debris or Padock, or
		/// lacks creation right. If still nothing is set, the first candidate is used. Example:
		/// candidates [S1, S2] with a Debris active sheet gives S1. With no candidates, the
		/// destination stays empty.
		/// </summary>
		private void GetCopyToDefaultDestinationSheet(CopyToParameters parameters)
		{
			if (parameters.DestinationSheetIds.Count == 1)
			{
				parameters.CopyToSettings.DestinationSheetId = parameters.DestinationSheetIds[0];
			}
            else if (!_isMainSheetActive)
            {
                foreach (var sheetId in parameters.DestinationSheetIds)
                {
                    var lookupSheet = GetLookupSheet(sheetId);

                    if (IsMainSheet(lookupSheet.SheetBusinessKind.SheetBusinessKindKind)
                        && lookupSheet.SheetBusinessKind.SheetBusinessKindKind != SheetBusinessKindKind.Pulverization
                        && FunctionManagerClientHelper.IsRightTypeCreation(
                                FunctionManager.Instance, UIMapHelper.GetFunctionId(lookupSheet)))
                    {
                        parameters.CopyToSettings.DestinationSheetId = lookupSheet.Id;

                        break;
                    }
                }
            }
            else if (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind !=
                     SheetBusinessKindKind.Pulverization
                     && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind !=
                     SheetBusinessKindKind.Debris
                     && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind != SheetBusinessKindKind.Padock
                     && FunctionManagerClientHelper.IsRightTypeCreation(
                     FunctionManager.Instance, UIMapHelper.GetFunctionId(LookupActiveSheet)))
            {
                parameters.CopyToSettings.DestinationSheetId = LookupActiveSheet.Id;
            }
				

			if (parameters.CopyToSettings.DestinationSheetId.IsNullOrEmpty() && parameters.DestinationSheetIds.Count > 0)
			{
				parameters.CopyToSettings.DestinationSheetId = parameters.DestinationSheetIds[0];
			}
		}

		/// <summary>
		/// Keeps the map sheets where the user has creation right and that CopyToEngine accepts for
		/// the active sheet and the source geometry type.
		/// </summary>
		private List<Guid> GetCopyToDestinationSheetIds(CopyToParameters parameters)
		{
			List<Guid> result = new List<Guid>();
			foreach (var sheet in MapEngine.Content.Map.Sheets)
			{
				var lookupSheet = GetLookupSheet(sheet.Id);
				if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(lookupSheet))
					&& CopyToEngine.CheckSheetCompatibility(LookupActiveSheet, lookupSheet)
					&& CopyToEngine.CheckObjectCompatibility(parameters.CopyToSettings.SourceGeometryType, lookupSheet))
				{
					result.Add(lookupSheet.Id);
				}
			}
			return result;
		}

		/// <summary>
		/// In list mode, copying is allowed with several selected items, or with one selected item
		/// while no current item exists or the current item is not being added. In map mode it
		/// needs a map engine, consultation mode and a non-empty selection, and the selected
		/// objects that have a kind must share one geometry type. Objects without a kind are
		/// ignored.
		/// </summary>
		public bool CopyToCanbeExecuted()
		{
			if (!IsMapMode)
			{
				if (CurrentItems.SelectedItems.Count > 1)
					return true;
				if (CurrentItems.SelectedItems.Count == 1 &&
					(CurrentItems.CurrentItem == null ||
					 !((UpdatableObjectBase) CurrentItems.CurrentItem).IsAdding))
					return true;
				return false;
			}
			if (MapEngine == null)
				return false;
			if (!IsConsultationMode)
				return false;
			if (MapEngine.Content.Selection.Count == 0)
				return false;

			var geometryTypes =
					CurrentModule.GetIMapObjectViews(MapEngine.Content.Selection.Select(item => item.Id))
						.Where(item => item.ObjectBusinessKind != null)
						.Select(item => item.ObjectBusinessKind.GeometryType);

			return geometryTypes.AllEqual();
		}

		public void OpenCopyToModale()
		{
			CopyToEventArgs args = new CopyToEventArgs();
			OnShowCopyToModale(this, args);
		}

		/// <summary>
		/// Returning null, as here, makes a list-mode copy do nothing; overrides supply the ids of
		/// the selected entities.
		/// </summary>
		virtual protected List<Guid> GetSelectedEntitiesIds()
		{
			return null;
		}

		/// <summary>
		/// List mode copies the selected entity ids with FromText. Map mode copies the selected
		/// geometries, through FromExternalObject when the source sheet is an observation sheet and
		/// through FromMap otherwise. With nothing selected, the result stays empty. The plot
		/// filter notification, marking crops, varieties, islets, cities, fertilizings and
		/// specification as changed, is sent in every case.
		/// </summary>
		public void CopyTo(CopyToSettings copyToSettings)
		{
			BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();
			CopyToEngine copyToEngine = new CopyToEngine(this, copyToSettings, IsMapMode);
			if (!IsMapMode)
			{
				var selectedIds = GetSelectedEntitiesIds();
				if (selectedIds != null && selectedIds.Count > 0)
				{
					result = copyToEngine.FromText(selectedIds);
				}
			}
			else
			{
				var selectedItems = ToolManager.Select.GetSelectedGeometriesId();
				var mapViews = CurrentModule.GetIMapObjectViews(selectedItems).ToList();
				if (mapViews != null && mapViews.Count > 0)
				{
					if (GetLookupSheet(copyToSettings.SourceSheetId).SheetBusinessKind.SheetBusinessKindType ==
						SheetBusinessKindType.Observation)
					{
						result = copyToEngine.FromExternalObject(MapEngine.Content.Map.ActiveSheet, mapViews);
					}
					else
					{
						result = copyToEngine.FromMap(mapViews);
					}
				}
			}

			CheckBusinessResult(result);

			// Without a message from the engine there is no dialog, no settings save and no
			// reload.
			if (result.Value != null && !string.IsNullOrEmpty(result.Value.Message))
				AfterCopying(copyToSettings,result.Value);
			PlotBusinessFilterNotifierEventArgs plotBusinessFilterNotifierEventArgs = new PlotBusinessFilterNotifierEventArgs
			{
				Action = StateContextInfoLevel.View,
				IsCropsChanged = true,
				IsVarietiesChanged = true,
				IsIsletsChanged = true,
				IsCitiesChanged = true,
				IsOADFertilizingsChanged = true,
				IsSpecificationChanged = true
			};
			InstanceFor(ParcelsBusinessFilterNotifierDescriptions.PlotBusinessFilterNotifierDescription).Notify(plotBusinessFilterNotifierEventArgs);
		}

		/// <summary>
		/// In map mode, the activation choice is saved locally and through the settings service
		/// only when it changed. The message is shown, and the method stops when no map object was
		/// copied. Campaign copies other than ponds go to the input plot module for diagnosis.
		/// Islet copies other than small ponds are announced as added islets. Last, the data is
		/// reloaded.
		/// </summary>
		protected void AfterCopying(CopyToSettings copyToSettings, CopyToResult result)
		{
			if (IsMapMode)
			{
				var destinationLookupSheet = GetLookupSheet(copyToSettings.DestinationSheetId);

				var settings = SettingsManager.GetSettings<MapSettings>();

				if (settings.MapUserSettings.CopyToDestinationSheetActivated != copyToSettings.IsDestinationSheetNeedToBeActivate)
				{
					settings.MapUserSettings.CopyToDestinationSheetActivated = copyToSettings.IsDestinationSheetNeedToBeActivate;
					SettingsManager.UpdateSettings(settings);
					BusinessResult businessResult;
					ServiceProviderHelper<ISettingsService>.Instance.SaveMap(settings, PVContextManager.CurrentSettingMode, out businessResult);
				}

				DialogBox.ShowMessage(result.Message, System.Windows.MessageBoxButton.OK);

				if (result.CopiedMapObjectIds == null || result.CopiedMapObjectIds.Count == 0) return;
				
				if(copyToSettings.DestinationSheetKindKind == SheetBusinessKindKind.Campaign && ObjectBusinessKindDataProvider.Content[copyToSettings.DestinationObjectBusinessKindId].ObjectKind != ObjectKind.Pond)
				{
					InputPlotModule inputPlotModule = GetInputPlotModule();
					if(inputPlotModule != null)
					{
						inputPlotModule.AddPlotIdsToMileosHelper(result.CopiedIds);
						inputPlotModule.LaunchMileosDiagnosisAndSendDatas();
					}
				}
				if(copyToSettings.DestinationSheetKindKind == SheetBusinessKindKind.Islet && ObjectBusinessKindDataProvider.Content[copyToSettings.DestinationObjectBusinessKindId].ObjectKind != ObjectKind.SmallPond)
				{
					IsletDataChangedNotifierEventArgs isletDataChangedNotifierEventArgs = new IsletDataChangedNotifierEventArgs();
					isletDataChangedNotifierEventArgs.Added.AddRange(result.CopiedIds.Select(id => new Islet() { Id = id}));
					this.InstanceFor(ParcelsDataChangedNotifierDescriptions.IsletDataNotifierChangedDescription).Notify(isletDataChangedNotifierEventArgs);
                }
                
                // The wait status is shown before the sheet switch and the reload, which can take
                // time.
                Lanlavik.Wait.ShowWaitStatus();
                if (copyToSettings.IsDestinationSheetNeedToBeActivate)
				{
					if (ActiveSheetId != copyToSettings.DestinationSheetId)
					{
						SheetModule.SetActiveSheet(copyToSettings.DestinationSheetId);
					}

					// A clone is edited so the current filter stays unchanged until RefreshData
					// applies the new one. The filter is widened so the copies are visible.
					// Example: farms [F1] in group G1, destination farm F2 in G2: the result is
					// farms [F1, F2] and groups [G1, G2], and the reload uses this filter.
					var defaultFilter = DefaultFilter.Clone();
					var isDefaultFilterNeedToBeRefresh = false;
					if (defaultFilter.HarvestYearId != copyToSettings.DestinationHarvestYearId)
					{
						defaultFilter.HarvestYearId = copyToSettings.DestinationHarvestYearId;
						isDefaultFilterNeedToBeRefresh = true;
					}
					if (!copyToSettings.DestinationFarmId.IsNullOrEmpty() && !defaultFilter.FarmIds.Contains(copyToSettings.DestinationFarmId))
					{
							defaultFilter.FarmIds.Add(copyToSettings.DestinationFarmId);
							var lookupFarm = InstanceFor(LookupFarmDataProvider.Description).GetEntity(copyToSettings.DestinationFarmId);
							if (!defaultFilter.FarmGroupIds.Contains(lookupFarm.FarmGroupId))
							{
								defaultFilter.FarmGroupIds.Add(lookupFarm.FarmGroupId);
							}
							isDefaultFilterNeedToBeRefresh = true;
					}
					if (!copyToSettings.DestinationFarmGroupId.IsNullOrEmpty() && !defaultFilter.FarmGroupIds.Contains(copyToSettings.DestinationFarmGroupId)) 
					{
							defaultFilter.FarmGroupIds.Add(copyToSettings.DestinationFarmGroupId);
							isDefaultFilterNeedToBeRefresh = true;
							// The farms of a newly added group are loaded at medium level only
							// when no filtered farm already belongs to that group, so the group
							// shows at least those farms.
							if (!defaultFilter.FarmIds.Any(id => InstanceFor(LookupFarmDataProvider.Description).GetEntity(id).FarmGroupId == copyToSettings.DestinationFarmGroupId))
							{
								var filter = new LookupFarmFilter();
								filter.FarmGroupIds = copyToSettings.DestinationFarmGroupId.Yield().ToList();
								filter.LoadingLevel = LoadingLevel.Medium;
								var result2 = InstanceFor(LookupFarmDataProvider.Description).GetEntities(filter);
								CheckBusinessResult(result2);

								defaultFilter.FarmIds.AddRange(result2.Value.Select(item => item.Id));
							}
					}
					// A changed filter is passed with no sheet list; otherwise only the
					// destination sheet is reloaded. Both cases refresh the module and reset the
					// map position and the selection.
					RefreshData(isDefaultFilterNeedToBeRefresh ? defaultFilter : null, isDefaultFilterNeedToBeRefresh ? null : destinationLookupSheet.Yield().ToList(), true, true, true);
					if (ActiveSheetId == copyToSettings.DestinationSheetId)
					{
						// Selecting and zooming are queued at ContextIdle priority, so they run
						// after work the refresh queued at higher priority.
						System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() =>
						{
							ToolManager.Select.UnselectAll();
							ToolManager.Select.Select(result.CopiedMapObjectIds);
							ToolManager.Zoom.ZoomToFit();
						}),
						System.Windows.Threading.DispatcherPriority.ContextIdle);
					}
				}
				else
				{
					// Without activation, only the destination sheet is reloaded. The module is
					// refreshed only when that sheet is the active one or a main sheet. The map
					// position is kept and the selection is reset.
					RefreshData(null, destinationLookupSheet.Yield().ToList(), destinationLookupSheet == LookupActiveSheet || IsMainSheet(destinationLookupSheet.SheetBusinessKind.SheetBusinessKindKind), false, true);
				}
			}
			else
			{
				DialogBox.ShowMessage(result.Message, System.Windows.MessageBoxButton.OK);
			}
		}

		public event EventHandler<NeedDataRefreshedEventArgs> NeedDataRefreshed;
		/// <summary>
		/// Asks for the data to be loaded again (by the parent module when there is one): with that default filter, on
		/// those sheets; the module refreshed unless told otherwise, the map position and the selection kept unless told
		/// otherwise (the callers' usual values).
		/// </summary>
		public void RefreshData(DefaultFilterSettings defaultFilter, List<LookupSheet> sheets, bool refreshModule = true, bool resetMapPosition = false, bool resetSelection = false)
		{
            // A child module always hands the request to its parent. Only the top module raises
            // NeedDataRefreshed, so a single reload covers the whole module tree.
            if (ParentModule != null)
            {
                ParentModule.RefreshData(defaultFilter, sheets, refreshModule, resetMapPosition, resetSelection);
            }
            else
            {
				OnNeedDataRefreshed(new NeedDataRefreshedEventArgs(defaultFilter, sheets, refreshModule, resetMapPosition, resetSelection));
			}
        }

		/// <summary>
		/// Loads the data again on every sheet: isForceFilter applies the default filter being entered (as a change of
		/// it does), isForceReload loads the module again with the filter it has; with neither, only the map is
		/// refreshed.
		/// </summary>
		public void RefreshData(bool isForceFilter, bool isForceReload)
		{
			RefreshData(isForceFilter ? DefaultFilter : null, null, isForceFilter || isForceReload);
		}
	}
}
