/*
 * Runs map-based entry of SIE records on a sheet: it loads the sheet's records with their lookups,
 * fills defaults and lookup filters while the user edits, and saves additions, changes and
 * deletions through the SIE service. LoadData has to run first. It loads the business filter once,
 * fetches the records for the current sheet, warms the islet, SIE kind and IAE kind lookup caches,
 * and works out each record's plan length from its geometry. While the user edits, event handlers
 * wired in the constructor set lookup parameters and new-item defaults from the current item and
 * the default filter. On save, the handler deletes first, then adds, then updates, and stops at
 * the first violation. After a successful save it refreshes map aspects, labels and the legend,
 * which ComputeLegend builds per theme.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.Representation.Legend.SIE;
using Lanlavik.PV.Core.Map.SIE.InputSIE;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Core.List;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Map.SIE
{
	/// <summary>
	/// Représente l'unité de traitement de la saisie des SIE.
	/// </summary>
    
    public class InputSIEModule : PVModule<Common.Map.SIE.SIE, SIEView>
	{

		#region Object Management
		/// <summary>
		/// Object description with instance scope, so each module instance is described separately
		/// and not shared.
		/// </summary>
		internal static readonly ObjectDescription<InputSIEModule> Description = new ObjectDescription<InputSIEModule>(ObjectScope.Instance);

		#endregion

		#region Events

        /// <summary>
        /// Registers the view command that shows the IAE information dialog and binds it to the
        /// static handler below.
        /// </summary>
        public static readonly ViewCommandProperty<InputSIEModule> GetIAEInformationCommandProperty = new ViewCommandProperty<InputSIEModule>("GetIAEInformationCommand",
            GetIAEInformationCommandProperty_Executed);

        public ViewCommand GetIAEInformationCommand
        {
            get { return GetValue<ViewCommand>(GetIAEInformationCommandProperty); }
        }
        
        /// <summary>
        /// Builds the message from a resource string and adds a second paragraph only for one
        /// specific IAE kind of the current item.
        /// </summary>
        private static void GetIAEInformationCommandProperty_Executed(object sender, ViewCommandExecutedEventArgs<InputSIEModule> e)
        {
            string informationMessage = ApplicationResources.Instance.GetString("Core.Map.SIE.Message.IAEInformation");

            if(e.EntityView.CurrentItems.CurrentItem != null)
            {                
                // IAEKindId is nullable, so GetValueOrDefault turns a missing kind into 0 and
                // skips the extra text; the hedge text is added only when the kind id is exactly
                // 11.
                if(e.EntityView.CurrentItems.CurrentItem.IAEKindId.GetValueOrDefault() == 11) //HAIE
                {
                    informationMessage += "\n\n";
                    informationMessage += ApplicationResources.Instance.GetString("Core.Map.SIE.Message.IAEHedgeInformation");
                }
            }
            // The dialog is always shown, even when there is no current item, in which case it
            // holds only the base message.
            DialogBox.ShowMessage(informationMessage, MessageBoxButton.OK);
        }

        /// <summary>
        /// Registers the command that shows the fixed OnSTA information message; it does not depend
        /// on the current item.
        /// </summary>
        public static readonly ViewCommandProperty<InputSIEModule> GetOnSTAInformationCommandProperty = new ViewCommandProperty<InputSIEModule>("GetOnSTAInformationCommand",
            GetOnSTAInformationCommandProperty_Executed);

        public ViewCommand GetOnSTAInformationCommand
        {
            get { return GetValue<ViewCommand>(GetOnSTAInformationCommandProperty); }
        }

        private static void GetOnSTAInformationCommandProperty_Executed(object sender, ViewCommandExecutedEventArgs<InputSIEModule> e)
        {
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Map.SIE.Message.OnSTAInformation"), MessageBoxButton.OK);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the SIE filter.
        /// </summary>
        /// <value>The SIE filter.</value>
        public SIEFilter SIEFilter
        {
            // Reads the filter through the business filter module cast to SIEBusinessFilterModule,
            // so the filter state lives in that module and not in this class.
            get { return (this.BusinessFilterModule as SIEBusinessFilterModule).CurrentEntity; }
            set { (this.BusinessFilterModule as SIEBusinessFilterModule).CurrentEntity = value; }
        }

        /// <summary>
        /// Hands the SIE filter to the base class as the active business filter.
        /// </summary>
        public override FilterBase GetBusinessFilter()
        {
            return SIEFilter;
        }

        /// <summary>
        /// Type des droits pour ces SIE
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FarmId")]
        public RightType IsletRightType
        {
            get
            {
                // A right type of None on function "24" overrides everything else, so the islet
                // right is None whatever the current item holds.
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "24"))
                    return RightType.None;
                // ReadWrite only when the current SIE has a farm; with no current item or an empty
                // FarmId the islets are read-only.
                if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.FarmId.IsNullOrEmpty())
                    return RightType.ReadWrite;
                else // si pas d'exploitation alloué à la SIE, droit RO sur les ilots
                    return RightType.Read;
            }
        }

        /// <summary>
        /// Cache for the surface unit; it is filled on first use and never reset afterwards.
        /// </summary>
        private LookupUnit _surfaceLookupUnit;
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                // The lookup is retried on each access while UnitSettings is null, and the getter
                // returns null until it succeeds.
                if (this._surfaceLookupUnit == null && this.UnitSettings != null)
                {
                    // Parses the IAE member's string value as an invariant integer, compares it
                    // with each PlotKindId and takes the first matching unit id; First throws when
                    // no entry matches.
                    var surfaceUnitId = this.UnitSettings.PlotKindSurfaceUnitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId == Convert.ToInt32(((PlotKindSurfaceUnitType)PlotKindSurfaceUnitType.IAE).StringValueOf(), CultureInfo.InvariantCulture))
                                                        .Select(plotKindUnit => plotKindUnit.UnitId).First();
                    // Turns the unit id into a full LookupUnit through the application-level unit
                    // data provider.
                    this._surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(surfaceUnitId);
                }
                return this._surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Reads the symbol through SurfaceLookupUnit, so the first read can trigger the lazy unit
        /// lookup above.
        /// </summary>
        public string SurfaceUnitSymbol
        {
            get { return SurfaceLookupUnit.Symbol; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the module to per-item save with a stable validation scope.
        /// </summary>
        public InputSIEModule()
            : base(new UIModuleOption[] {UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable})
		{
			// Saves run through Manager_SaveExecuted, which replaces the default persistence with
			// calls to the SIE service.
			this.Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(this.Manager_SaveExecuted);
            // The delete confirmation text comes from SIEDeleteManager, and each deletion
            // refreshes the legend.
            CurrentItemsProperty.DeleteRequestMessage += new EventHandler<Windows.Data.PropertyDescription.DeleteRequestMessageEventArgs<SIEView>>(this.CurrentItemsProperty_DeleteRequestMessage);
            CurrentItemsProperty.DeleteItems+=new EventHandler<Windows.Data.PropertyDescription.DeleteItemsEventArgs<SIEView>>(this.CurrentItemsProperty_DeleteItems); 
            // New SIE entities get their defaults from SIEViewInstance_SetDefaultValues, which
            // matches the SIE kind to the object business kind being added.
            SIEView.SIEViewInstance.SetDefaultValues += new EventHandler<Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Common.Map.SIE.SIE, SIEView>>(this.SIEViewInstance_SetDefaultValues);
            // The islet, farm and IAE kind lookups each call an overload of
            // InputSIEModule_Initialize; the event argument type decides which overload runs.
            LookupIsletModule.LookupEvents[SIEView.IsletIdProperty].Initialize += new EventHandler<Windows.Lookups.InitializeLookupModuleEventArgs<LookupIsletQuery>>(this.InputSIEModule_Initialize);
            LookupFarmModule.LookupEvents[SIEView.FarmIdProperty].Initialize += new EventHandler<Windows.Lookups.InitializeLookupModuleEventArgs<LookupFarmFilter>>(this.InputSIEModule_Initialize);
            LookupIAEKindModule.LookupEvents[SIEView.IAEKindIdProperty].Initialize += new EventHandler<Windows.Lookups.InitializeLookupModuleEventArgs<LookupIAEKindFilter>>(this.InputSIEModule_Initialize);
		}


        
        /// <summary>
        /// Rebuilds the legend after deletion so totals and entries no longer count the removed
        /// SIEs.
        /// </summary>
        private void CurrentItemsProperty_DeleteItems(object sender, Windows.Data.PropertyDescription.DeleteItemsEventArgs<SIEView> e)
        {
            this.RefreshLegend();
        }

        /// <summary>
        /// Farm lookup setup: a typed search text loads at Normal level with that text, otherwise
        /// the lookup loads at Initializing level.
        /// </summary>
        private void InputSIEModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Normal;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            } 
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Initializing;
            }
            // Limits the loaded farms to the default filter's farm ids, or to an empty set when
            // there are none.
            if(DefaultFilter.FarmIds.Any())
                e.Params.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
            else
                e.Params.IdsToLoad = new HashSet<Guid>();
        }

        /// <summary>
        /// Islet lookup setup: uses the filter's harvest year, limits to the current SIE's farm
        /// when it has one, and never lets the user add islets from here.
        /// </summary>
        private void InputSIEModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupIsletQuery> e)
        {
            e.Params.HarvestYearId = SIEFilter.DefaultFilterSettings.HarvestYearId;
            if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.FarmId.IsNullOrEmpty())
            {
                // Yield wraps the single FarmId so the query gets a one-item farm list.
                e.Params.FarmIds = CurrentItems.CurrentItem.FarmId.Yield().ToList();
            }
            e.Params.CanUserAddIslet = false;
            // When the user types, a single character is enough to start a Normal-level search.
            if(e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Normal;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterValueMinLength = (short)1;
            }
            else
            {
                // With no search text, loads only the selected element, the current SIE's islet,
                // if it has one.
                e.Params.LoadingLevel = LoadingLevel.ElementSelected;
                if (this.CurrentItems.CurrentItem != null)
                {
                    if(this.CurrentItems.CurrentItem.IsletId.HasValue)
                    {
                        e.Params.SelectedKeys = new HashSet<Guid>{ this.CurrentItems.CurrentItem.IsletId.Value };
                    }
                }
            }
        }

        /// <summary>
        /// IAE kind lookup setup: shows only visible kinds of the SIE sheet and preselects the
        /// current kind when it is set.
        /// </summary>
        private void InputSIEModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupIAEKindFilter> e)
        {

            e.Params.SIEKindSheet = SIEKindSheet.SIE;
            e.Params.ShowVisible = true;
            e.Params.ShowHidden = false;

            if (this.CurrentItems?.CurrentItem?.IAEKindId is not null)
                e.Params.SelectedKeys = new HashSet<int>{ this.CurrentItems.CurrentItem.IAEKindId.Value };
            // Typed search text wins: it sets Normal loading with the criteria and returns before
            // the trigger-based branches.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Normal;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                return;
            }
            // For a new item created by the user, the current entity's SIE kind decides the
            // allowed object kind; if that kind is not found, ObjectKind is left unset.
            if(e.CurrentTrigger == InitializeTrigger.NewItemCreationByUser)
            {
                e.Params.LoadingLevel = LoadingLevel.ElementSelected;
                LookupSIEKind lookupSIEKind = InstanceFor<LookupSIEKindDataProvider>(LookupSIEKindDataProvider.Description)
                    .GetEntity(this.CurrentItems.CurrentItem.Entity.SIEKindId);

                if(lookupSIEKind is not null)
                {
                    e.Params.ObjectKind = lookupSIEKind.ObjectKind;
                }
            }
            else
            {
                // In other cases the lookup loads only the current IAE kind at Initializing level,
                // so an existing value can be displayed.
                if (this.CurrentItems?.CurrentItem?.IAEKindId is not null)
                {
                    e.Params.LoadingLevel = LoadingLevel.Initializing;
                    e.Params.IdsToLoad = new HashSet<int> { this.CurrentItems.CurrentItem.IAEKindId.Value };
                }
            }
        }


        /// <summary>
        /// Gère l'initialisation des valeurs par défaut.
        /// </summary>
        private void SIEViewInstance_SetDefaultValues(object sender, Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Common.Map.SIE.SIE, SIEView> e)
        {
            // Loads the SIE kinds of the SIE sheet at ElementSelected level and picks the first
            // one tied to the object business kind being added.
            LookupSIEKindDataProvider provider = InstanceFor<LookupSIEKindDataProvider>(LookupSIEKindDataProvider.Description);
            var lookupFilter = new LookupSIEKindFilter();
            lookupFilter.LoadingLevel = LoadingLevel.ElementSelected;
            lookupFilter.SIEKindSheet = SIEKindSheet.SIE;
            var sieKind = provider.GetEntities(lookupFilter).Value.FirstOrDefault(sK => sK.ObjectBusinessKindId == CurrentObjectBusinessKindToAdd.Id);
            // If no kind matches, the new entity is left without the rule-based defaults.
            if (sieKind != null)
            {
                SIERule.InitializeDefaultValues(e.NewEntity, DefaultFilter, sieKind);
            }

        }

        /// <summary>
        /// The false argument is passed on to GetDeleteRequestMessage for the items the user asked
        /// to delete.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, Windows.Data.PropertyDescription.DeleteRequestMessageEventArgs<SIEView> e)
        {
            e.Message = new SIEDeleteManager(e.DeleteItems).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Pairs each added SIE with its map object, stamps both with the sheet's business kind,
        /// and returns an empty list when nothing was added.
        /// </summary>
        private List<SIEMapObject> GetAdded()
        {
            if (this.AddedEntities.Count == 0)
                return new List<SIEMapObject>();

            // Affectation du sheetId aux objets graphiques
            Dictionary<Guid, PVMapObject> mapObjects = this.GetAddedMapObjects().ToDictionary(item => item.Id);

            // Every added map object is placed on the current sheet before it is sent to the
            // service.
            foreach (PVMapObject mapObject in mapObjects.Values)
            {
                mapObject.SheetId = this.MapCategorySheetView.SheetId;
            }

            // Finds the sheet's business kind whose object kind equals the kind being added; every
            // added SIE and map object gets this kind's id.
            ObjectBusinessKind objectBusinessKind = this.MapCategorySheetView.LookupSheet.SheetBusinessKind.ObjectBusinessKinds.Find(item => item.ObjectKind == this.CurrentObjectBusinessKindToAdd.ObjectKind);

            // The dictionary indexer throws if an added SIE's MapObjectId has no matching added
            // map object.
            List<SIEMapObject> sIEMapObjects = this.AddedEntities.Select(item => new SIEMapObject { Sie = item, MapObject = mapObjects[item.MapObjectId] })
                                                                                   .ToList();

            foreach (SIEMapObject item in sIEMapObjects)
            {
                item.Sie.ObjectBusinessKindId = objectBusinessKind.Id;
                item.MapObject.ObjectBusinessKindId = objectBusinessKind.Id;
            }

            return sIEMapObjects;
        }

        /// <summary>
        /// Same pairing for modified SIEs, but it neither assigns a business kind nor throws on a
        /// missing map object.
        /// </summary>
        private List<SIEMapObject> GetModified()
        {
            if (this.ModifiedEntities.Count == 0)
                return new List<SIEMapObject>();

            // Affectation du sheetId aux objets graphiques
            Dictionary<Guid, PVMapObject> mapObjects = this.GetModifiedMapObjects().ToDictionary(item => item.Id);

            // Modified map objects are also moved to the current sheet id before the update.
            foreach (PVMapObject mapObject in mapObjects.Values)
            {
                mapObject.SheetId = this.MapCategorySheetView.SheetId;
            }

            // The list is presized to the number of modified entities, one pair per SIE.
            var sieMapObjects = new List<SIEMapObject>(this.ModifiedEntities.Count);
	            foreach (Common.Map.SIE.SIE sie in this.ModifiedEntities)
	            {
	                var sieMapObject = new SIEMapObject();
	                sieMapObject.Sie = sie;
                    PVMapObject tmp;
	                // TryGetValue leaves tmp null when the SIE's map object was not modified, so
	                // the SIE is sent with a null MapObject, for example after an attribute-only
	                // edit.
	                mapObjects.TryGetValue(sie.MapObjectId, out tmp);
	                sieMapObject.MapObject = tmp;
                    sieMapObjects.Add(sieMapObject);
	            }

            return sieMapObjects;
        }

        /// <summary>
        /// Effectue les méthodes de sauvegardes.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // One BusinessResult collects violations from every step so they are checked and shown
            // once at the end.
            var bR = new BusinessResult();
            var sieBusinessFilterNotifierEventArgs = new SIEBusinessFilterNotifierEventArgs();
            // While the move tool is active, only the moved geometries are saved and the add,
            // delete and update steps are skipped.
            if (this.MoveTool != null)
            {
                SaveMoveGeometries(bR);
            } 
            else 
            {
                // Pour "forcer" l'utilisation des services et de leur methode Add/Delete.
                if (this.DeletedEntities.Count > 0)
                {
                    // Deletes go through SIEDeleteManager, built on this module, so the service's
                    // delete path is used.
                    var deleteManager = new SIEDeleteManager(this);
                    bR.Merge(deleteManager.TryDeleteEntities());
                }

                // Adds run only when the delete step produced no violations; each later step is
                // skipped once any violation is merged.
                if (!bR.HasViolations() && this.AddedEntities.Any())
                {
                    // Records the current SIE's farm as the default farm before adding.
                    if (this.CurrentItems.CurrentItem != null)
                        DefaultFilterSettingsHelper.SetDefaultFarmId(DefaultFilter, CurrentItems.CurrentItem.FarmId);
                    bR.Merge(ServiceProviderHelper<IInputSIEService>.Instance.Add(GetAdded()));
                }

                // Updates run last and only if neither delete nor add failed.
                if (!bR.HasViolations() && this.ModifiedEntities.Any())
                {
                    bR.Merge(ServiceProviderHelper<IInputSIEService>.Instance.Update(GetModified()));
                }

            }
	           
            // CheckBusinessResult decides the save outcome reported back to the manager.
            e.Success = this.CheckBusinessResult(bR);
            
            // Listeners of the SIE business filter are notified only after a successful save.
            if (e.Success)
            {
                //Notification de Business Filter
                this.InstanceFor<UINotifier<SIEBusinessFilterNotifierEventArgs>>(Parcels.ParcelsBusinessFilterNotifierDescriptions.SieBusinessFilterNotifierDescription).Notify(sieBusinessFilterNotifierEventArgs);
            }
            // Map aspects and labels are refreshed for both added and modified map object ids, and
            // the legend is rebuilt.
            if (bR.IsSuccess)
            {
                var mapObjectIds = this.AddedEntities.Select(item => item.MapObjectId).Concat(this.ModifiedEntities.Select(item => item.MapObjectId)).ToList();
                RefreshMapAspects(mapObjectIds);
                RefreshLabels(mapObjectIds);
                this.RefreshLegend();
            }


        }

        /// <summary>
        /// Makes LoadData load the business filter only once per module instance.
        /// </summary>
        private bool _isFilterLoaded;
        /// <summary>
        /// Loads the SIE records of the current sheet; the business filter is loaded the first time
        /// only.
        /// </summary>
        public void LoadData()
        {
            if (!this._isFilterLoaded)
            {
                BusinessFilterModule.LoadFilter();
                this._isFilterLoaded = true;
            }

            // The filter is tied to the current sheet before each load, so switching sheets
            // reloads the right records.
            SIEFilter.SheetId = MapCategorySheetView.LookupSheet.Id;
            BusinessResult<SIECollection> bR = ServiceProviderHelper<IInputSIEService>.Instance.Load(SIEFilter);

            // Lookups and plan lengths are prepared before the entities are loaded, and the
            // entities are loaded only if both the load and the lookup warm-up had no violations.
            if (!bR.HasViolations())
            {
                bR.Merge(InitializeLookups(bR.Value));
                InitializePlanLength(bR.Value);
                if (!bR.HasViolations())
                {
                    this.CurrentEntities.LoadFrom(bR.Value);
                }
            }
            // The surface format is reset on every load, and becomes empty when no unit settings
            // exist.
            if (UnitSettings != null)
                SurfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.IAE);
            else
                SurfaceFormat = "";

            // Violations are shown even when the load failed and no entities were loaded.
            this.CheckBusinessResult(bR);
        }

        /// <summary>
        /// Sets each SIE's plan length from the length of its geometry on the current sheet, for
        /// example 125.4 map units giving 125.4m.
        /// </summary>
        private void InitializePlanLength(SIECollection sIEs)
        {
            foreach (var sIE in (List<Common.Map.SIE.SIE>)sIEs)
            {
                // SIEs whose map object is not found keep their existing plan length.
                var mapObject = ToolManager.IO.GetGeometryRef(MapCategorySheetView.SheetId, sIE.MapObjectId);
                if (mapObject != null)
                {
                    sIE.PlanLength = (Decimal)mapObject.Geometry.Length();
                }
            }
        }

        /// <summary>
        /// Gathers the islet, farm and kind ids used by the loaded SIEs and preloads the matching
        /// lookup data in one batch.
        /// </summary>
        private BusinessResult InitializeLookups(SIECollection sIEs)
        {
            var islets = new HashSet<Guid>();
            var farms = new HashSet<Guid>();
            var sieKinds = new HashSet<int>();
            var iaeKinds = new HashSet<int>();

            // The collection is cast to a list of SIEs so it can be walked directly.
            foreach (Common.Map.SIE.SIE sIE in (List<Common.Map.SIE.SIE>)sIEs)
            {
                // A farm id is collected only for SIEs that also have an islet.
                if (sIE.IsletId.HasValue)
                {
                    islets.Add(sIE.IsletId.Value);
                    if(!sIE.FarmId.IsNullOrEmpty())
                        farms.Add(sIE.FarmId);
                }
                
                // Only positive SIE kind ids are collected.
                if (sIE.SIEKindId > 0)
                    sieKinds.Add(sIE.SIEKindId);
                
                if (sIE.IAEKindId.HasValue && sIE.IAEKindId>0)
                    iaeKinds.Add(sIE.IAEKindId.Value);
            }

            var manager = new LoadingListManager(this);
            // The islet lookup for the harvest year is always requested, even when the farm list
            // is empty.
            manager.GetEntities(new LookupIsletFilter
            {
                HarvestYearId = DefaultFilter.HarvestYearId,
                FarmIds = farms.ToList()
            });

            // SIE kinds are requested only when at least one SIE uses one.
            if (sieKinds.Any())
            {
                manager.GetEntities(new LookupSIEKindFilter
                {
                    IdsToLoad = sieKinds,
                    LoadingLevel = LoadingLevel.Initializing
                });
            }

            // IAE kinds are requested at ElementSelected level with no id restriction.
            manager.GetEntities(new LookupIAEKindFilter
            {
                LoadingLevel = LoadingLevel.ElementSelected
            });

			BusinessResult bR;
            // All queued requests load together, and their combined result is returned to
            // LoadData.
            manager.LoadEntities(this, out bR);
            return bR;
        }

        /// <summary>
        /// Sets up a new SIE drawn on the map: base setup first, then the islet under the geometry,
        /// then the business kind being added.
        /// </summary>
        public override void InitMapNewView(IMapObjectView view, GeoObject geoObject)
        {
            base.InitMapNewView(view, geoObject);
            SIEView newSIE = view as SIEView;
            InitIsletFromMapObject(geoObject, newSIE);
            newSIE.ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;
        }

        /// <summary>
        /// Asks the islet service which islet the drawn geometry belongs to and, if it finds one,
        /// puts the SIE into edit mode and assigns that islet.
        /// </summary>
        private void InitIsletFromMapObject(GeoObject geoObject, SIEView newSIE)
        {            
            var islet = MapToolHelper.GeoObjectToPVMapObject(geoObject);
            var isletFilter = new IsletFilter { DefaultFilterSettings = DefaultFilter, MapFilter = new MapFilter() };
			BusinessResult bR;
            // Violations from this lookup are collected in bR but do not stop the method; an empty
            // Guid simply means no islet was found.
            Guid isletId = ServiceProviderHelper<Lanlavik.PV.Core.Parcels.Islet.IInputIsletService>.Instance.GetIsletId(islet, isletFilter, out bR);

            if (isletId != Guid.Empty)
            {
                newSIE.BeginEdit();
                LookupIslet cachedIslet = GetLookupIslet(isletId);
                if (cachedIslet != null)
                {
                    // The farm is copied from the cached islet, and only when it differs, so an
                    // unchanged FarmId is not assigned again.
                    if (newSIE.FarmId != cachedIslet.FarmId)
                        newSIE.FarmId = cachedIslet.FarmId;
                }
                // FarmId is set before IsletId; the islet lookup initializer above filters by the
                // current SIE's FarmId.
                newSIE.IsletId = isletId;
            }
        }

        /// <summary>
        /// Fetches one islet through the lookup data provider and shows any violations before
        /// returning the value, which may be null.
        /// </summary>
        public LookupIslet GetLookupIslet(Guid isletId)
        {
            BusinessResult<LookupIslet> bR = InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).GetEntity(isletId);
            this.CheckBusinessResult(bR);
            return bR.Value;
        }

        /// <summary>
        /// Builds the legend for the current theme: object kind uses surface totals, the islet
        /// theme builds items per islet, and any other theme ends up with an empty legend.
        /// </summary>
        public override void ComputeLegend()
        {
            // Without a map engine there is nothing to draw, so the legend is left as it is.
            if (MapEngine == null)
                return;

            if (CurrentTheme.Theme == Common.Map.Theme.ObjectKind)
            {
                this.UpdateObjectKindLegend(true, Map.Representation.LegendTotalisationTypes.Surface);
            }
            else
            {
                BusinessResult bR;
                var themeRightType = RightType.Read;
                string themeValueHeader = string.Empty;
                // Stays empty for themes other than Islet, so UpdateLegend then gets no items and
                // an empty header.
                List<KeyValuePair<LegendMaker<SIEView>.Item, GeometryType>> itemGeometries = new List<KeyValuePair<LegendMaker<SIEView>.Item, GeometryType>>();
                if (CurrentTheme.Theme == Common.Map.Theme.Islet)
                {
                    var sieCollection = CurrentItems;
                    // Farm ids and islet ids come from the current SIEs; SIEs without an islet are
                    // left out.
                    var farmIds = CurrentItems.Select(sie => sie.FarmId).Distinct().ToList();
                    var islets = new Dictionary<Guid, LookupIslet>();
                    var isletIds = new HashSet<Guid>(CurrentItems.Where(s => s.IsletId.HasValue)
                                                                 .Select(sie => sie.IsletId.Value));
                    // The islet lookup is queried only when at least one SIE has an islet;
                    // otherwise the legend maker gets an empty dictionary.
                    if (isletIds.Count > 0)
                    {
                        var islet =
                            InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).GetEntities( 
                                new LookupIsletQuery
                                    {
                                        IdsToLoad = isletIds, 
                                        FarmIds = farmIds, 
                                        HarvestYearId = SIEFilter.DefaultFilterSettings.HarvestYearId
                                    }, 
                                out bR);
                        islets = islet.ToDictionary(item => item.Id);
                    }

                    // The legend maker groups SIEs by islet and returns each legend item with the
                    // geometry type it applies to, using the sheet's default aspect for the theme
                    // variable.
                    itemGeometries = new IsletSIELegendMaker()
                    {
                        DefaultAspectId = AspectDataProvider.GetDefaultAspect(this.MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                        Islets = islets,
                        Inputs = sieCollection
                    }.GetItemLegendsWithGeometryType();

					themeValueHeader = ApplicationResources.Instance.GetString("Core.Map.SIE.InputSIEForm.Islet");
                    // The theme aspect can be edited only when function "24" grants ReadWrite;
                    // otherwise it stays Read.
                    if (FunctionManager.Instance.GetFunction("24").RightType == RightType.ReadWrite)
                        themeRightType = RightType.ReadWrite;
                }


                // Loads every aspect the items refer to before AspectFromId reads them in the loop
                // below.
                LoadAspects(itemGeometries.Select(item => item.Key.AspectId));

                List<LegendItem> items = new List<LegendItem>();
                foreach (var item in itemGeometries)
                {
                    // One legend item is produced per geometry entry, carrying only the aspect
                    // part that matches its geometry type.
                    Aspect aspect = AspectDataProvider.AspectFromId(item.Key.AspectId, false);
                    // A line entry comes second (Order 2) and hides its theme value when a polygon
                    // with the same aspect exists; otherwise it comes first and is readable.
                    if (item.Value == GeometryType.Line)
                    {
                        var legendItem = new LegendItem
                        {
                            MapLegendItem = new MapLegendItem
                            {
                                AspectId = item.Key.AspectId,
                                Percentage = item.Key.Percentage,
                                Surface = item.Key.Surface,
                                ThemeValue = item.Key.Label
                            },
                            Aspect = new Aspect
                            {
                                Id = aspect.Id,
                                AspectLine = aspect.AspectLine
                            },
                            AspectRightType = themeRightType,
                            SurfaceFormat = this.SurfaceFormat
                        };
                        // For example, an aspect with both a polygon and a line entry gives the
                        // line Order 2 with ThemeValueRightType None.
                        if(itemGeometries.Any(it => it.Key.AspectId == aspect.Id && it.Value == GeometryType.Polygon))
                        {
                            legendItem.Order = 2;
                            legendItem.ThemeValueRightType = RightType.None;
                        }
                        else
                        {
                            legendItem.Order = 1;
                            legendItem.ThemeValueRightType = RightType.Read;
                        }
                        items.Add(legendItem);
                    }
                    // A point entry is ranked after any other geometry of the same aspect: Order 3
                    // if both a polygon and a line exist, 2 if one of them does, otherwise 1.
                    if (item.Value == GeometryType.Point)
                    {
                        var legendItem = new LegendItem
                        {
                            MapLegendItem = new MapLegendItem
                            {
                                AspectId = item.Key.AspectId,
                                Percentage = item.Key.Percentage,
                                Surface = item.Key.Surface,
                                ThemeValue = item.Key.Label
                            },
                            Aspect = new Aspect
                            {
                                Id = aspect.Id,
                                AspectPoint = aspect.AspectPoint
                            },
                            AspectRightType = themeRightType,
                            SurfaceFormat = this.SurfaceFormat
                        };
                        // For example, an aspect with a polygon, a line and a point gives the
                        // point Order 3 and the line Order 2, and only the polygon entry shows the
                        // theme value.
                        if (itemGeometries.Any(it => it.Key.AspectId == aspect.Id && it.Value == GeometryType.Polygon)
                            && itemGeometries.Any(it => it.Key.AspectId == aspect.Id && it.Value == GeometryType.Line))
                        {
                            legendItem.Order = 3;
                            legendItem.ThemeValueRightType = RightType.None;
                        }
                        else if(itemGeometries.Any(it => it.Key.AspectId == aspect.Id && it.Value == GeometryType.Polygon) ||
                                itemGeometries.Any(it => it.Key.AspectId == aspect.Id && it.Value == GeometryType.Line))
                        {
                            legendItem.Order = 2;
                            legendItem.ThemeValueRightType = RightType.None;
                        }
                        else
                        {
                            legendItem.Order = 1;
                            legendItem.ThemeValueRightType = RightType.Read;
                        }
                        items.Add(legendItem);
                    }

                    // Polygon entries keep the default Order and theme value right; only the
                    // surface aspect is copied.
                    if (item.Value == GeometryType.Polygon)
                    {
                        var legendItem = new LegendItem
                        {
                            MapLegendItem = new MapLegendItem
                            {
                                AspectId = item.Key.AspectId,
                                Percentage = item.Key.Percentage,
                                Surface = item.Key.Surface,
                                ThemeValue = item.Key.Label
                            },
                            Aspect = new Aspect
                            {
                                Id = aspect.Id,
                                AspectSurface = aspect.AspectSurface
                            },
                            AspectRightType = themeRightType,
                            SurfaceFormat = this.SurfaceFormat
                        };
                        items.Add(legendItem);
                    }
                }
                // Replaces the legend with the built items under the theme header.
                UpdateLegend(items, themeValueHeader, true);
            }
        }

        /// <summary>
        /// Resource key for the window title when adding a SIE.
        /// </summary>
        public override string TitleAddId
        {
            get { return "Core.Map.SIE.InputSIEForm.NewSIETitle"; }
        }

        /// <summary>
        /// Resource key for the window title when editing a SIE.
        /// </summary>
        public override string TitleModificationId
        {
            get { return "Core.Map.SIE.InputSIEForm.SIE"; }
        }
        #endregion
    }
}
