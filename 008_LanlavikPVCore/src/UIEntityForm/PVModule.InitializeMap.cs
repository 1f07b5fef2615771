/*
 * Persists and restores the entity form's layout for each display mode, and connects the module to
 * its map engine. On load, the saved format is fetched and every detail-control state is kept
 * aside by mode. Only the current mode's state stays in the format, under the container name, and
 * the sidebar and map-position states are cached. On save this is reversed: the detail state gets
 * its mode name back, and the live pan, angles and zoom are written. The other modes' states are
 * re-attached, and the format is stored only if it differs from what was loaded. InitializeMap
 * wires the engine and applies map and attraction settings. InitializeMapPosition later restores
 * the saved view or zooms to fit, and it enables saving of a new position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.UIEntityForm
{
	/// <summary>Basic implementation for all module with a grid.</summary>
	/// <typeparam name="TEntity">The type of the entity.</typeparam>
	/// <typeparam name="TEntityView">The type of the entity view.</typeparam>
	public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule,
			IMapModule, IDistanceProvider, ISurfaceProvider
		where TEntity : class
		where TEntityView : ViewBase<TEntity>
	{
        /// <summary>
        /// Runs only when the sender is a UIEntityForm and the incoming state has at least one
        /// element; otherwise the caller's state is left as it is.
        /// </summary>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
		{
		    if (!(sender is UIEntityForm) || e.MainFormatState.FormatStates.Count == 0)
		    {
		        return;
		    }

            // Recreated on every qualifying load, even if LoadFormat returns null, so states from
            // an earlier load never leak into the next save.
            DetailFormatStateByMode = new Dictionary<string, DisplayDataControlFormatState>();

			BusinessResult result;
		    FormatFilter formatFilter = new FormatFilter() { PVContextLevel = PVContextManager.CurrentSettingMode, IdForm = e.MainFormatState.IdForm };
            var loadedFormat = ServiceProviderHelper<IFormatService>.Instance.LoadFormat(formatFilter, out result);
            // Stays empty when the loaded format has no UIFormFormatState. In that case every
            // detail state whose name is not empty is removed in the second pass.
            string currentMode = string.Empty;

            if (loadedFormat != null)
            {
                // The first pass finds the active display mode, because the second pass needs it
                // to decide which detail state stays.
                for (int i = 0; i < loadedFormat.FormatStates.Count; i++)
                {
                    if (loadedFormat.FormatStates[i] is UIFormFormatState)
                    {
                        currentMode = (loadedFormat.FormatStates[i] as UIFormFormatState).CurrentDisplayDataMode;
                        break;
                    }
                }

                // The second pass records every detail state by name. Dictionary.Add throws when
                // two detail states share a name.
                for (int i = 0; i < loadedFormat.FormatStates.Count; i++)
                {
                    if (loadedFormat.FormatStates[i] is DisplayDataControlFormatState)
                    {
                        DetailFormatStateByMode.Add(loadedFormat.FormatStates[i].Name, loadedFormat.FormatStates[i] as DisplayDataControlFormatState);
                        if (loadedFormat.FormatStates[i].Name != currentMode)
                        {
                            loadedFormat.FormatStates.RemoveAt(i);
                            // Steps back so the element that shifted into slot i is not skipped.
                            // For example, with [Grid(mode "A"), Grid(mode "B"), Other] and
                            // current mode "B", "A" is removed at i=0, i becomes -1 and then 0,
                            // and "B" is examined next.
                            i--;
                        }
                        else
                        {
                            // The kept state takes the container's name so it binds to the form's
                            // container control; Manager_SaveFormatState renames it back to the
                            // current mode.
                            loadedFormat.FormatStates[i].Name = "ContainerEntityForm";
                        }
                    }
                }
            }


			// result comes from the LoadFormat call above, so it is checked whether or not a
			// format was returned.
			if (!result.HasViolations())
			{
				if (loadedFormat != null)
				{
					// Drops a null element before the list is handed to the caller and searched by
					// name below.
					loadedFormat.FormatStates.Remove(null);

                    // Replacing the event's state makes the caller apply the loaded layout instead
                    // of its default.
                    e.MainFormatState = loadedFormat;
				
                    // Kept as the baseline that NeedSaveFormat compares against at save time.
                    _loadedFormatState = loadedFormat;

                    // Each lookup yields null when no element has that name or when the element is
                    // not a SidebarControlFormatState.
                    _mapSidebarControlFormatState = loadedFormat.FormatStates.FirstOrDefault(item => item.Name == "xMapSidebarControl") as SidebarControlFormatState;
                    _textSidebarControlFormatState = loadedFormat.FormatStates.FirstOrDefault(item => item.Name == "xTextSidebarControl") as SidebarControlFormatState;
                    _mapPositioningControlFormatState = loadedFormat.FormatStates.FirstOrDefault(item => item is MapPositioningControlFormatState) as MapPositioningControlFormatState;
                
				    // Saving is enabled only after a load without violations that returned a
				    // format, so a form whose layout failed to load never overwrites the stored
				    // one.
				    _canSaveFormatState = true;
				}
			}
			else
			{
				//Application is not in a valid state therefore we must leave the application.
				ThrowBusinessResult(result);
			}
		}

        /// <summary>
        /// Mirrors Manager_LoadFormatState: it undoes the load-time renaming, adds the current map
        /// view, and stores the result only when it changed.
        /// </summary>
        private void Manager_SaveFormatState(object sender, FormatStateEventArgs e)
        {
            if (!(sender is UIEntityForm) || e.MainFormatState.FormatStates.Count == 0)
            {
                return;
            }

            // Both the load outcome and the module's SaveFormatState switch must allow saving.
            if (!_canSaveFormatState || !SaveFormatState)
		    {
		        return;
		    }

            string currentMode = string.Empty;
            string name = string.Empty;
            // currentMode and name both stay empty if the state has no UIFormFormatState.
            GetCurrentModeAndFormatName(e, ref currentMode, ref name);

            foreach (FormatStateElementBase item in e.MainFormatState.FormatStates)
            {
                // Reverses the "ContainerEntityForm" rename from loading so the stored state is
                // keyed by its display mode again.
                if (item is DisplayDataControlFormatState)
                {
                    (item as DisplayDataControlFormatState).Name = currentMode;
                }

                // The live view from the tool manager overwrites the saved position, but only
                // while a map engine exists.
                if (item is MapPositioningControlFormatState && PVMapEngine != null)
                {
                    (item as MapPositioningControlFormatState).X = ToolManager.Pan.Position.X;
                    (item as MapPositioningControlFormatState).Y = ToolManager.Pan.Position.Y;
                    (item as MapPositioningControlFormatState).AngleX = ToolManager.AngleChange.AngleX;
                    (item as MapPositioningControlFormatState).AngleZ = ToolManager.AngleChange.AngleZ;
                    (item as MapPositioningControlFormatState).Scale = ToolManager.Zoom.Scale;
                }
                // A missing group list is replaced by an empty one before the state is compared
                // and saved.
                if (item is ExtendedDataGridFormatState)
                {
                    ExtendedDataGridFormatState extendedDataGridFormatState = item as ExtendedDataGridFormatState;
                    
                    if (extendedDataGridFormatState.GroupDescriptions == null)
                    {
                        extendedDataGridFormatState.GroupDescriptions = new List<string>();
                    }
                }
            }

            // A positioning state is created only when none exists and InitializeMapPosition has
            // already run, so a view that was never positioned is not persisted.
            if (!e.MainFormatState.FormatStates.Any(item => item is MapPositioningControlFormatState) && PVMapEngine != null && _mapPositionInitalized)
            {
                var formatState = new MapPositioningControlFormatState();
                formatState.Name = name;
                formatState.X = ToolManager.Pan.Position.X;
                formatState.Y = ToolManager.Pan.Position.Y;
                formatState.AngleX = ToolManager.AngleChange.AngleX;
                formatState.AngleZ = ToolManager.AngleChange.AngleZ;
                formatState.Scale = ToolManager.Zoom.Scale;
                
                e.MainFormatState.FormatStates.Add(formatState);
            }

            // Restores the other modes' detail states that loading stripped out. They are added to
            // both formats so that counts and contents still match in NeedSaveFormat. For example,
            // loaded modes "Grid" and "Card" with current "Card" put "Grid" back on each side.
            foreach (var detailFormatState in DetailFormatStateByMode.Keys)
            {
                if (detailFormatState != currentMode)
                {
                    e.MainFormatState.FormatStates.Add(DetailFormatStateByMode[detailFormatState]);
                    _loadedFormatState.FormatStates.Add(DetailFormatStateByMode[detailFormatState]);
                }
            }


            // Skips the service call when nothing differs from what was loaded.
            if (NeedSaveFormat(_loadedFormatState, e.MainFormatState))
            {
                // Characteristic columns are removed only after the comparison, so they take part
                // in deciding whether to save but are not stored.
                CharacteristicColumnHelper.RemoveCharacteristicColumns(e.MainFormatState);

                BusinessResult result;
                ServiceProviderHelper<IFormatService>.Instance.SaveFormat(PVContextManager.CurrentSettingMode, e.MainFormatState, Guid.Empty, out result);

                if (result.HasViolations())
                {
                    ThrowBusinessResult(result);
                }
            }
        }

        /// <summary>
        /// Reads the first UIFormFormatState. If there is none, both ref arguments keep the values
        /// the caller passed in.
        /// </summary>
        private static void GetCurrentModeAndFormatName(FormatStateEventArgs e, ref string currentMode, ref string name)
        {
            for (int i = 0; i < e.MainFormatState.FormatStates.Count; i++)
            {
                if (e.MainFormatState.FormatStates[i] is UIFormFormatState)
                {
                    currentMode = (e.MainFormatState.FormatStates[i] as UIFormFormatState).CurrentDisplayDataMode;
                    name = (e.MainFormatState.FormatStates[i] as UIFormFormatState).Name;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true when there is no baseline, and otherwise when the deep comparison finds a
        /// difference.
        /// </summary>
        private static bool NeedSaveFormat(MainFormatState openFormat, MainFormatState closeFormat)
        {
            bool needSaveFormat = true;

            if (openFormat != null)
            {
                // Deep copies let the renaming below happen without touching the live states or
                // the cached baseline.
                var newOpenFormat = CloneableManager.DeepCopy<MainFormatState>(openFormat);
                var newCloseFormat = CloneableManager.DeepCopy<MainFormatState>(closeFormat);
                // When the counts are equal, both lists are sorted by type name and then by name,
                // and each pair at the same position gets the same indexed name. This cancels name
                // differences between paired elements. For example, a pair "x" and "x" both become
                // "x0" at index 0.
                if (newOpenFormat.FormatStates.Count == newCloseFormat.FormatStates.Count)
                {
                    var newOpenFormatSortedElements = newOpenFormat.FormatStates.OrderBy(item => item.GetType().Name).ThenBy(item => item.Name).ToList();
                    var newCloseFormatSortedElements = newCloseFormat.FormatStates.OrderBy(item => item.GetType().Name).ThenBy(item => item.Name).ToList();

                    for (int i = 0; i < newOpenFormatSortedElements.Count; i++)
                    {
                        newOpenFormatSortedElements[i].Name = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}", newOpenFormatSortedElements[i].Name, i);
                        newCloseFormatSortedElements[i].Name = newOpenFormatSortedElements[i].Name;
                    }
                }

                // CompareFormatStates reports equality, so its negation means a save is needed.
                needSaveFormat = !UIFormatStateManager.CompareFormatStates(newOpenFormat, newCloseFormat);
            }

            return needSaveFormat;
        }

        /// <summary>Initializes the map.</summary>
        /// <param name="mapEngine">The map UI control.</param>
        public virtual void InitializeMap(PVMapEngine mapEngine)
        {
            // The engine, the sheet module's engine and the event subscriptions are set up only on
            // the first call. Later calls reload data without adding duplicate handlers.
            if (_mapEngine == null)
            {
                SetMapEngine(mapEngine);
                _sheetModule.MapEngine = mapEngine;
                InitializeMapEvent();
            }

            // The order matters: sheet data for this MapKind is loaded before the lookup caches,
            // the sheet module's map setup, the settings and the selection are initialized.
            _clientContext = CurrentServiceProvider.ClientContext;
            _sheetModule.LoadData(this.MapKind);
            InitializeLookupThemeCache();
            InitializeLookupObjectKindCache();
            _sheetModule.InitializeMap();
            InitializeMapSettings();
            InitializeAttractionSettings();
            
            InitSelection();
            
            // Asks WPF to re-query CanExecute on all commands, since their availability can depend
            // on the newly initialized map.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            RefreshLegend();
        }

        /// <summary>
        /// Each -= before += keeps exactly one subscription when InitializeMap runs more than once.
        /// </summary>
        private void InitializeMapSettings()
		{
			this.InstanceFor<UINotifier<InputMapSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.InputMapSettingsNotifierDescription).Notified -= MapModule_MapSettingsNotified;
			this.InstanceFor<UINotifier<InputMapSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.InputMapSettingsNotifierDescription).Notified += MapModule_MapSettingsNotified;
                    
			PVMapEngine.UpdateSettings(MapSettings.MapUserSettings);
			
			// The user settings store visibility as integers, and any nonzero value means visible.
			this.CompassVisible = this.MapSettings.MapUserSettings.IsCompassVisible != 0 ? true : false;
			this.ZoomBarVisible = this.MapSettings.MapUserSettings.IsZoomBarVisible != 0 ? true : false;

			// The default map SRS is resolved from the domain's spatial reference system id
			// through the lookup provider.
			this.ToolManager.General.DefaultMapSrs = this.InstanceFor<LookupSrsDataProvider>().GetLookupSrs(this.MapSettings.MapDomainSettings.SpatialRefSystemId).SrsId;
        }

        /// <summary>Gets lookup SRS.</summary>
        public LookupSrs LookupSrs
        {
            get
            {
                // Resolved anew on every read, so it follows the current domain settings.
                return this.InstanceFor<LookupSrsDataProvider>().GetLookupSrs(this.MapSettings.MapDomainSettings.SpatialRefSystemId);
            }
        }

        private void InitializeAttractionSettings()
		{
            // AttractWhereKind maps to flags: Point sets points only, Segment sets segments only,
            // PointAndSegment sets both, and any other value clears both.
            var settings = SettingsManager.GetSettings<AttractionSettings>();

			this.InstanceFor<UINotifier<InputAttractionSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.InputAttractionSettingsNotifierDescription).Notified -= MapModule_AttractionSettingsNotified;
			this.InstanceFor<UINotifier<InputAttractionSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.InputAttractionSettingsNotifierDescription).Notified += MapModule_AttractionSettingsNotified;

            this.ToolManager.Attraction.AttractionSize = settings.AttractionSize;
            this.ToolManager.Attraction.AttractOnPoints = settings.AttractWhereKind == AttractWhereKind.Point || settings.AttractWhereKind == AttractWhereKind.PointAndSegment ? true : false;
            this.ToolManager.Attraction.AttractOnSegments = settings.AttractWhereKind == AttractWhereKind.Segment || settings.AttractWhereKind == AttractWhereKind.PointAndSegment ? true : false;
            // Any sheet kind other than the three listed falls back to attracting on the data
            // store.
            switch (settings.AttractSheetKind)
            {
                case AttractSheetKind.OnSheetIrrigation:
                    ToolManager.Attraction.Target = ToolAttraction.Targets.OnSheetIrrigation;
                    break;
                case AttractSheetKind.OnSheetPlanning:
                    ToolManager.Attraction.Target = ToolAttraction.Targets.OnSheetPlanning;
                    break;
                case AttractSheetKind.OnSheetPlot:
                    ToolManager.Attraction.Target = ToolAttraction.Targets.OnSheetPlot;
                    break;
                default:
                    ToolManager.Attraction.Target = ToolAttraction.Targets.OnDataStore;
                    break;
            }
		}

		/// <summary>Occurs when [update map settings].</summary>
		public event System.EventHandler<InputMapSettingsNotifierEventArgs> UpdateMapSettings;

		/// <summary>Called when [update map settings].</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Lanlavik.PV.Core.Settings.InputMapSettingsNotifierEventArgs"/> instance containing the event data.</param>
		protected void OnUpdateMapSettings(object sender, InputMapSettingsNotifierEventArgs e)
		{
			if (this.UpdateMapSettings != null)
			{
				this.UpdateMapSettings(sender, e);
			}
		}

		/// <summary>Occurs when [update attraction settings].</summary>
		public event System.EventHandler<InputAttractionSettingsNotifierEventArgs> UpdateAttractionSettings;

		/// <summary>Called when [update attraction settings].</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Lanlavik.PV.Core.Settings.InputAttractionSettingsNotifierEventArgs"/> instance containing the event data.</param>
		protected void OnUpdateAttractionSettings(object sender, InputAttractionSettingsNotifierEventArgs e)
		{
			if (this.UpdateAttractionSettings != null)
			{
				this.UpdateAttractionSettings(sender, e);
			}
		}

		/// <summary>
		/// Applies pushed attraction settings with the same mapping as
		/// InitializeAttractionSettings. It writes each tool property only when the value differs,
		/// then re-raises the change to this module's own listeners.
		/// </summary>
		private void MapModule_AttractionSettingsNotified(object sender, InputAttractionSettingsNotifierEventArgs e)
		{
			if (e.Settings.AttractionSize != this.ToolManager.Attraction.AttractionSize)
			{
				this.ToolManager.Attraction.AttractionSize = e.Settings.AttractionSize;
			}
			if (this.ToolManager.Attraction.AttractOnPoints != (e.Settings.AttractWhereKind == AttractWhereKind.Point || e.Settings.AttractWhereKind == AttractWhereKind.PointAndSegment ? true : false))
			{
				this.ToolManager.Attraction.AttractOnPoints = e.Settings.AttractWhereKind == AttractWhereKind.Point || e.Settings.AttractWhereKind == AttractWhereKind.PointAndSegment ? true : false;
			}
			if (this.ToolManager.Attraction.AttractOnSegments != (e.Settings.AttractWhereKind == AttractWhereKind.Segment || e.Settings.AttractWhereKind == AttractWhereKind.PointAndSegment ? true : false))
			{
				this.ToolManager.Attraction.AttractOnSegments = e.Settings.AttractWhereKind == AttractWhereKind.Segment || e.Settings.AttractWhereKind == AttractWhereKind.PointAndSegment ? true : false;
			}

			switch (e.Settings.AttractSheetKind)
			{
				case AttractSheetKind.OnSheetIrrigation:
					if (this.ToolManager.Attraction.Target != ToolAttraction.Targets.OnSheetIrrigation)
					{
						this.ToolManager.Attraction.Target = ToolAttraction.Targets.OnSheetIrrigation;
					}
					break;
				case AttractSheetKind.OnSheetPlanning:
					if (this.ToolManager.Attraction.Target != ToolAttraction.Targets.OnSheetPlanning)
					{
						this.ToolManager.Attraction.Target = ToolAttraction.Targets.OnSheetPlanning;
					}
					break;
                case AttractSheetKind.OnSheetPlot:
                    if (this.ToolManager.Attraction.Target != ToolAttraction.Targets.OnSheetPlot)
                    {
                        this.ToolManager.Attraction.Target = ToolAttraction.Targets.OnSheetPlot;
                    }
				    break;
                default:
					if (this.ToolManager.Attraction.Target != ToolAttraction.Targets.OnDataStore)
					{
						this.ToolManager.Attraction.Target = ToolAttraction.Targets.OnDataStore;
					}
					break;
			}

			this.OnUpdateAttractionSettings(this, e);
		}

		/// <summary>
		/// The engine is updated on every notification. Compass and zoom bar are written only on
		/// change, and a changed SRS also triggers RefreshMap.
		/// </summary>
		private void MapModule_MapSettingsNotified(object sender, InputMapSettingsNotifierEventArgs e)
		{
			this.PVMapEngine.UpdateSettings(e.Settings.MapUserSettings);

			//Compass visible
			if (this.CompassVisible != (e.Settings.MapUserSettings.IsCompassVisible != 0 ? true : false))
			{
				this.CompassVisible = e.Settings.MapUserSettings.IsCompassVisible != 0 ? true : false;
			}

			//Zoom bar visible
			if (this.ZoomBarVisible != (e.Settings.MapUserSettings.IsZoomBarVisible != 0 ? true : false))
			{
				this.ZoomBarVisible = e.Settings.MapUserSettings.IsZoomBarVisible != 0 ? true : false;
			}

			//SRS
			LookupSrs lookupSrs = this.InstanceFor<LookupSrsDataProvider>().GetLookupSrs(e.Settings.MapDomainSettings.SpatialRefSystemId);
			// The map is redrawn only when the resolved SRS id actually changes, which avoids a
			// refresh for unrelated settings edits.
			if (this.ToolManager.General.DefaultMapSrs != lookupSrs.SrsId)
			{
				this.ToolManager.General.DefaultMapSrs = lookupSrs.SrsId;			
                RefreshMap();	
			}
			
			// Listeners receive this module as the sender, not the notifier.
			this.OnUpdateMapSettings(this, e);
		}

		/// <summary>Initializes the position of the map.</summary>
		public void InitializeMapPosition(bool repositioning)
		{
			// Without a tool manager there is nothing to position, and the initialized flag stays
			// false, which keeps Manager_SaveFormatState from creating a positioning state.
			if (this.ToolManager == null)
			{
				return;
			}

            // The saved view is reused only when repositioning is requested and the saved scale is
            // positive; a zero scale counts as no saved position.
            if (repositioning && _mapPositioningControlFormatState != null && _mapPositioningControlFormatState.Scale > 0)
            {
                this.ToolManager.Zoom.Scale = _mapPositioningControlFormatState.Scale;
                // Saved angles are truncated to integers when restored.
                this.ToolManager.AngleChange.AngleX = (int)_mapPositioningControlFormatState.AngleX;
                this.ToolManager.AngleChange.AngleZ = (int)_mapPositioningControlFormatState.AngleZ;
                this.ToolManager.Pan.Position = new Lanlavik.IC.Common.Point2d(_mapPositioningControlFormatState.X, _mapPositioningControlFormatState.Y);
            }
            else
            {
                // The first fallback fits the active sheet when it is not virtual, not raster, and
                // has loaded geometry.
                if (LookupActiveSheet.SheetBusinessKind.IsVirtualSheet == BooleanKind.False &&
                    !UIMapHelper.IsRasterSheet(ActiveSheetBusinessKind.SheetBusinessKindKind) &&
                    this.ToolManager.IO.GetIdGeometriesLoaded(this.ActiveSheetId).Any())
                {
                    this.ToolManager.Zoom.ZoomToFitSheets(new [] { ActiveSheetId });
                }
                else if (HasZoomableSheetsGeometry())
                {
                    // Coercion to the active sheet's scale is switched off while fitting several
                    // sheets and switched back on afterwards.
                    ToolManager.Zoom.CoerceActiveSheetScale = false;
                    this.ToolManager.Zoom.ZoomToFitSheets(_sheetModule.GetZoomableSheets());
                    ToolManager.Zoom.CoerceActiveSheetScale = true;
                }
                else
                {
                    BusinessResult result;

                    // Farm ids are preferred; the farm group ids are used only when the current
                    // filter has no farm ids.
                    var shape = DefaultFilterModule.CurrentEntity.FarmIds.Any() ? ServiceProviderHelper<IMapService>.Instance.GetBoundingFromFarmIds(DefaultFilterModule.CurrentEntity.FarmIds, out result) : ServiceProviderHelper<IMapService>.Instance.GetBoundingFromFarmGroupIds(DefaultFilterModule.CurrentEntity.FarmGroupIds, out result);

                    ToolManager.Zoom.CoerceActiveSheetScale = false;
                    this.ToolManager.Zoom.ZoomToFit(shape);
                    ToolManager.Zoom.CoerceActiveSheetScale = true;
                }

                // The zoom-to-fit fallbacks never go below scale 2000; for example, a fit that
                // yields 500 is raised to 2000. A restored saved scale is not clamped.
                if (this.ToolManager.Zoom.Scale < 2000)
                {
                    this.ToolManager.Zoom.Scale = 2000;
                }
            }
            // Set on both branches, including a restored position. Manager_SaveFormatState needs
            // it before it adds a new positioning state.
            _mapPositionInitalized = true;
		}

		/// <summary>
		/// Returns true at the first zoomable sheet with loaded geometry, and false when there are
		/// no zoomable sheets at all.
		/// </summary>
		private bool HasZoomableSheetsGeometry()
		{
			foreach (Guid idSheet in _sheetModule.GetZoomableSheets())
			{
				if (this.ToolManager.IO.GetIdGeometriesLoaded(idSheet).Any())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Called only on the first InitializeMap, since these += subscriptions have no matching -=
		/// here.
		/// </summary>
		private void InitializeMapEvent()
		{
			this.ToolManager.Select.SelectionChanged += SelectManager_SelectionChanged;
			this.ToolManager.Select.Click += SelectManager_Click;

			// Created
			foreach (Tool tool in this.ToolManager.Tools)
			{
				// Every tool of the tool manager reports creations and modifications to the same
				// two handlers.
				tool.Created += MapObjectManager_Created;
				tool.Modified += MapObjectManager_Modified;
			}

			// ActiveSheetIdChanged
			this.ToolManager.Sheet.PropertyChanged += ToolSheet_PropertyChanged;

			this.InitializeSecondaryMapEvent();

			//Aspects
			this.AspectDataProvider.AspectsModified += AspectDataProvider_AspectsModified;
		}

		private void ToolSheet_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a change of ActiveSheetId is forwarded; all other sheet property changes are
			// ignored.
			if (e.PropertyName == "ActiveSheetId")
			{
				this.OnActiveSheetChanged();
			}
		}

		private void InitializeSecondaryMapEvent()
		{
			// Ties the list's current-item, delete and collection events to the map, along with
			// the IsSelected changes of entity views.
			CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;
			CurrentItemsProperty.DeleteItems += CurrentItemsProperty_DeleteItems;

			base.CurrentItems.CollectionChanged += CurrentItems_CollectionChanged;
			EntityViewBase<TEntity>.IsSelectedProperty.Changed += IsSelectedProperty_Changed;
		}
	}
}
