/*
 * Handles input and editing of printing zones on a map sheet. LoadData fetches the active sheet's
 * zones through the input printing zone service and resolves their farm lookups. The constructor
 * subscribes handlers for save, delete confirmation, delete interception, default values of new
 * zones and farm lookup initialization. Map tool calls go to a CreatePrintingZoneModule while one
 * is assigned, and to the base module otherwise; IsPrintingZoneCreating is the shared switch. On
 * save, added and modified zones are paired with their map objects and sent to the service, then
 * aspects, labels and legend are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    using PrintingZone = Lanlavik.PV.Common.Map.PrintingZone.PrintingZone;

    public class InputPrintingZoneModule : PVModule<PrintingZone, PrintingZoneView>
    {
        internal static readonly ObjectDescription<InputPrintingZoneModule> Description = new ObjectDescription<InputPrintingZoneModule>(Lanlavik.ComponentModel.ObjectScope.Application);

        /// <summary>
        /// Binds the command to the static handlers below, which forward to this instance's
        /// CanExecuteTool and ExecuteTool with MapToolKind.CreatePrintingZone.
        /// </summary>
        public static readonly ViewCommandProperty<InputPrintingZoneModule> CreatePrintingZoneCommandProperty = new ViewCommandProperty<InputPrintingZoneModule>("CreatePrintingZoneCommand", CreatePrintingZoneCommandProperty_Execute, CreatePrintingZoneCommandProperty_CanExecute);

        /// <summary>
        /// Created lazily by the Filter getter; it also backs DefaultFilter and GetBusinessFilter.
        /// </summary>
        private PrintingZoneFilter _filter;

        /// <summary>
        /// Cache for SurfaceLookupUnit; stays null until UnitSettings is available.
        /// </summary>
        private LookupUnit _surfaceLookupUnit;

        /// <summary>
        /// Assigned by ExecuteTool and reset to null by ValidateTool and by a confirmed CancelTool;
        /// non-null means a zone is being drawn.
        /// </summary>
        public CreatePrintingZoneModule CreatePrintingZoneModule { get; private set; }

        public bool IsPrintingZoneCreating
        {
            get { return CreatePrintingZoneModule != null; }
        }

        /// <summary>
        /// Lazy creation means DefaultFilter and GetBusinessFilter share one filter instance from
        /// the first access on.
        /// </summary>
        public PrintingZoneFilter Filter
        {
            get
            {
                if (_filter == null)
                {
                    _filter = new PrintingZoneFilter();
                }

                return _filter;
            }
        }

        public override DefaultFilterSettings DefaultFilter
        {
            get { return Filter.DefaultFilterSettings; }
            set { Filter.DefaultFilterSettings = value; }
        }

        public override Common.BusinessFilter.FilterBase GetBusinessFilter()
        {
            return Filter;
        }

        public override string TitleAddId
        {
            get { return "Core.Map.PrintingZone.InputPrintingZoneForm.NewPrintingZoneTitle"; }
        }

        public override string TitleModificationId
        {
            get { return "Core.Map.PrintingZone.InputPrintingZoneForm.PrintingZoneTitle"; }
        }

        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                // Recomputed on each access while UnitSettings is null; after the first successful
                // lookup the cached unit is returned.
                if (_surfaceLookupUnit == null
                    && UnitSettings != null)
                {
                    // The surface plot kind id is the enum's string value parsed as an integer
                    // with the invariant culture; First throws InvalidOperationException when no
                    // configured unit has that plot kind.
                    Guid unitId =
                        UnitSettings.PlotKindSurfaceUnitCollection.Where(
                            plotKindUnit =>
                            plotKindUnit.PlotKindId ==
                            Convert.ToInt32(PlotKindSurfaceUnitType.Surface.StringValueOf(), CultureInfo.InvariantCulture))
                            .Select(plotKindUnit => plotKindUnit.UnitId).First();

                    _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }

                return _surfaceLookupUnit;
            }
        }

        public override string SurfaceFormat
        {
            get { return GetValue(SurfaceFormatProperty); }
            set { SetValue(SurfaceFormatProperty, value); }
        }

        public ViewCommand CreatePrintingZoneCommand
        {
            get { return GetValue(CreatePrintingZoneCommandProperty); }
        }

        private static void CreatePrintingZoneCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPrintingZoneModule> e)
        {
            // With this class's CanExecuteTool override, the creation tool reports true.
            e.CanExecute = e.EntityView.CanExecuteTool(MapToolKind.CreatePrintingZone);
        }

        private static void CreatePrintingZoneCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPrintingZoneModule> e)
        {
            e.EntityView.ExecuteTool(MapToolKind.CreatePrintingZone, null);
        }

        /// <summary>
        /// Claims the creation tool for this module; every other tool is decided by the base.
        /// </summary>
        public override bool CanExecuteTool(MapToolKind tool)
        {
            if (tool == MapToolKind.CreatePrintingZone)
            {
                return true;
            }

            return base.CanExecuteTool(tool);
        }

        public override void ExecuteTool(MapToolKind tool, object param)
        {
            if (tool == MapToolKind.CreatePrintingZone)
            {
                // Assigned before the map object view is added, so IsPrintingZoneCreating is
                // already true during AddIMapObjectView.
                CreatePrintingZoneModule = new CreatePrintingZoneModule(this);

                // The new map object is added with the sheet's object business kind flagged as
                // default.
                var defaultObjectBusinessKind = ActiveSheetBusinessKind.ObjectBusinessKinds.Find(o => o.IsDefault);

                // Start runs only when the map object view was added.
                if (AddIMapObjectView(false, defaultObjectBusinessKind))
                {
                    CreatePrintingZoneModule.Start();
                }
            }
            else
            {
                base.ExecuteTool(tool, param);
            }
        }

        public override bool CanValidateTool()
        {
            // While drawing, whether validation is possible is decided by the creation module, not
            // the base.
            if (IsPrintingZoneCreating)
            {
                return CreatePrintingZoneModule.CanValidate();
            }

            return base.CanValidateTool();
        }

        /// <summary>
        /// Subscribes the handlers that drive saving, deleting, default values and the farm lookup;
        /// PrintingZoneView.PrintingZoneViewInstance and LookupEvents are reached through static
        /// members.
        /// </summary>
        public InputPrintingZoneModule()
        {
            Manager.SaveExecuted += Manager_SaveExecuted;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            PrintingZoneView.PrintingZoneViewInstance.SetDefaultValues += PrintingZoneViewInstance_SetDefaultValues;

            UILookupModuleBase<LookupFarmModule, LookupFarm, LookupFarmView, Guid, LookupFarmFilter, LookupFarmFilterView>.LookupEvents[PrintingZoneView.FarmIdProperty].Initialize += InputPrintingZoneModule_Initialize;

            CurrentItemsProperty.PreviewDeleteItems += CurrentItemsProperty_PreviewDeleteItems;
        }


        private void CurrentItemsProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<PrintingZoneView> e)
        {
            // Skips when the current item is cancelling its edit, another handler already handled
            // the request, or the delete list is empty.
            if (!CurrentItems.CurrentItem.IsCancelingEdit && !e.Handled && e.DeleteItems.Count > 0)
            {

                PrintingZoneDeleteManager printingZoneDeleteManager = new PrintingZoneDeleteManager(e.DeleteItems);

                BusinessResult result;
                // A successful delete through the manager marks the event handled so the default
                // deletion does not run too.
                e.Handled = printingZoneDeleteManager.TryDeleteEntities(out result);
                if (e.Handled == true)
                {
                    return;
                }

                // A failed delete with violations is raised through ThrowBusinessResult; a failure
                // without violations leaves the event unhandled.
                if (result.HasViolations())
                {
                    ThrowBusinessResult(result);
                }
            }
        }

        private void InputPrintingZoneModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // A lookup opened with filter parameters loads at the quick level and filters by the
            // criteria text; otherwise the default level is used.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Quick;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.Default;
            }

            // Limits the farm lookup to the farms of the default filter; with none configured an
            // empty id set is passed.
            if (DefaultFilter.FarmIds.Any())
            {
                e.Params.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
            }
            else
            {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }
        }

        private void PrintingZoneViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PrintingZone, PrintingZoneView> e)
        {
            // Manager_SaveExecuted stores the saved current zone's farm in these settings, so a
            // new zone starts on the farm of the last saved current zone, together with the
            // business kind currently chosen for adding.
            Guid farmId = DefaultFilterSettingsHelper.GetDefaultFarmId(Filter.DefaultFilterSettings);
            PrintingZoneRule.InitializeDefaultValues(e.NewEntity, farmId, CurrentObjectBusinessKindToAdd.Id);
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<PrintingZoneView> e)
        {
            // Uses the module-based constructor, unlike the preview handler which passes the items
            // to delete.
            PrintingZoneDeleteManager deleteManager = new PrintingZoneDeleteManager(this);

            e.Message = deleteManager.GetDeleteRequestMessage(false);

        }

        #region LoadData
        public void LoadData()
        {
            // Without unit settings the surface format is the empty string.
            if (UnitSettings != null)
            {
                SurfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Surface);
            }
            else
            {
                SurfaceFormat = "";
            }

            // A separate filter is built so the shared Filter is left unchanged; it carries the
            // default settings and is narrowed to the current sheet's id.
            var printingZoneFilter = new PrintingZoneFilter();
            printingZoneFilter.DefaultFilterSettings = DefaultFilter;
            printingZoneFilter.SheetIds = new List<Guid>() { MapCategorySheetView.LookupSheet.Id };

            BusinessResult<PrintingZoneCollection> result = ServiceProviderHelper<IInputPrintingZoneService>.Instance.Load(printingZoneFilter);

            // Lookups are initialized only for a successful, non-empty load, and entities are
            // loaded only when that initialization added no violations; an empty result leaves
            // CurrentEntities untouched.
            if (result.IsSuccess == true
                && result.Value.Any())
            {
                result.Merge(InitializeLookups(result.Value));

                if (!result.HasViolations())
                {
                    CurrentEntities.LoadFrom(result.Value);
                }
            }

            // Reports the merged result whether loading succeeded or not.
            CheckBusinessResult(result);
        }
        #endregion

        private BusinessResult InitializeLookups(PrintingZoneCollection printingZones)
        {
            BusinessResult businessResut;

            LoadingListManager<PrintingZone> loadingListManager = new LoadingListManager<PrintingZone>();
            // The set removes duplicate farm ids, so three zones on two farms give one request for
            // two farms.
            HashSet<Guid> farmIdToLoad = new HashSet<Guid>(printingZones.Select(item => item.FarmId));
            // With no farm ids no lookup request is queued, but LoadEntities below still runs and
            // supplies the result.
            if (farmIdToLoad.Any())
            {
                loadingListManager.GetEntities(new LookupFarmFilter
                {
                    IdsToLoad = farmIdToLoad,
                    LoadingLevel = LoadingLevel.Default
                });
            }

            loadingListManager.LoadEntities(this, out businessResut);
            return businessResut;
        }

        #region Save Part
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();

            // Remembers the current zone's farm as default for the next new zone, read back in
            // PrintingZoneViewInstance_SetDefaultValues.
            if (CurrentItems.CurrentItem != null)
                DefaultFilterSettingsHelper.SetDefaultFarmId(Filter.DefaultFilterSettings, CurrentItems.CurrentItem.FarmId);

            // While the move tool is active only geometries are saved and the add and update path
            // is skipped.
            if (MoveTool != null)
            {
                SaveMoveGeometries(result);
            }
            else
            {
                #region CreateOrUpdateEntities

                List<PrintingZoneMapObject> addedObjects = GetAdded();

                // The result starts empty, so adds run whenever there are any; updates are skipped
                // if the add produced violations.
                if (!result.HasViolations() && addedObjects.Any())
                {
                    result.Merge(ServiceProviderHelper<IInputPrintingZoneService>.Instance.Add(addedObjects));
                }

                List<PrintingZoneMapObject> modifiedObjects = GetModified();
                if (!result.HasViolations() && modifiedObjects.Any())
                {
                    result.Merge(ServiceProviderHelper<IInputPrintingZoneService>.Instance.Update(modifiedObjects));
                }

                #endregion
            }
            // Success reflects only violations gathered here; the map is refreshed only on
            // success, while the result is reported either way.
            e.Success = !result.HasViolations();

            if (e.Success)
            {
                RefreshMapAfterSave();
            }

            CheckBusinessResult(result);
        }

        private List<PrintingZoneMapObject> GetAdded()
        {
            // Returns an empty list early when nothing was added, without querying added map
            // objects.
            if (AddedEntities.Count == 0)
            {
                return new List<PrintingZoneMapObject>();
            }

            // ToDictionary throws on duplicate map object ids, and the indexer below throws
            // KeyNotFoundException when an added zone's MapObjectId has no added map object.
            Dictionary<Guid, PVMapObject> mapObjects = GetAddedMapObjects().ToDictionary(item => item.Id);

            List<PrintingZoneMapObject> addedObjects = AddedEntities.Select(item => new PrintingZoneMapObject
            {
                PrintingZone = item,
                MapObject = mapObjects[item.MapObjectId],
            }).ToList();

            foreach (PrintingZoneMapObject printingZoneMapObject in addedObjects)
            {
                // Copies the zone's business kind onto its map object so both carry the same value
                // when sent to the service.
                printingZoneMapObject.MapObject.ObjectBusinessKindId = printingZoneMapObject.PrintingZone.ObjectBusinessKindId;
            }

            return addedObjects;
        }

        /// <summary>
        /// Pairs each modified zone with its modified map object for the service's Update call.
        /// </summary>
        private List<PrintingZoneMapObject> GetModified()
        {
            if (ModifiedEntities.Count == 0)
            {
                return new List<PrintingZoneMapObject>();
            }

            Dictionary<Guid, PVMapObject> mapObjects = GetModifiedMapObjects().ToDictionary(item => item.Id);

            List<PrintingZoneMapObject> updateObjects = new List<PrintingZoneMapObject>(ModifiedEntities.Count);
            foreach (PrintingZone entity in ModifiedEntities)
            {
                PrintingZoneMapObject printingZoneMapObject = new PrintingZoneMapObject();
                printingZoneMapObject.PrintingZone = entity;

                // Unlike GetAdded, a zone whose map object was not modified gets a null MapObject
                // instead of an exception.
                mapObjects.TryGetValue(entity.MapObjectId, out PVMapObject mapObject);
                printingZoneMapObject.MapObject = mapObject;

                updateObjects.Add(printingZoneMapObject);
            }

            return updateObjects;
        }

        private void RefreshMapAfterSave()
        {
            List<Guid> mapObjectIds = new List<Guid>();

            // Zones without a map object (Guid.Empty) are skipped; aspects and labels are
            // refreshed only for the saved ids, while the legend is refreshed as a whole.
            mapObjectIds.AddRange(AddedEntities.Where(item => item.MapObjectId != Guid.Empty).Select(item => item.MapObjectId));
            mapObjectIds.AddRange(ModifiedEntities.Where(item => item.MapObjectId != Guid.Empty).Select(item => item.MapObjectId));

            RefreshMapAspects(mapObjectIds);
            RefreshLabels(mapObjectIds);
            RefreshLegend();
        }
        #endregion

        public override void ValidateTool()
        {
            if (IsPrintingZoneCreating)
            {
                // Validates the zone being drawn before the dialog for its attributes is shown.
                CreatePrintingZoneModule.Validate(CurrentItems.CurrentItem);

                ShowModaleEventArgs args = new ShowModaleEventArgs();
                OnShowModale(args);

                // The creation module is cancelled and cleared whatever the dialog result, so
                // IsPrintingZoneCreating is false from here on.
                CreatePrintingZoneModule.Cancel();
                CreatePrintingZoneModule = null;
                if (args.DialogResult == Lanlavik.Windows.DialogResult.OK)
                {
                    // In recursive mode a new creation is started at once, before the saved zone's
                    // map object is selected.
                    if(IsRecursiveMode)
                    {
                        ExecuteTool(MapToolKind.CreatePrintingZone, null);
                    }

                    SelectCarto(new List<Guid> { CurrentItems.CurrentItem.MapObjectId });
                }
            }
            else
            {
                base.ValidateTool();
            }
        }

        protected override bool ValidateInternal(CultureInfo cultureInfo)
        {
            // While drawing, internal validation is bypassed and reported as passing.
            if (IsPrintingZoneCreating)
            {
                return true;
            }

            return base.ValidateInternal(cultureInfo);
        }

        public override void CancelTool(bool askConfirmation)
        {
            // askConfirmation is ignored while drawing: the warning is shown and only a Yes answer
            // ends the creation.
            if (IsPrintingZoneCreating)
            {
                if (DialogBox.ShowCancelingWarning() == MessageBoxResult.Yes)
                {
                    CreatePrintingZoneModule.Cancel();
                    CreatePrintingZoneModule = null;
                }
            }
            else
            {
                base.CancelTool(askConfirmation);
            }
        }

        public override void ComputeLegend()
        {
            // Nothing is computed until a map engine exists.
            if (MapEngine == null)
            {
                return;
            }

            // The object kind theme uses the shared object kind legend with surface totals and
            // skips the printing zone legend maker.
            if (CurrentTheme.Theme == Theme.ObjectKind)
            {
                UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface, null);
                return;
            }

            var printingZoneLegendMaker = new PrintingZoneLegendMaker(this);
            printingZoneLegendMaker.MakeLegend();
            // The maker's result is reported before its items are used to build the legend.
            CheckBusinessResult(printingZoneLegendMaker.Result.BusinessResult);

            // Aspects are loaded first because each legend item below reads its surface aspect
            // through AspectDataProvider.AspectFromId.
            LoadAspects(printingZoneLegendMaker.Result.Items.Select(item => item.AspectId));

            List<LegendItem> legendItems = printingZoneLegendMaker.Result.Items.Select(item => new LegendItem
            {
                MapLegendItem = new MapLegendItem
                {
                    AspectId = item.AspectId,
                    Percentage = item.Percentage,
                    Surface = item.Surface,
                    ThemeValue = item.Label
                },
                Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect
                {
                    Id = item.AspectId,
                    AspectSurface = AspectDataProvider.AspectFromId(item.AspectId, false).AspectSurface
                },
                AspectRightType = printingZoneLegendMaker.Result.AspectRightType,
                SurfaceFormat = SurfaceFormat
            }).ToList();

            // Shows the legend with surface totals and string theme values.
            UpdateLegend(legendItems, printingZoneLegendMaker.Result.LegendHeader, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String, null);
        }

        public override bool CanCancelLastAction()
        {
            // While drawing, undo availability comes from the creation module's last command.
            if (IsPrintingZoneCreating)
            {
                return CreatePrintingZoneModule.CancelLastCommandCanExecute;
            }
            else
            {
                return base.CanCancelLastAction();
            }
        }

        public override void CancelLastAction()
        {
            // While drawing, undo removes the creation module's last command instead of the base
            // action.
            if (IsPrintingZoneCreating)
            {
                CreatePrintingZoneModule.CancelLastCommandExecute();
            }
            else
            {
                base.CancelLastAction();
            }
        }
    }
}
