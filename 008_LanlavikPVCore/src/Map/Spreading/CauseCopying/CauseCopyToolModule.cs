/*
 * Runs a map tool that copies exclusion causes found on visible secondary and WFS sheets into the
 * active cause sheet. Start checks that the current filter has plots or spreading units and that
 * associated object business kinds exist, loads those kinds as a selectable list, switches the map
 * to tool mode and adds a temporary sheet. The pickup command loads the filtered farms, builds
 * retrieval zones widened by Distance, gathers causes from secondary sheets and then WFS sheets,
 * and draws the extended zones. Validate saves the gathered causes in batches of 50 and then calls
 * Stop, which undoes what Start set up; Cancel only calls Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Operations.BoundingBoxes;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    /// <summary>
    /// Each list item is an object business kind; the selected items decide which source kinds are
    /// copied during pickup.
    /// </summary>
    public class CauseCopyToolModule : Windows.Data.UIListModule<CauseKind, CauseKindView>
    {
        /// <summary>
        /// Given a fresh Guid by each CreateExtendedRetrievalZoneSheet call and removed again in
        /// DeleteExtendedRetrievalZoneSheet.
        /// </summary>
        private Guid _extendedRetrievalZoneSheetId;
        private readonly InputExclusionCauseModule _causeModule;
        /// <summary>
        /// Taken once from the module's active lookup sheet in the constructor; every saved map
        /// object is placed on this sheet.
        /// </summary>
        private Guid _causeSheetId;
        /// <summary>
        /// Passed to RetrievalZonesLoader.Load to widen the zones; it defaults to 500, and each
        /// change goes through ParamsModified.
        /// </summary>
        public static readonly Windows.Data.Internal.ViewBase<Windows.Data.ListOfEntities<CauseKind>>.ViewValueProperty<CauseCopyToolModule, double> DistanceProperty = new Windows.Data.Internal.ViewBase<Windows.Data.ListOfEntities<CauseKind>>.ViewValueProperty<CauseCopyToolModule, double>("Distance");
        public static readonly Windows.Data.Internal.ViewBase<Windows.Data.ListOfEntities<CauseKind>>.ViewValueProperty<CauseCopyToolModule, int> GeneratedCountProperty = new Windows.Data.Internal.ViewBase<Windows.Data.ListOfEntities<CauseKind>>.ViewValueProperty<CauseCopyToolModule, int>("GeneratedCount");
        private readonly Aspects _aspects;
        /// <summary>
        /// Replaced by the secondary-sheet step and then appended to by the WFS step, so it holds
        /// only the latest pickup; it stays null until the first pickup.
        /// </summary>
        private List<Cause> _generatedCauses;
        private readonly WfsObjectCauseCopyTool _wfsCopyTool;
        private bool _canPickup;
        private bool _canValidate;

        public double Distance
        {
            get { return GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        public int GeneratedCount
        {
            get { return GetValue(GeneratedCountProperty); }
            private set { SetValue(GeneratedCountProperty, value); }
        }

        /// <summary>
        /// DependOn makes the message re-read whenever GeneratedCount changes; a count of 0 or 1
        /// picks the singular key and 2 or more the plural key, with the count passed as a format
        /// argument.
        /// </summary>
        [Data.DependOn("GeneratedCount")]
        public string GeneratedCountMessage
        {
            get
            {
                var key = GeneratedCount < 2 ? "Core.Map.SideBar.SideBar.GeneratedCause" : "Core.Map.SideBar.SideBar.GeneratedCauses";
                return ApplicationResources.Instance.GetString(key, GeneratedCount);
            }
        }

        private PVMapEngine PVMapEngine
        {
            get { return _causeModule.PVMapEngine; }
        }

        private ToolManager ToolManager
        {
            get { return _causeModule.ToolManager; }
        }

        public bool CanPickup
        {
            get { return _canPickup; }
            // An unchanged value returns early; a real change refreshes the command so the bound
            // control's enabled state follows it.
            private set
            {
                if (_canPickup == value)
                {
                    return;
                }
                _canPickup = value;
                PickUpExclusionCausesCommand.Refresh();
            }
        }

        public Windows.Input.DelegateCommand PickUpExclusionCausesCommand { get; set; }

        public CauseCopyToolModule(InputExclusionCauseModule module)
        {
            _causeModule = module;
            _aspects = new Aspects();
            _wfsCopyTool = new WfsObjectCauseCopyTool();
            _causeSheetId = _causeModule.LookupActiveSheet.Id;

            // The command must exist before CanPickup is set below, because the CanPickup setter
            // calls Refresh on it.
            PickUpExclusionCausesCommand = new Windows.Input.DelegateCommand(PickUpExecute, PickUpCanExecute);

            CanPickup = true;
            _canValidate = false;
            Distance = 500;
            // Subscribed after Distance is set to 500, so the initial value does not run
            // ParamsModified.
            DistanceProperty.Changed += DistanceProperty_Changed;
            CurrentItems.SelectionChanged += CurrentItems_SelectionChanged;
        }

        private void CurrentItems_SelectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ParamsModified();
        }

        private void DistanceProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Windows.Data.ListOfEntities<CauseKind>, CauseCopyToolModule, double> e)
        {
            ParamsModified();
        }

        /// <summary>
        /// Any change to the distance or the selection makes the computed causes stale, so
        /// validation is turned off; pickup is re-enabled only when at least one kind is selected,
        /// otherwise CanPickup keeps its current value.
        /// </summary>
        private void ParamsModified()
        {
            if (CurrentItems.SelectedItems.Count > 0)
            {
                CanPickup = true;
            }
            _canValidate = false;
        }

        private bool PickUpCanExecute(object arg)
        {
            return CanPickup;
        }

        private async void PickUpExecute(object obj)
        {
            await ComputeExtendedRetrievalZones();
        }

        /// <summary>
        /// Loads the filtered farms, builds the zones, then runs the secondary step (which resets
        /// the count and list) before the WFS step (which appends to them). Afterwards validation
        /// is allowed only if something was generated, and pickup stays off until a parameter
        /// changes.
        /// </summary>
        private async Task ComputeExtendedRetrievalZones()
        {
            var result = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(new LookupFarmFilter(_causeModule.DefaultFilter.FarmIds));
            CheckBusinessResult(result);

            var retrievalZonesLoader = new RetrievalZonesLoader();
            // Farms are keyed by their Id for the loader.
            retrievalZonesLoader.Load(_causeModule.DefaultFilter, result.Value.ToDictionary(item => item.Id), Distance);
            // Must run before the WFS step because it assigns _generatedCauses and GeneratedCount,
            // which the WFS step then adds to.
            GenerateCausesFromSecondaryObjectSheet(retrievalZonesLoader);           

            var error = await GenerateCausesFromWfsSheetAsync(retrievalZonesLoader);

            _canValidate = GeneratedCount > 0;
            CanPickup = false;

            // Zones are drawn only when the WFS step returned no message; after a message the tool
            // has already been cancelled.
            if (error == null)
            {
                //display ExtendedRetrievalZone
                var sheetRef = PVMapEngine.Content.Map.Sheets.Get(_extendedRetrievalZoneSheetId);
                // Clearing first removes the zones drawn by an earlier pickup, so only the current
                // ones are shown.
                sheetRef.Clear();
                sheetRef.AddRange(retrievalZonesLoader.ExtendedRetrievalZones.
                    Select(item => new GeoObject(Guid.NewGuid(), item.Geo, _aspects.ExtendedRetrievalZoneAspect.Id)).ToList());
            }
        }

        /// <summary>
        /// A sheet qualifies when it is visible and is either a personalizable WFS sheet whose user
        /// data source format is Wfs (a null format counts as the enum default) or one of the
        /// WfsIndoorSpace, WfsGrazingSpace or WfsInputSpace kinds.
        /// </summary>
        private static bool IsVisibleWfsSheet(MapCategorySheetView sheet)
        {
            var isCorrectLayerKind = sheet.MapSheetSettings.IsVisible.Value && ((sheet.SheetBusinessKindKind == SheetBusinessKindKind.PersonalizableWfsSheet &&
                sheet.Entity.UserDataSourceFormat.GetValueOrDefault() == DataSourceFormat.Wfs) ||
                sheet.SheetBusinessKindKind == SheetBusinessKindKind.WfsIndoorSpace || sheet.SheetBusinessKindKind == SheetBusinessKindKind.WfsGrazingSpace ||
                sheet.SheetBusinessKindKind == SheetBusinessKindKind.WfsInputSpace);

            return isCorrectLayerKind;
        }

        /// <summary>
        /// Returns null when no visible WFS sheet exists or the copy tool reports nothing; a
        /// non-null message is shown, the tool is cancelled, and the message is returned so the
        /// caller skips drawing.
        /// </summary>
        private async Task<string> GenerateCausesFromWfsSheetAsync(RetrievalZonesLoader retrievalZonesLoader)
        {

            var wfsSheets = _causeModule.SheetModule.GetSheets().Where(IsVisibleWfsSheet).Select(item => new WfsSheet(item.SheetId, item.LookupSheet.SheetBusinessKind.Id, item.Name, item.ConnectionString)).ToList();
            if (wfsSheets.Count == 0)
            {
                return null;
            }

            // The wait position runs from 0 to 100; the callback scales its argument by 100, so a
            // pos of 0.375 gives Math.Round(37.5) = 38.
            const int updatePeriod = 100;
            var message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopyLoading");
            string validationMessage = null;
            using (var wait = new Wait(updatePeriod, message, true))
            {
                validationMessage = await _wfsCopyTool.GenerateCausesAsync(retrievalZonesLoader.ExtendedRetrievalZones,
                    CurrentItems.SelectedItems.Select(it => it.Entity.ObjectBusinessKindId), wfsSheets, pos => wait.Position = (int)Math.Round(updatePeriod * pos));

                // The count and causes are added even when a validation message comes back.
                GeneratedCount += _wfsCopyTool.GeneratedCauses.Count();
                _generatedCauses.AddRange(_wfsCopyTool.GeneratedCauses);
            }

            if (validationMessage != null)
            {
                DialogBox.ShowInformation(validationMessage);
                _causeModule.CancelTool(false);
            }
            return validationMessage;
        }

        /// <summary>
        /// A sheet qualifies when it is visible and is either a personalizable sheet with the
        /// Secondary data source format or a graphical secondary sheet.
        /// </summary>
        private static bool IsVisibleSecondarySheet(MapCategorySheetView sheet)
        {
            var isCorrectLayerKind = sheet.MapSheetSettings.IsVisible.Value && ((sheet.SheetBusinessKindKind == SheetBusinessKindKind.PersonalizableWfsSheet &&
                sheet.Entity.UserDataSourceFormat == DataSourceFormat.Secondary) ||
                sheet.SheetBusinessKindKind == SheetBusinessKindKind.GraphicalSecondarySheet);

            return isCorrectLayerKind;
        }

        /// <summary>
        /// Overwrites GeneratedCount and _generatedCauses, so each pickup starts from this step's
        /// results.
        /// </summary>
        private void GenerateCausesFromSecondaryObjectSheet(RetrievalZonesLoader retrievalZonesLoader)
        {
            var secondarySheets = _causeModule.SheetModule.GetSheets().
                Where(IsVisibleSecondarySheet).Select(item => new SecondarySheet(item.SheetId, item.RightLinkLevel));

            var secondaryObjectCauseCopyTool = new SecondaryObjectCauseCopyTool(retrievalZonesLoader);
            secondaryObjectCauseCopyTool.GenerateCauses(_causeModule.DefaultFilter, ToolManager.General.DefaultMapSrs,
                CurrentItems.SelectedItems.Select(it => it.Entity.ObjectBusinessKindId), secondarySheets);
            // The count is the tool's SecondaryObjectsCount, not the length of its GeneratedCauses
            // list.
            GeneratedCount = secondaryObjectCauseCopyTool.SecondaryObjectsCount;
            _generatedCauses = secondaryObjectCauseCopyTool.GeneratedCauses;
        }

        /// <summary>
        /// Returns false after showing a message when the filter has no plots and no spreading
        /// units, or when no associated cause kinds load; only the success path selects every kind
        /// and changes the map mode.
        /// </summary>
        public bool Start()
        {
            var result = new BusinessResult();

            //Plot
            var plotCountResult = ServiceProviderHelper<IInputPlotService>.Instance.Count(new PlotFilter
            {
                DefaultFilterSettings = _causeModule.Filter.DefaultFilterSettings,
                RespectThreshold = false
            });
            result.Merge(plotCountResult);
            // The result is checked after each merge, so a plot count failure stops before the
            // spreading unit count is requested.
            CheckBusinessResult(result);

            //Spreading Unit
            var spreadingUnitResult = ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Count(new SpreadingUnitFilter
            {
                DefaultFilterSettings = _causeModule.Filter.DefaultFilterSettings,
                RespectThreshold = false
            });
            result.Merge(spreadingUnitResult);
            CheckBusinessResult(result);

            // For example, 0 plots and 0 spreading units give 0 and the tool does not start; 0
            // plots and 3 units are enough.
            if (spreadingUnitResult.Value + plotCountResult.Value == 0)
            {
                DialogBox.ShowMessage("Core.Map.UIMapForm.UIMapForm.CauseCopyingSpreadingTargetErrors", System.Windows.MessageBoxButton.OK);
                return false;
            }

            //Cause Kind
            var loaded = LoadViews();
            if (!loaded)
            {
                DialogBox.ShowMessage("Core.Map.UIMapForm.UIMapForm.CauseCopyingExclusionCauseKindErrors", System.Windows.MessageBoxButton.OK);
                return false;
            }
            CurrentItems.SelectAll();

            InitializeMap();
            return true;
        }

        /// <summary>
        /// The engine must be given to the aspects before Create, and
        /// CreateExtendedRetrievalZoneSheet runs last so the temporary sheet is added after the
        /// aspects exist.
        /// </summary>
        private void InitializeMap()
        {
            //MapMode UI adapt 
            _causeModule.ParentModule.MapMode = MapMode.Tool;
            Core.Map.UIMapForm.UIMapHelper.LockMapSelectionChanged();

            //Graphical init
            ToolManager.Select.UnselectAll();
            _aspects.PVMapEngine = PVMapEngine;
            _aspects.Create();
            CreateExtendedRetrievalZoneSheet();
        }

        /// <summary>
        /// Loads only kinds marked as associated; a null or empty list returns false before the
        /// business result is checked.
        /// </summary>
        private bool LoadViews()
        {
            var items = new List<CauseKind>();
            BusinessResult result;
            var discs = InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).GetEntities(
                new LookupObjectBusinessKindFilter() { OnlyAssociated = true }, out result);
            if (discs == null || !discs.Any())
            {
                return false;
            }

            items.AddRange(discs.Select(it => new CauseKind() { Name = it.Name, ObjectBusinessKindId = it.Id, GeometryType = it.GeometryType }));

            CheckBusinessResult(result);
            CurrentEntities.LoadFrom(items);
            return true;
        }

        /// <summary>
        /// Undoes InitializeMap: removes the temporary sheet, unlocks map selection, returns to
        /// select mode and deletes the aspects; Validate and Cancel both end here.
        /// </summary>
        public void Stop()
        {
            DeleteExtendedRetrievalZoneSheet();

            //MapMode UI adapt 
            Core.Map.UIMapForm.UIMapHelper.UnlockMapSelectionChanged();
            _causeModule.ParentModule.MapMode = MapMode.Select;

            _aspects.Delete();
        }

        /// <summary>
        /// With no engine there is no sheet to remove, so this does nothing.
        /// </summary>
        private void DeleteExtendedRetrievalZoneSheet()
        {
            if (PVMapEngine == null)
            {
                return;
            }
            PVMapEngine.Content.Map.Sheets.Remove(_extendedRetrievalZoneSheetId);
        }

        /// <summary>
        /// The new sheet goes to position 0 and takes the aspect of the active cause sheet; with no
        /// tool manager no sheet is created.
        /// </summary>
        private void CreateExtendedRetrievalZoneSheet()
        {
            if (ToolManager == null)
            {
                return;
            }

            var sheetTool = ToolManager.Sheet;
            _extendedRetrievalZoneSheetId = Guid.NewGuid();
            sheetTool.Add(_extendedRetrievalZoneSheetId);
            sheetTool.MoveSheet(_extendedRetrievalZoneSheetId, 0);
            sheetTool.SetAspect(_extendedRetrievalZoneSheetId, sheetTool.GetAspect(_causeModule.ActiveSheetId));
        }

        public void Cancel()
        {
            Stop();
        }

        public bool CanValidate()
        {
            return _canValidate;
        }

        public void Validate()
        {
            SaveCauses();
            Stop();
        }

        /// <summary>
        /// Builds a cause with a linked map object for each generated cause, drops those without an
        /// associated kind, links the ids, then sends them in batches of 50 while updating a wait
        /// indicator, and finally reports the added and updated counts.
        /// </summary>
        private void SaveCauses()
        {
            var exclusionCauseMapObjects = _generatedCauses.Select(it =>
                new ExclusionCauseMapObject
                {
                    Cause = new ExclusionCause
                    {
                        Id = Guid.NewGuid(),
                        ObjectBusinessKindId = GetCauseObjectBusinessKindId(it.SourceObjectBusinessKindId),
                        FarmGroupId = it.FarmGroupId.Value,
                        MapObjectId = Guid.Empty,
                        SourceId = it.SourceId
                    },
                    MapObject = new PVMapObject
                    {
                        Id = Guid.NewGuid(),
                        Area = it.Geo.Area(),
                        SheetId = _causeSheetId,
                        Wkb = it.Geo.ToWKB(),
                        SrsId = it.Geo.SrsId,
                        Bounding = GetBounding(it.Geo),
                        GeometryType = it.Geo.GeometryType
                    }
                }).ToList();

            // Drops causes whose source kind has no associated kind, for which
            // GetCauseObjectBusinessKindId returns Guid.Empty.
            exclusionCauseMapObjects = exclusionCauseMapObjects.Where(it => !it.Cause.ObjectBusinessKindId.IsNullOrEmpty()).ToList();
            // Linking happens after filtering, so only the pairs that will be sent are linked.
            exclusionCauseMapObjects.ForEach(it => it.Cause.MapObjectId = it.MapObject.Id);
            exclusionCauseMapObjects.ForEach(it => it.MapObject.ObjectBusinessKindId = it.Cause.ObjectBusinessKindId);

            var total = exclusionCauseMapObjects.Count;
            //Addition rows
            var addedRows = 0;
            //Updating rows
            var updtRows = 0;
            var sent = 0;
            var message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopySaving");
            using (var wait = new Wait(total, message, true))
            {
                // Batches are taken from the front of the list: 120 causes go out as 50, 50 and
                // 20, moving the wait position to 50, 100 and 120.
                while (sent < total)
                {
                    List<ExclusionCauseMapObject> causes;
                    if (exclusionCauseMapObjects.Count > 50)
                    {
                        causes = exclusionCauseMapObjects.GetRange(0, 50);
                        exclusionCauseMapObjects.RemoveRange(0, 50);
                    }
                    else
                    {
                        causes = exclusionCauseMapObjects.DeepCopy();
                        exclusionCauseMapObjects.Clear();
                    }

                    var serviceAddedRows = 0;
                    var serviceUpdtRows = 0;
                    var result = ServiceProviderHelper<IInputExclusionCauseService>.Instance.AddFromSecondaryObjectCopying(causes, out serviceAddedRows, out serviceUpdtRows);
                    CheckBusinessResult(result);
                    sent += causes.Count;
                    updtRows += serviceUpdtRows;
                    addedRows += serviceAddedRows;
                    wait.Position = Math.Min(total, sent);
                }
            }
            ShowValidationMessage(addedRows, updtRows);
        }

        /// <summary>
        /// The added line reads one, many, or none, and "none" is used only when nothing was
        /// updated either; the updated line appears only for one or more. For example, 0 added and
        /// 3 updated shows only the updated line.
        /// </summary>
        private static void ShowValidationMessage(int addedCount, int updatedCount)
        {
            var message = new System.Text.StringBuilder();
            if (addedCount == 1)
            {
                message.AppendLine(ApplicationResources.Instance.GetString("Core.Map.UIMapForm.Message.ValidateOneCauseAdded"));
            }
            else if (addedCount > 1)
            {
                message.AppendLine(ApplicationResources.Instance.GetString("Core.Map.UIMapForm.Message.ValidateCausesAdded", addedCount));
            }
            else if (addedCount == 0 && updatedCount == 0)
            {
                message.AppendLine(ApplicationResources.Instance.GetString("Core.Map.UIMapForm.Message.ValidateNoOneCauseAdded"));
            }

            if (updatedCount == 1)
            {
                message.AppendLine(ApplicationResources.Instance.GetString("Core.Map.UIMapForm.Message.ValidateOneCauseUpdated"));
            }
            else if (updatedCount > 1)
            {
                message.AppendLine(ApplicationResources.Instance.GetString("Core.Map.UIMapForm.Message.ValidateCausesUpdated", updatedCount));
            }

            DialogBox.ShowMessage(message.ToString(), System.Windows.MessageBoxButton.OK);
        }

        /// <summary>
        /// The bounding rectangle is always computed in EPSG:3857, whatever the geometry's own SRS,
        /// using a transformation cache that is disposed after each call.
        /// </summary>
        private static Rectangle2d GetBounding(GeometryBase geo)
        {
            Rectangle2d bounding;
            using (var transformationCache = new TransformationCache())
            {
                var boundingComputer = new GeoBoundingSrsComputer(transformationCache, "EPSG:3857");
                bounding = boundingComputer.Compute(geo, null);
            }
            return bounding;
        }

        /// <summary>
        /// Runs one lookup for each call and returns the source kind's associated kind, or
        /// Guid.Empty when it has none.
        /// </summary>
        private Guid GetCauseObjectBusinessKindId(Guid sourceObjectBusinessKindId)
        {
            var filter = new LookupObjectBusinessKindFilter();
            filter.IdsToLoad = new HashSet<Guid> { sourceObjectBusinessKindId };
            filter.LoadingLevel = LoadingLevel.Simple;
            var entites = InstanceFor<LookupObjectBusinessKindDataProvider>(LookupObjectBusinessKindDataProvider.Description).GetEntities(filter, out var result);
            CheckBusinessResult(result);
            if (!entites.First().AssociatedOBKId.HasValue)
            {
                return Guid.Empty;
            }

            return entites.First().AssociatedOBKId.Value;
        }
    }


    public class CauseKind
    {
        public Guid ObjectBusinessKindId { get; set; }

        public string Name { get; set; }

        public GeometryType GeometryType { get; set; }
    }

    public class CauseKindView : Windows.Data.EntityViewBase<CauseKind>
    {

    }
}
