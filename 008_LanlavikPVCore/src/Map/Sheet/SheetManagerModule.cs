/*
 * Keeps a map's sheet (layer) tree and a PVMapEngine in step. LoadData builds or reuses an
 * InputMapLoader, stores a business filter per sheet in its DicSheetFilter and sets CurrentEntity;
 * InitializeMap then loads the visible sheets' geometries into the engine, picks a default active
 * sheet, applies object visibility and pushes label styles. The static property events subscribed
 * in the constructor forward later changes to visibility, opacity, aspect and theme from the sheet
 * views into the engine's ToolManager. An active sheet, plus a snapshot of visible sheet ids for
 * the "only active sheet" mode, is shared state across these paths. After the configuration dialog
 * or a sheet deletion, all engine sheets are unloaded, ActiveSheet is cleared, and LoadData then
 * InitializeMap rebuild everything in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.Progiciel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using MapCategorySheetView = Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategorySheetView;
using MapCategoryView = Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategoryView;
using MapSheetSettingsView = Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapSheetSettingsView;

namespace Lanlavik.PV.Core.Map.Sheet
{
	public class SheetManagerModule : UIItemModule<Lanlavik.PV.Common.Map.Map, SheetManager.MapView>
	{
		/// <summary>
		/// Falls back to Parcellary until the first LoadData creates the loader; after that it is
		/// the kind last passed to LoadData.
		/// </summary>
		public MapKind MapKind
		{
			get
			{
				if (_mapLoader == null)
				{
					return MapKind.Parcellary;
				}
				return _mapLoader.MapKind;
			}
		}

		public IMapModule MapModule { get; set; }

		internal new static readonly ObjectDescription<SheetManagerModule> Description = new ObjectDescription<SheetManagerModule>(ObjectScope.Application);

		/// <summary>
		/// Backing field for the toggle; change it through IsDisplayOnlyActiveSheet so sheet
		/// visibilities are hidden and restored with it.
		/// </summary>
		private bool _isDisplayOnlyActiveSheet;

        /// <summary>
        /// Snapshot taken when the "only active sheet" mode is switched on: the ids of the sheets
        /// that were visible then, the active one included. It stays null until the mode is first
        /// switched on, and it is not cleared after a restore.
        /// </summary>
        private List<Guid> _visibleSheetIds;
        private PVMapEngine _mapEngine;
        /// <summary>
        /// Created by the first LoadData and reused by later calls; its DicSheetFilter supplies the
        /// filters read by LoadSheet and LoadMissingMapObjects.
        /// </summary>
        private InputMapLoader _mapLoader;
        public PVMapEngine MapEngine
        {
            get
            {
                return _mapEngine;
            }
            set
            {
                _mapEngine = value;
            }
        }

        private MapCategorySheetView _activeSheet;
        /// <summary>
        /// The same reference is a no-op, and ActiveSheet_Changing can veto the change. Both
        /// notifications are raised before ActiveSheet_Changed updates the settings and the engine.
        /// Assigning null only stores null, because ActiveSheet_Changed returns early and the
        /// previous sheet keeps its IsActivated flag.
        /// </summary>
        public MapCategorySheetView ActiveSheet
        {
            get
            {
                return _activeSheet;
            }
            set
            {
                if (_activeSheet == value)
                {
                    return;
                }
                if (!ActiveSheet_Changing())
                {
                    return;
                }
                MapCategorySheetView oldValue = _activeSheet;
                _activeSheet = value;
                RaisePropertyChanged(nameof(ActiveSheet));
                RaisePropertyChanged(nameof(ActiveSheetId));
                ActiveSheet_Changed(oldValue);
            }
        }

        /// <summary>
        /// Returns Guid.Empty when no sheet is active. The setter goes through SetActiveSheet,
        /// which does nothing if no sheet in the tree has that id and a resolvable lookup entity.
        /// </summary>
        public Guid ActiveSheetId
        {
            get
            {
                if (ActiveSheet == null)
                {
                    return Guid.Empty;
                }
                return ActiveSheet.LookupSheet.Id;
            }
            set
            {
                if (ActiveSheetId == value)
                {
                    return;
                }
                SetActiveSheet(value);
            }
        }

        /// <summary>
        /// One entry per business sheet in tree order, so a kind shared by several sheets appears
        /// more than once.
        /// </summary>
        public List<SheetBusinessKindKind> GetSheetBusinessKindKindFilters()
        {
            return (from item in GetBusinessSheets()
                    select item.LookupSheet.SheetBusinessKind.SheetBusinessKindKind).ToList();
        }
        /// <summary>
        /// Returns false to cancel the switch when the main sheet is active and saving it
        /// fails, so unsaved edits are not lost by changing layers.
        /// </summary>
        private bool ActiveSheet_Changing()
        {
            if (MapModule.IsMainSheetActive && !MapModule.Save(suppressValidateMap: false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// DependOn refreshes this icon whenever IsDisplayOnlyActiveSheet is raised.
        /// </summary>
        [DependOn("IsDisplayOnlyActiveSheet")]
		public ImageSource IconeDisplaySheet
		{
			get
			{
				if (!_isDisplayOnlyActiveSheet)
				{
					return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeDisplayAllSheet");
				}
				return (ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeDisplayActiveSheet");
			}
		}

		/// <summary>
		/// Chooses between two resource strings according to the current mode.
		/// </summary>
		[DependOn("IsDisplayOnlyActiveSheet")]
		public string DisplayActiveSheetToolTip
		{
			get
			{
				if (!_isDisplayOnlyActiveSheet)
				{
					return Lanlavik.ApplicationResources.Instance.GetString("Core.Map.UIMapForm.SheetManagerForm.DisplayOnlyActiveSheet");
				}
				return Lanlavik.ApplicationResources.Instance.GetString("Core.Map.UIMapForm.SheetManagerForm.DisplayVisibleSheet");
			}
		}

		public bool IsDisplayOnlyActiveSheet
		{
			get
			{
				return _isDisplayOnlyActiveSheet;
			}
			// IsDisplayOnlyActiveSheetChanged runs before the notification, so the sheets are
			// already hidden or restored when the icon and tooltip refresh.
			set
			{
				if (_isDisplayOnlyActiveSheet != value)
				{
					_isDisplayOnlyActiveSheet = value;
					IsDisplayOnlyActiveSheetChanged();
					RaisePropertyChanged("IsDisplayOnlyActiveSheet");
				}
			}
		}

		[DependOn("IsDisplayOnlyActiveSheet")]
		public bool IsNotDisplayOnlyActiveSheet => !_isDisplayOnlyActiveSheet;

		public ViewCommand DisplayActiveSheetCommand => GetValue(DisplayActiveSheetCommandProperty);

		/// <summary>
		/// Toggles the "only active sheet" mode and is bound to F9.
		/// </summary>
		public static readonly ViewBase<ItemOfEntity<Lanlavik.PV.Common.Map.Map>>.ViewCommandProperty<SheetManagerModule> DisplayActiveSheetCommandProperty = new ViewBase<ItemOfEntity<Lanlavik.PV.Common.Map.Map>>.ViewCommandProperty<SheetManagerModule>("DisplayActiveSheetCommand", DisplayActiveSheetCommandProperty_Execute, new ExtendedKeyGesture(Key.F9));

		private static void DisplayActiveSheetCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SheetManagerModule> e)
		{
			e.EntityView.DisplayActiveSheet();
		}

		public ViewCommand DisplayConfigMapCommand => GetValue(DisplayConfigMapCommandProperty);

		public static readonly ViewBase<ItemOfEntity<Lanlavik.PV.Common.Map.Map>>.ViewCommandProperty<SheetManagerModule> DisplayConfigMapCommandProperty = new ViewBase<ItemOfEntity<Lanlavik.PV.Common.Map.Map>>.ViewCommandProperty<SheetManagerModule>("DisplayConfigMapCommand", DisplayConfigMapCommandProperty_Execute);

		private static void DisplayConfigMapCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<SheetManagerModule> e)
		{
			e.EntityView.DisplayConfigMap();
		}

		/// <summary>
		/// The handlers subscribe to static property objects, so each one receives changes from any
		/// view of those types, not only views under CurrentItem.
		/// </summary>
		public SheetManagerModule()
		{
			Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
			MapSheetSettingsView.OpacityProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<MapSheetSettings, MapSheetSettingsView, double?>>(OpacityProperty_Changed);
			MapSheetSettingsView.IsVisibleProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<MapSheetSettings, MapSheetSettingsView, bool?>>(IsVisibleProperty_Changing);
			MapSheetSettingsView.IsVisibleProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<MapSheetSettings, MapSheetSettingsView, bool?>>(IsVisibleProperty_Changed);
			MapCategoryView.IsExpandedProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<MapCategory, MapCategoryView, bool?>>(IsExpandedProperty_Changing);
			MapSheetSettingsView.ThemeVariableIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<MapSheetSettings, MapSheetSettingsView, Guid>>(ThemeVariableIdProperty_Changed);
			MapSheetSettingsView.AspectDisplayKindProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<MapSheetSettings, MapSheetSettingsView, AspectDisplayKind>>(AspectDisplayKindProperty_Changed);
			InstanceFor(MapDataChangedNotifierDescriptions.SheetDataNotifierChangedDescription).Notified += new EventHandler<SheetDataChangedNotifierEventArgs>(SheetDataNotifier_Notified);
		}

		/// <summary>
		/// Once attached to a map module, its lifetime follows that module.
		/// </summary>
		public override bool IsAlive
		{
			get
			{
				if (MapModule != null)
				{
					return MapModule.IsAlive;
				}
				return base.IsAlive;
			}
		}

		/// <summary>
		/// Only deletions are handled; any other content of the notification is ignored.
		/// </summary>
		private void SheetDataNotifier_Notified(object sender, SheetDataChangedNotifierEventArgs e)
		{
			if (e.Deleted.Count != 0)
			{
				ReloadOnDeletedSheets(new HashSet<Guid>(from item in e.Deleted
														select item.Id));
			}
		}

		/// <summary>
		/// If any entry is removed, it saves, unloads every engine sheet, clears the active sheet
		/// and rebuilds through LoadData then InitializeMap, the same sequence as after the
		/// configuration dialog.
		/// </summary>
		private void ReloadOnDeletedSheets(HashSet<Guid> deletedSheetIds)
		{
			bool flag = false;
			foreach (MapCategoryView mapCategory in base.CurrentItem.MapCategories)
			{
				// i advances only when nothing is removed, because RemoveAt shifts the next entry
				// into slot i. Example: [A,B,C] with A and B deleted: A is removed at 0, B moves
				// to 0 and is removed, C moves to 0 and is kept, then i=1 ends the loop.
				for (int i = 0; i < mapCategory.MapCategorySheets.Count;)
				{
					MapCategorySheetView mapCategorySheet = mapCategory.MapCategorySheets[i];
					if (deletedSheetIds.Contains(mapCategorySheet.SheetId))
					{
						mapCategory.MapCategorySheets.BeginEdit();
						mapCategory.MapCategorySheets.RemoveAt(i);
						flag = true;
					}
					else
					{
						i++;
					}
				}
			}
			if (flag)
			{
				// Saving here runs before LoadData replaces CurrentEntity, so the removals are
				// stored before the tree is rebuilt.
				Manager.SaveExecutedDefault(this);
				UnloadSheets(MapEngine.Content.Map.Sheets.Select((SheetRef item) => item.Id).ToList());
				// InitializeDefaultActiveSheet chooses a sheet only when ActiveSheet is null, so
				// clearing it lets the rebuilt tree get a new default. This goes through the
				// setter and can be vetoed by ActiveSheet_Changing.
				ActiveSheet = null;
				LoadData(MapKind);
				InitializeMap();
			}
		}

		private void AspectDisplayKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MapSheetSettings, MapSheetSettingsView, AspectDisplayKind> e)
		{
			// The settings view's parent is the sheet entry; its UpdatingEntity carries the
			// pending settings to the engine.
			MapCategorySheet mapCategorySheet = (e.EntityView.ParentView as MapCategorySheetView).UpdatingEntity;
			MapEngine.UpdateSheetSettings(mapCategorySheet);
		}

		public AspectDataProvider AspectDataProvider => base.InstanceFor(AspectDataProvider.ContextDescription);

		public ImageDataProvider ImageDataProvider => base.InstanceFor(ImageDataProvider.ContextDescription);

		public ObjectBusinessKindDataProvider ObjectBusinessKindDataProvider => base.InstanceFor(ObjectBusinessKindDataProvider.Description);

		public LookupSheetDataProvider LookupSheetDataProvider => base.InstanceFor(LookupSheetDataProvider.Description);

		private void ThemeVariableIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MapSheetSettings, MapSheetSettingsView, Guid> e)
		{
			// Any theme variable change, on any sheet, is forwarded to the current sub-module.
			MapModule.CurrentModule.ThemeVariableChanged();
		}

		private void IsExpandedProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<MapCategory, MapCategoryView, bool?> e)
		{
			// Opens an edit on the category before IsExpanded changes, so the new value is applied
			// inside an edit.
			e.EntityView.BeginEdit();
		}

		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			if (base.CurrentItem != null)
			{
				// After every save, the current map entity is sent to IMapService with the current
				// setting mode; the out result is discarded.
				ServiceProviderHelper<IMapService>.Instance.UpdateMap(base.CurrentItem.Entity, PVContextManager.CurrentSettingMode, out var _);
			}
		}

		/// <summary>
		/// The old sheet is deactivated, and also hidden when only the active sheet is displayed.
		/// The new sheet is made visible and activated, with each edit wrapped in BeginEdit/EndEdit
		/// on both the sheet and its settings.
		/// </summary>
		private void ActiveSheet_Changed(MapCategorySheetView oldValue)
		{
			if (ActiveSheet == null)
			{
				return;
			}
			if (oldValue != null)
			{
				oldValue.BeginEdit();
				oldValue.MapSheetSettings.BeginEdit();
				if (IsDisplayOnlyActiveSheet)
				{
					oldValue.MapSheetSettings.IsVisible = false;
				}
				oldValue.MapSheetSettings.IsActivated = false;
				oldValue.MapSheetSettings.EndEdit();
				oldValue.EndEdit();
			}
			ActiveSheet.BeginEdit();
			ActiveSheet.MapSheetSettings.BeginEdit();
			if (!ActiveSheet.MapSheetSettings.IsVisible.Value)
			{
				ActiveSheet.MapSheetSettings.IsVisible = true;
			}
			ActiveSheet.MapSheetSettings.IsActivated = true;
			ActiveSheet.MapSheetSettings.EndEdit();
			ActiveSheet.EndEdit();
			// The engine learns the new active sheet before the missing objects are loaded into
			// it.
			MapEngine.ActiveSheetId = ActiveSheet.SheetId;
            List<PVMapObject> missingMapObjects = LoadMissingMapObjectsCurrrentModule();
            // Only the objects just added get their visibility from the module here; geometries
            // already present keep theirs.
            SetVisibility(ActiveSheet.SheetId, missingMapObjects.Select((PVMapObject item) => item.Id));
            // The active sheet is drawn on top unless the main sheet is the active one.
            MapEngine.ToolManager.Sheet.ActiveSheetAlwaysOnTop = !MapModule.IsMainSheetActive;
            UpdateLabelStyles();
        }

        private void IsVisibleProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<MapSheetSettings, MapSheetSettingsView, bool?> e)
		{
			if (!(ActiveSheet == null))
			{
				// Vetoes only hiding the active sheet. Showing a sheet is never vetoed, and
				// nothing is vetoed while no sheet is active.
				e.Handled = !e.ProposedValue.Value && ActiveSheet.SheetId == ((MapCategorySheetView)e.EntityView.ParentView).SheetId;
				e.CancelValue = e.Handled;
			}
		}

		/// <summary>
		/// Hiding a sheet only changes engine visibility; its geometries stay loaded.
		/// </summary>
		private void IsVisibleProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MapSheetSettings, MapSheetSettingsView, bool?> e)
		{
			if (!e.CurrentValue.HasValue)
			{
				return;
			}
			// When a vegetation index sheet is shown, the event is tracked, the first
			// EssentialSoil business sheet is switched to bullet display, and a warning is
			// reported through CheckBusinessResult.
			if (e.CurrentValue.Value && ((MapCategorySheetView)e.EntityView.ParentView).LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.VegetationIndex)
			{
				Trace.TrackEvent("SentinelTile", null);
				MapCategorySheetView mapCategorySheetView = GetBusinessSheets().FirstOrDefault((MapCategorySheetView item) => item.SheetBusinessKindKind == SheetBusinessKindKind.EssentialSoil);
				if (mapCategorySheetView != null)
				{
					mapCategorySheetView.MapSheetSettings.BeginEdit();
					mapCategorySheetView.MapSheetSettings.AspectDisplayKind = AspectDisplayKind.Bullets;
					mapCategorySheetView.MapSheetSettings.EndEdit();
				}
				BusinessResult businessResult = new BusinessResult();
				businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, Lanlavik.ApplicationResources.Instance.GetString("Core.Map.UIMapForm.SheetManagerForm.NdviWarning"));
				CheckBusinessResult(businessResult);
			}
			MapCategorySheetView mapCategorySheetView2 = (MapCategorySheetView)e.EntityView.ParentView;
			// A sheet is loaded lazily the first time it is shown, unless it is virtual.
			if (e.CurrentValue.Value && !mapCategorySheetView2.IsLoaded && !mapCategorySheetView2.IsVirtualSheet.Value)
			{
				LoadSheets(new List<Guid> { mapCategorySheetView2.SheetId });
			}
			MapEngine.ToolManager.Sheet.SetVisible(mapCategorySheetView2.SheetId, e.CurrentValue.Value);
		}

		private void OpacityProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MapSheetSettings, MapSheetSettingsView, double?> e)
		{
			double? currentValue = e.CurrentValue;
			if (currentValue.HasValue)
			{
				ToolSheet sheet = MapEngine.ToolManager.Sheet;
				Guid sheetId = ((MapCategorySheetView)e.EntityView.ParentView).SheetId;
				// The opacity fraction becomes a byte alpha, e.g. 0.5 × 255 = 127.5, which
				// truncates to 127, and 1.0 gives 255.
				sheet.SetOpacity(sheetId, (byte)(currentValue.Value * 255.0));
			}
		}

		private void DisplayActiveSheet()
		{
			IsDisplayOnlyActiveSheet = !IsDisplayOnlyActiveSheet;
		}

		/// <summary>
		/// Example: A is active and visible, B is visible, C is hidden. Switching on records [A,B]
		/// and hides B; switching off shows A and B, and C stays hidden. With no active sheet,
		/// switching on hides nothing and records an empty list. Switching off before the mode was
		/// ever on does nothing.
		/// </summary>
		private void IsDisplayOnlyActiveSheetChanged()
		{
			if (base.CurrentItem == null)
			{
				return;
			}
			if (_isDisplayOnlyActiveSheet)
			{
				_visibleSheetIds = new List<Guid>();
				foreach (MapCategoryView mapCategory in base.CurrentItem.MapCategories)
				{
					foreach (MapCategorySheetView mapCategorySheet in mapCategory.MapCategorySheets)
					{
						if (mapCategorySheet.MapSheetSettings.IsVisible.Value && ActiveSheet != null && mapCategorySheet != ActiveSheet)
						{
							_visibleSheetIds.Add(mapCategorySheet.SheetId);
							mapCategorySheet.MapSheetSettings.BeginEdit();
							mapCategorySheet.MapSheetSettings.IsVisible = false;
							mapCategorySheet.MapSheetSettings.EndEdit();
						}
						else if (mapCategorySheet == ActiveSheet)
						{
							_visibleSheetIds.Add(mapCategorySheet.SheetId);
						}
					}
				}
			}
			else
			{
				if (_visibleSheetIds == null)
				{
					return;
				}
				foreach (Guid sheetId in _visibleSheetIds)
				{
					// Every category is searched for each recorded id, so the first matching entry
					// in each category is shown again.
					foreach (MapCategoryView mapCategory2 in base.CurrentItem.MapCategories)
					{
						MapCategorySheetView mapCategorySheetView = mapCategory2.MapCategorySheets.FirstOrDefault((MapCategorySheetView item) => item.SheetId == sheetId);
						if (mapCategorySheetView != null)
						{
							mapCategorySheetView.MapSheetSettings.BeginEdit();
							mapCategorySheetView.MapSheetSettings.IsVisible = true;
							mapCategorySheetView.MapSheetSettings.EndEdit();
						}
					}
				}
			}
		}

		private void DisplayConfigMap()
		{
			// Saves before opening the dialog. Only OK triggers the full rebuild; any other result
			// leaves the engine and the tree untouched.
			Manager.SaveExecutedDefault(this);
			using (ConfigMapForm configMapForm = new ConfigMapForm((int)MapKind))
			{
				if (configMapForm.ShowDialog() == Lanlavik.Windows.DialogResult.OK)
				{
					UnloadSheets(MapEngine.Content.Map.Sheets.Select((SheetRef item) => item.Id).ToList());
					ActiveSheet = null;
					LoadData(MapKind);
					InitializeMap();
				}
			}
		}

		/// <summary>
		/// Requires a prior LoadData because _mapLoader is used. Visible non-virtual sheets are
		/// loaded before the default active sheet is chosen, and visibility is applied only
		/// afterwards, when their engine sheets hold geometries.
		/// </summary>
		public void InitializeMap()
		{
			if (base.CurrentEntity == null)
			{
				return;
			}
			_mapLoader.Load();
			// The query is deferred, so the second loop below evaluates it again and sees
			// visibility as it stands after InitializeDefaultActiveSheet.
			IEnumerable<MapCategorySheetView> source = from item in base.CurrentItem.MapCategories.SelectMany((MapCategoryView item) => item.MapCategorySheets)
													   where !item.IsVirtualSheet.Value && item.MapSheetSettings.IsVisible.Value
													   select item;
			foreach (MapCategorySheetView item3 in source)
			{
				LoadSheet(item3);
				item3.IsLoaded = true;
			}
			InitializeDefaultActiveSheet();
			foreach (MapCategorySheetView item4 in source)
			{
				SetVisibility(item4.SheetId);
			}
			UpdateLabelStyles();
		}

		private void UpdateLabelStyles()
		{
			// Label aspects are sent for every sheet in the tree, whether loaded or not.
			MapEngine.UpdateLabelStyles(base.CurrentItem.MapCategories.SelectMany((MapCategoryView item) => item.MapCategorySheets).Select((MapCategorySheetView item) => new KeyValuePair<Guid, LabelAspect>(item.SheetId, item.MapSheetSettings.LabelAspect.Entity)));
		}

		private void InitCache()
		{
			// Loads, at very light level, only the sheet categories used by the current map, then
			// refreshes the map module's business-kind cache. LoadData calls this once
			// CurrentEntity is set.
			LookupSheetCategoryDataProvider lookupSheetCategoryDataProvider = base.InstanceFor(LookupSheetCategoryDataProvider.Description);
			LookupSheetCategoryFilter lookupSheetCategoryFilter = new LookupSheetCategoryFilter();
			lookupSheetCategoryFilter.LoadingLevel = LoadingLevel.VeryLight;
			lookupSheetCategoryFilter.IdsToLoad = new HashSet<Guid>(base.CurrentItem.MapCategories.Select((MapCategoryView category) => category.SheetCategoryId));
			lookupSheetCategoryDataProvider.InitEntities(lookupSheetCategoryFilter, out var _);
			MapModule.InstanceFor(ObjectBusinessKindDataProvider.Description).UpdateCache();
		}

		/// <summary>
		/// Acts only when nothing is active. It picks the first sheet in tree order whose lookup
		/// entity resolves and whose business kind maps to this MapKind. Otherwise it takes the
		/// first sheet of the first category, and stays null if that category is empty, even when
		/// later categories have sheets.
		/// </summary>
		private void InitializeDefaultActiveSheet()
		{
			if (!(ActiveSheet != null))
			{
				foreach (MapCategoryView mapCategory in base.CurrentItem.MapCategories)
				{
					foreach (MapCategorySheetView mapCategorySheet in mapCategory.MapCategorySheets)
					{
						Guid sheetId = mapCategorySheet.SheetId;
						Lanlavik.PV.Common.Map.Config.Sheet.LookupSheet entity = InstanceFor(LookupSheetDataProvider.Description).GetEntity(sheetId);
						if (entity != null && UIMapHelper.GetMapKind(entity.SheetBusinessKind.SheetBusinessKindKind) == MapKind)
						{
							ActiveSheet = mapCategorySheet;
							return;
						}
					}
				}
				if (base.CurrentItem.MapCategories.Count > 0 && base.CurrentItem.MapCategories[0].MapCategorySheets.Count > 0)
				{
					ActiveSheet = base.CurrentItem.MapCategories[0].MapCategorySheets.First();
				}
			}
		}

		/// <summary>
		/// The first sheet with a matching id and a resolvable lookup entity becomes active; with
		/// no match the active sheet is unchanged.
		/// </summary>
		public void SetActiveSheet(Guid newActiveSheetId)
		{
			foreach (MapCategoryView mapCategory in base.CurrentItem.MapCategories)
			{
				foreach (MapCategorySheetView mapCategorySheet in mapCategory.MapCategorySheets)
				{
					Guid sheetId = mapCategorySheet.SheetId;
					if (InstanceFor(LookupSheetDataProvider.Description).GetEntity(sheetId) != null && sheetId == newActiveSheetId)
					{
						ActiveSheet = mapCategorySheet;
						return;
					}
				}
			}
		}

		/// <summary>
		/// The loader is created once with the engine and data providers; later calls only change
		/// its kind and reset it.
		/// </summary>
		public void LoadData(MapKind mapKind)
		{
			if (_mapLoader == null)
			{
				_mapLoader = new InputMapLoader(MapEngine);
				_mapLoader.ObjectBusinessKinds = ObjectBusinessKindDataProvider.Content;
				_mapLoader.LookupSheetDataProvider = LookupSheetDataProvider;
				_mapLoader.AspectDataProvider = AspectDataProvider;
				_mapLoader.ImageDataProvider = ImageDataProvider;
			}
			_mapLoader.MapKind = mapKind;
			_mapLoader.Reset();
			// The unbraced if guards the whole foreach. A filter is added only for ids not yet in
			// the dictionary, so for an id repeated across categories the first entry wins.
			if (_mapLoader.Map != null)
			foreach (MapCategory mapCategory in _mapLoader.Map.MapCategories)
			{
				foreach (MapCategorySheet mapCategorySheet in mapCategory.MapCategorySheets)
				{
					if (!_mapLoader.DicSheetFilter.ContainsKey(mapCategorySheet.SheetId))
					{
						_mapLoader.DicSheetFilter.Add(mapCategorySheet.SheetId, GetBusinessFilter(mapCategorySheet.SheetId, mapCategorySheet.SheetBusinessKindKind, mapCategorySheet.RightLinkLevel, mapCategorySheet.UserDataSourceFormat));
					}
				}
			}
			// CurrentEntity and the caches change only after this call returns.
			ThrowBusinessResult(_mapLoader.BusinessResult);
			if (_mapLoader.Map != null)
			{
				base.CurrentEntity = _mapLoader.Map;
				InitCache();
			}
		}

		/// <summary>
		/// First match in tree order, or null.
		/// </summary>
		public MapCategorySheetView GetMapCategorySheetView(Guid sheetId)
		{
			return base.CurrentItem.MapCategories.SelectMany((MapCategoryView cat) => cat.MapCategorySheets).FirstOrDefault((MapCategorySheetView sheet) => sheet.SheetId == sheetId);
		}

		public IEnumerable<MapCategorySheetView> GetSheets()
		{
			return base.CurrentItem.MapCategories.SelectMany((MapCategoryView cat) => cat.MapCategorySheets);
		}

		/// <summary>
		/// Keeps sheets of eleven business kinds, in tree order; administrative limit and
		/// vegetation index kinds are not among them.
		/// </summary>
		public IEnumerable<MapCategorySheetView> GetBusinessSheets()
		{
			return GetSheets().Where((MapCategorySheetView sheet) => sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.EssentialSoil || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SoilOfExtrapolatedZone || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Analysis || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ManagementZones || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.RealProduction || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.FieldPicture || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.LimeCombination || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.UserDataSource || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.DynamicSimulator || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.NutrientStockModel || sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ZoneOfInterest);
		}

		public MapCategorySheetView FindSheet(SheetBusinessKindKind kind)
		{
			return GetSheets().FirstOrDefault((MapCategorySheetView item) => item.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == kind);
		}

		/// <summary>
		/// UnloadSheets and LoadSheets both skip these four kinds, so those two methods leave their
		/// engine sheets as they are.
		/// </summary>
		private static bool IsAdministrativeLimitSheet(SheetBusinessKindKind kind)
		{
			switch (kind)
			{
				case SheetBusinessKindKind.Farm:
				case SheetBusinessKindKind.Region:
				case SheetBusinessKindKind.Department:
				case SheetBusinessKindKind.County:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Acts only on ids that are also in the tree; other ids are ignored. It clears IsLoaded so
		/// a later show loads the sheet again.
		/// </summary>
		public void UnloadSheets(IEnumerable<Guid> sheetIds)
		{
			HashSet<Guid> ids = new HashSet<Guid>(sheetIds);
			foreach (MapCategorySheetView item in base.CurrentItem.MapCategories.SelectMany((MapCategoryView item) => item.MapCategorySheets))
			{
				if (ids.Contains(item.SheetId) && !IsAdministrativeLimitSheet(item.SheetBusinessKindKind))
				{
					MapEngine.UnloadSheet(item.SheetId);
					item.IsLoaded = false;
				}
			}
		}

		/// <summary>
		/// The filter is refreshed for every requested non-administrative sheet. Loading happens
		/// only for non-virtual sheets that are visible or whose kind matches the module's map
		/// kind, and IsLoaded is not checked first, so an already loaded sheet is loaded again.
		/// </summary>
		public void LoadSheets(IEnumerable<Guid> sheetIds)
		{
			SheetBusinessKindKind activeSheetKind = UIMapHelper.GetSheetBusinessKindKind(MapModule.MapKind);
			HashSet<Guid> ids = new HashSet<Guid>(sheetIds);
			foreach (MapCategorySheetView item in base.CurrentItem.MapCategories.SelectMany((MapCategoryView item) => item.MapCategorySheets))
			{
				if (ids.Contains(item.SheetId) && !IsAdministrativeLimitSheet(item.SheetBusinessKindKind))
				{
					_mapLoader.DicSheetFilter[item.SheetId] = GetBusinessFilter(item.SheetId, item.SheetBusinessKindKind, item.RightLinkLevel, item.UserDataSourceFormat);
					if (!item.IsVirtualSheet.Value && (activeSheetKind == item.SheetBusinessKindKind || item.MapSheetSettings.IsVisible.Value))
					{
						LoadSheet(item);
						SetVisibility(item.SheetId);
						item.IsLoaded = true;
					}
				}
			}
		}

		/// <summary>
		/// A sheet counts only when it is both zoomable and visible.
		/// </summary>
		internal HashSet<Guid> GetZoomableSheets()
		{
			HashSet<Guid> hashSet = new HashSet<Guid>();
			foreach (MapCategoryView mapCategory in base.CurrentItem.MapCategories)
			{
				foreach (MapCategorySheetView mapCategorySheet in mapCategory.MapCategorySheets)
				{
					if (mapCategorySheet.IsZoomable.Value && mapCategorySheet.MapSheetSettings.IsVisible.Value)
					{
						hashSet.Add(mapCategorySheet.SheetId);
					}
				}
			}
			return hashSet;
		}

		private void LoadSheet(MapCategorySheetView sheet)
		{
            // A sheet without a stored filter is loaded with a null filter.
            _mapLoader.DicSheetFilter.TryGetValue(sheet.SheetId, out FilterBase value);
            MapObjectsLoader mapObjectsLoader = MapObjectsLoaderFactory.CreateMapObjectsLoader(sheet.UpdatingEntity, ObjectBusinessKindDataProvider.Content);
			mapObjectsLoader.Filter = value;
			mapObjectsLoader.Load();
			// Only for the sheet matching the module's map kind are the module's objects missing
			// from the filtered result appended; ids already in the result are passed to avoid
			// duplicates.
			if (UIMapHelper.GetSheetBusinessKindKind(MapModule.MapKind) == sheet.SheetBusinessKindKind)
			{
				HashSet<Guid> alreadyLoaded = new HashSet<Guid>(mapObjectsLoader.MapObjectsResult.Select((PVMapObject item) => item.Id));
				mapObjectsLoader.MapObjectsResult.AddRange(LoadMissingMapObjects(MapModule, sheet, alreadyLoaded));
			}
			mapObjectsLoader.Sort();
			MapEngine.LoadGeometries(sheet.SheetId, AspectDataProvider, ImageDataProvider, mapObjectsLoader.MapObjectsResult);
		}


		/// <summary>
		/// Called only from ActiveSheet_Changed after its null check, so ActiveSheet is set here.
		/// It adds to the engine those current sub-module objects that the active sheet lacks.
		/// </summary>
		private List<PVMapObject> LoadMissingMapObjectsCurrrentModule()
		{
			global::Lanlavik.PV.Core.Map.UIMapForm.IMapModule currentModule = MapModule.CurrentModule;
			MapCategorySheetView activeSheet = ActiveSheet;
			List<PVMapObject> list = LoadMissingMapObjects(currentModule, activeSheet, new HashSet<Guid>());
			MapEngine.LoadGeometries(activeSheet.SheetId, AspectDataProvider, ImageDataProvider, list);
			return list;
		}

		/// <summary>
		/// Returns an empty list when there is no module, when the sheet's type is not MapObject,
		/// or when no id is missing. An id is missing if it is non-empty, not in alreadyLoaded and
		/// absent from the engine sheet.
		/// </summary>
		private List<PVMapObject> LoadMissingMapObjects(IMapModule module, MapCategorySheetView sheet, HashSet<Guid> alreadyLoaded)
		{
			if (module == null)
			{
				return new List<PVMapObject>();
			}
			if (sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.MapObject)
			{
				return new List<PVMapObject>();
			}
			SheetRef icSheet = MapEngine.Content.Map.Sheets.Get(sheet.SheetId);
			List<Guid> ids = (from id in module.CurrentIMapObjectViews.Select((IMapObjectView item) => item.MapObjectId)
							  where id != Guid.Empty
							  where !alreadyLoaded.Contains(id)
							  where icSheet.Get(id) == null
							  select id).ToList();
			if (ids.Count == 0)
			{
				return new List<PVMapObject>();
			}
			MapObjectsLoader mapObjectsLoader = MapObjectsLoaderFactory.CreateMapObjectsLoader(sheet.Entity, ObjectBusinessKindDataProvider.Content);
			_mapLoader.DicSheetFilter.TryGetValue(sheet.SheetId, out FilterBase value);
			// An empty filter of the same type as the stored one is built, carrying only the
			// missing ids, with no default settings and RespectThreshold turned off.
			value = value.CreateEmpty();
			value.DefaultFilterSettings = null;
			value.MapFilter = new MapFilter();
			value.MapFilter.MapObjectIds = ids;
			value.RespectThreshold = false;
			mapObjectsLoader.Filter = value;
			mapObjectsLoader.Load();
			mapObjectsLoader.Sort();
			return mapObjectsLoader.MapObjectsResult;
		}

		/// <summary>
		/// Applies visibility to every geometry currently in the engine sheet.
		/// </summary>
		private void SetVisibility(Guid sheetId)
		{
			SheetRef icSheet = MapEngine.Content.Map.Sheets.Get(sheetId);
			SetVisibility(sheetId, icSheet.Select((GeometryRef item) => item.Id));
		}

		private void SetVisibility(Guid sheetId, IEnumerable<Guid> mapObjectIds)
		{
			// The main module is used if the sheet is its lookup sheet; otherwise the current
			// sub-module if that sheet is its own; otherwise none.
			IMapModule mapModule = ((MapModule.LookupModuleSheet?.Id == sheetId) ? MapModule : ((MapModule.CurrentModule?.LookupModuleSheet?.Id == sheetId) ? MapModule.CurrentModule : null));
			SheetRef sheetRef = MapEngine.Content.Map.Sheets.Get(sheetId);
			if (mapModule == null)
			{
				foreach (Guid item in mapObjectIds)
				{
					// Without a module, every listed object is shown.
					sheetRef.Get(item).Visible = true;
				}
				return;
			}
			foreach (IMapObjectView iMapObjectView in mapModule.GetIMapObjectViews(mapObjectIds))
			{
				// With a module, each object that has a view takes IsVisibleInMaster; ids with no
				// view keep their current visibility.
				sheetRef.Get(iMapObjectView.MapObjectId).Visible = iMapObjectView.IsVisibleInMaster;
			}
		}

		private FilterBase GetBusinessFilter(Guid sheetId, SheetBusinessKindKind sheetBusinessKindKind, RightLinkLevel rightLinkLevel, DataSourceFormat? dataSourceFormat)
		{
			FilterBase businessFilterForMapLoading = MapModule.GetBusinessFilterForMapLoading(sheetId, sheetBusinessKindKind, rightLinkLevel, dataSourceFormat);
			// For EssentialSoil, the filter is a PlotFilter restricted to complete crop cycles.
			if (sheetBusinessKindKind == SheetBusinessKindKind.EssentialSoil)
			{
				((PlotFilter)businessFilterForMapLoading).CropCycleComplete = true;
			}
			return businessFilterForMapLoading;
		}
	}
}
