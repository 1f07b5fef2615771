/*
 * Runs a map-based correction session for field plots whose outlines extend past their islet.
 * Start gathers qualifying plots, groups them by islet, loads the islet geometries and drops
 * islets whose plots all come out Corrected in a first pass of PlotCorrecter. It then loads one
 * list view per plot and reconfigures the correcter with map aspects. A private ToolSelect, kept
 * in sync with the list selection, feeds selection changes back into the correcter. Validate saves
 * the affected plots and Cancel discards edits; both end in Stop, which undoes the map, tool and
 * selection changes that Start made.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
    public class PlotIsletExtensionModule : UIListModule<PlotIsletExtension, PlotIsletExtensionView>
    {
        /// <summary>
        /// One correcter instance serves two runs: a map-less pre-check in RemoveUncorrectable,
        /// then the live session set up later in Start.
        /// </summary>
        private readonly PlotCorrecter _correcter;
        private readonly Aspects _aspects;
        /// <summary>
        /// Plot selection in the parent plot list when Start ran; Stop restores it and then clears
        /// this field.
        /// </summary>
        private List<PlotView> _initialSelection;
        /// <summary>
        /// Views keyed by map object id, filled in Start; the select tool's Selectable predicate
        /// and the selection sync's GetEntityView both look items up here, so only geometries of
        /// listed plots can be picked on the map.
        /// </summary>
        private Dictionary<Guid, PlotIsletExtensionView> _itemsMoIdIndexed;
        private readonly SyncMapSelection<PlotIsletExtensionView> _syncMapSelection;

        // The tool that handles mapobject selection
        private ToolSelect _selectTool;

        /// <summary>
        /// Parent plot module; it must be set before Start, which reads its items, sheet and map
        /// engine.
        /// </summary>
        public InputPlotModule PlotModule { get; set; }

        #region [ CorrectCommand ]

        /// <summary>
        /// The static handlers registered on the command property only forward to the instance
        /// methods further down.
        /// </summary>
        private static void CorrectCommand_Execute(object sender, ViewCommandExecutedEventArgs<PlotIsletExtensionModule> e)
        {
            e.EntityView.CorrectCommand_Execute();
        }

        private static void CorrectCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PlotIsletExtensionModule> e)
        {
            e.EntityView.CorrectCommand_CanExecute(e);
        }

        /// <summary>
        /// Registers CorrectCommand with its execute and can-execute callbacks; the value is read
        /// back through GetValue in the property below.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<PlotIsletExtension>>.ViewCommandProperty<PlotIsletExtensionModule> CorrectCommandProperty = new ViewBase<ListOfEntities<PlotIsletExtension>>.ViewCommandProperty<PlotIsletExtensionModule>("CorrectCommand", CorrectCommand_Execute, CorrectCommand_CanExecute);

        public ViewCommand CorrectCommand
        {
            get { return GetValue(CorrectCommandProperty); }
        }

        #endregion [ CorrectCommand ]

        #region [ UncorrectCommand ]

        private static void UncorrectCommand_Execute(object sender, ViewCommandExecutedEventArgs<PlotIsletExtensionModule> e)
        {
            e.EntityView.UncorrectCommand_Execute();
        }

        private static void UncorrectCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PlotIsletExtensionModule> e)
        {
            e.EntityView.UncorrectCommand_CanExecute(e);
        }

        public static readonly ViewBase<ListOfEntities<PlotIsletExtension>>.ViewCommandProperty<PlotIsletExtensionModule> UncorrectCommandProperty = new ViewBase<ListOfEntities<PlotIsletExtension>>.ViewCommandProperty<PlotIsletExtensionModule>("UncorrectCommand", UncorrectCommand_Execute, UncorrectCommand_CanExecute);

        public ViewCommand UncorrectCommand
        {
            get { return GetValue(UncorrectCommandProperty); }
        }

        #endregion [ UncorrectCommand ]

        #region [ CorrectedCount ]

        /// <summary>
        /// Number of listed plots in the Corrected state, kept current by UpdateCorrectedCount; the
        /// two message properties depend on it.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<PlotIsletExtension>>.ViewValueProperty<PlotIsletExtensionModule, int> CorrectedCountProperty = new ViewBase<ListOfEntities<PlotIsletExtension>>.ViewValueProperty<PlotIsletExtensionModule, int>("CorrectedCount");

        public int CorrectedCount
        {
            get { return GetValue(CorrectedCountProperty); }
            private set { SetValue(CorrectedCountProperty, value); }
        }

        #endregion [ CorrectedCount ]

        #region [ UncorrectedCountMessage ]

        [DependOn("CorrectedCount")]
        public string UncorrectedCountMessage
        {
            get
            {
                // Plots not yet corrected, e.g. 5 items with 3 corrected gives 2 and the plural
                // resource; 0 or 1 picks the singular one.
                int count = CurrentItems.Count - CorrectedCount;
                string resourceId = count < 2 ? "Core.Map.SideBar.SideBar.FieldToCorrectAdjust" : "Core.Map.SideBar.SideBar.FieldsToCorrectAdjust";
                return ApplicationResources.Instance.GetString(resourceId, count);
            }
        }

        #endregion [ UncorrectedCountMessage ]

        #region [ CorrectedCountMessage ]

        [DependOn("CorrectedCount")]
        public string CorrectedCountMessage
        {
            get
            {
                // Same singular/plural rule as above: 0 or 1 corrected uses the singular resource,
                // 2 or more the plural.
                string resourceId = CorrectedCount < 2 ? "Core.Map.SideBar.SideBar.FieldCorrectedAdjust" : "Core.Map.SideBar.SideBar.FieldsCorrectedAdjust";
                return ApplicationResources.Instance.GetString(resourceId, CorrectedCount);
            }
        }

        #endregion [ CorrectedCountMessage ]

        #region [ constructors & destructors ]

        public PlotIsletExtensionModule()
        {
            _correcter = new PlotCorrecter();
            _aspects = new Aspects();
            _syncMapSelection = new SyncMapSelection<PlotIsletExtensionView>();
        }

        #endregion [ constructors & destructors ]

        #region [ methods ]

        /// <summary>
        /// Returns false without changing any state when no islet needs correction; otherwise
        /// returns true once the session is fully set up.
        /// </summary>
        public bool Start()
        {
            Dictionary<Guid, Islet> islets = MakeIslets();

            // Must run before LoadViews, so islets with nothing to fix never get list items.
            RemoveUncorrectable(islets);

            if (islets.Count == 0)
            {
                DialogBox.ShowMessage("Core.Map.UIMapForm.UIMapForm.FieldIsletExtensionNoErrors", MessageBoxButton.OK);
                return false;
            }

            // Copied before the parent list is cleared below, so Stop can put the user's selection
            // back.
            _initialSelection = PlotModule.CurrentItems.SelectedItems.ToList();

            LoadViews(islets);

            // ToDictionary throws if two items share a map object id.
            _itemsMoIdIndexed = CurrentItems.ToDictionary(item => item.MapObjectId);

            PlotModule.CurrentItems.MoveCurrentToPosition(-1);
            PlotModule.CurrentItems.UnselectAll();

            MainModule.MapMode = MapMode.ModifyMapObject;

            PlotModule.BeforeModifyMapObject(MapToolKind.Correct, CurrentItems.Select(item => item.PlotView));

            _aspects.PVMapEngine = PVMapEngine;
            _aspects.Create();

            // Gives every loaded geometry the "not concerned" aspect first; the correcter is
            // handed the other three aspect ids.
            SetAspects();

            // The live run uses a tolerance of 0.05, looser than the 0.0001 of the pre-check in
            // RemoveUncorrectable.
            _correcter.Tolerance = 0.05;
            _correcter.MapEngine = PVMapEngine.Engine;
            _correcter.AspectCorrectedId = _aspects.Corrected.Id;
            _correcter.AspectUncorrectedId = _aspects.Uncorrected.Id;
            _correcter.AspectOutsideId = _aspects.Outside.Id;
            _correcter.Islets = islets.Values.ToList();
            _correcter.Start();

            // Hooked before SelectAll at the end, so that call flows through the handler and
            // pushes the initial selection into the correcter.
            CurrentItems.SelectionChanged += CurrentItems_SelectionChanged;

            // The default select tool is turned off while the private tool is active; Stop
            // reverses each of these steps.
            ToolManager.Select.Active = false;
            _selectTool = new ToolSelect(ToolManager);
            _selectTool.SelectionChanged += ToolSelect_SelectionChanged;
            _selectTool.Click += ToolSelect_Click;
            ToolManager.Add(_selectTool);
            _selectTool.Selectable = geo => _itemsMoIdIndexed.ContainsKey(geo.Id);
            _selectTool.SelectAlwaysOnTop = true;
            _selectTool.FlyOverAlwaysOnTop = true;
            _selectTool.TopOnly = true;
            _selectTool.Active = true;

            PVMapEngine.Selection.Tool = _selectTool;

            _syncMapSelection.ToolSelect = _selectTool;
            _syncMapSelection.ListView = CurrentItems;
            _syncMapSelection.GetMapObjectId = view => view.MapObjectId;
            _syncMapSelection.GetEntityView = id =>
            {
                _itemsMoIdIndexed.TryGetValue(id, out PlotIsletExtensionView view);
                return view;
            };
            _syncMapSelection.Start();

            // Selecting all items also triggers zoom and aspect updates through the synchronised
            // handlers.
            CurrentItems.SelectAll();

            return true;
        }

        /// <summary>
        /// Stops the correcter, cancels the parent module's edit, then tears the session down.
        /// </summary>
        public void Cancel()
        {
            _correcter.Stop(true, true, true);

            PlotModule.CancelEdit();

            Stop();
        }

        /// <summary>
        /// True when at least one plot with a determined state was changed by the correcter,
        /// directly or through noding.
        /// </summary>
        public bool CanValidate()
        {
            return CurrentItems.Any(item => item.State != CorrectionStates.Undetermined && (item.Plot.Updated || item.Plot.UpdatedByNoding));
        }

        /// <summary>
        /// Whole islets are saved: if any plot in an islet was updated, all of that islet's plots
        /// with a determined state are kept, e.g. an islet with plots A (updated), B (Corrected)
        /// and C (Undetermined) yields A and B.
        /// </summary>
        private List<PlotIsletExtensionView> GetUpdatedPlots()
        {
            List<PlotIsletExtensionView> updatedPlots = new List<PlotIsletExtensionView>();
            foreach (IGrouping<Islet, PlotIsletExtensionView> islet in CurrentItems.GroupBy(item => item.Plot.Islet))
            {
                if (islet.Any(item => item.Plot.Updated || item.Plot.UpdatedByNoding))
                {
                    updatedPlots.AddRange(
                        islet.Where(item => item.State != CorrectionStates.Undetermined)
                    );
                }
            }

            return updatedPlots;
        }

        public void Validate()
        {
            // The correcter is stopped first so its plot results are final before they are saved.
            _correcter.Stop(true, false, false);

            List<PlotIsletExtensionView> updatedPlots = GetUpdatedPlots();
            if (updatedPlots.Any())
            {
                // Surfaces are updated only where plan and computed surfaces already match, unless
                // the user agrees to overwrite them all.
                UpdateInputMode updateMode = UpdateInputMode.UpdateIfEqual;
                if (updatedPlots.Any(item => !item.PlotView.PlotSurfaces.IsPlanSurfaceEqualSurface()))
                {
                    if (DialogBox.ShowMessage("Core.Map.UIMapForm.UIMapForm.UpdateSurfaceMessage", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        updateMode = UpdateInputMode.UpdateAlways;
                    }
                }

                // The parent module reads these ids in AfterModifyMapObject and the surface
                // update; they are cleared after the save.
                PlotModule.ModifiedMapObjectIds = updatedPlots.Select(item => item.MapObjectId).ToList();
                PlotModule.AfterModifyMapObject();
                PlotModule.UpdateMapObjectSurfacesLengths(
                    PlotModule.ModifiedMapObjectIds, updateMode
                );

                foreach (PlotIsletExtensionView item in updatedPlots)
                {
                    item.PlotView.EndEdit();
                }

                PlotModule.Save(true);
                PlotModule.ModifiedMapObjectIds.Clear();
            }

            // Plots left out of the save still leave edit mode.
            foreach (PlotIsletExtensionView item in CurrentItems.Except(updatedPlots).ToList())
            {
                item.PlotView.CancelEdit();
            }

            Stop();
        }

        #region [ helpers ]

        /// <summary>
        /// The map module that owns the engine: the plot module itself when it is the main module,
        /// otherwise its parent.
        /// </summary>
        public IMapModule MainModule
        {
            get { return PlotModule.IsMainModule ? PlotModule as IMapModule : PlotModule.ParentModule; }
        }

        public PVMapEngine PVMapEngine
        {
            get { return MainModule.PVMapEngine; }
        }

        private ToolManager ToolManager
        {
            get { return PVMapEngine.ToolManager; }
        }

        /// <summary>
        /// IsletId.Value is safe here because IsSelectable rejected plots without an islet id.
        /// </summary>
        private static PlotIsletExtension MakePlotIsletExtension(PlotView plot)
        {
            return new PlotIsletExtension
            {
                Id = plot.Id,
                IsletId = plot.PlotDescription.IsletId.Value,
                MapObjectId = plot.MapObjectId,
                PlotName = string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    "{0} - {1}",
                    plot.PlotDescription.IsletCode,
                    plot.PlotDescription.Name
                )
            };
        }

        /// <summary>
        /// Uses the parent list's selected plots, or every plot when nothing is selected, filtered
        /// by IsSelectable.
        /// </summary>
        private IEnumerable<PlotView> GetSelectedPlots()
        {
            IEnumerable<PlotView> plots;

            if (PlotModule.CurrentItems.SelectedItems.Count != 0)
            {
                plots = PlotModule.CurrentItems.SelectedItems;
            }
            else
            {
                plots = PlotModule.CurrentItems;
            }

            return plots.Where(IsSelectable);
        }

        /// <summary>
        /// Yields the parent list's items by display position, up to its filtered count; LoadViews
        /// uses this to order the list like the plot list.
        /// </summary>
        private IEnumerable<PlotView> GetOrderedPlots()
        {
            for (int i = 0; i < PlotModule.CurrentItems.FilteredCount; i++)
            {
                yield return PlotModule.CurrentItems.GetItemView(i);
            }
        }

        /// <summary>
        /// Only field plots with an islet id and a map object id qualify, and only when the
        /// looked-up islet has a map object of its own.
        /// </summary>
        private bool IsSelectable(PlotView plot)
        {
            if (plot.PlotCrop.PVPlotKind == PVPlotKinds.Field && !plot.PlotDescription.IsletId.IsNullOrEmpty() && !plot.MapObjectId.IsNullOrEmpty())
            {
                return !PlotModule.GetLookupIslet(plot.PlotDescription.IsletId.Value).MapObjectId.IsNullOrEmpty();
            }

            return false;
        }

        /// <summary>
        /// Each islet is created once per distinct islet id among the chosen plots, with the map
        /// object id of its looked-up islet.
        /// </summary>
        private Dictionary<Guid, Islet> MakeIslets()
        {
            IEnumerable<PlotView> plots = GetSelectedPlots();
            Dictionary<Guid, Islet> islets = new Dictionary<Guid, Islet>();
            foreach (PlotView plot in plots)
            {
                Guid isletId = plot.PlotDescription.IsletId.Value;
                Islet islet;
                if (!islets.ContainsKey(isletId))
                {
                    islet = new Islet
                    {
                        Id = isletId,
                        MapObjectId = PlotModule.GetLookupIslet(isletId).MapObjectId.Value
                    };

                    islets.Add(isletId, islet);
                }
            }

            LoadGeometries(islets.Values);

            // Plots are attached after the islets exist; MakePlots scans every plot of the parent
            // list, so an islet also gets its unselected plots.
            MakePlots(islets);

            return islets;
        }

        /// <summary>
        /// Loads all islet map objects in one service call and converts each WKB to a geometry; the
        /// dictionary indexer throws if an id is absent from the result.
        /// </summary>
        private static void LoadGeometries(IEnumerable<Islet> islets)
        {
            Dictionary<Guid, Common.Map.PVMapObject> dic = ServiceProviderHelper<IMapService>.Instance.LoadDicMapObjects(
                islets.Select(item => item.MapObjectId).ToList()
            ).Value;

            foreach (Islet islet in islets)
            {
                // The lookup key is the islet's map object id set in MakeIslets.
                Common.Map.PVMapObject procelMapObject = dic[islet.MapObjectId];
                islet.Geometry = GeometryBase.FromWKB(procelMapObject.Wkb, procelMapObject.SrsId);
            }
        }

        private void LoadViews(Dictionary<Guid, Islet> islets)
        {
            // ToDictionary throws on duplicate plot ids; only plots tagged with their PlotView are
            // used.
            Dictionary<Guid, Plot> plots = islets.Values
                .SelectMany(islet => islet.Plots)
                .Where(plot => plot.Tag != null)
                .ToDictionary(plot => plot.Id);

            List<PlotIsletExtension> entities = plots.Values.Select(plot => MakePlotIsletExtension((PlotView)plot.Tag)).ToList();

            // Plots order
            int i = 0;
            // Maps each plot id to its position in the parent list, e.g. plots X, Y, Z get 0, 1,
            // 2.
            Dictionary<Guid, int> orderedPlots = GetOrderedPlots().Select(plot => new KeyValuePair<PlotView, int>(plot, i++)).ToDictionary(item => item.Key.Id, item => item.Value);
            entities.Sort(new LambdaComparer<PlotIsletExtension>((a, b) =>
            {
                int indexA = 0;
                int indexB = 0;

                // A plot missing from the ordering keeps index 0 and sorts with the first item.
                orderedPlots.TryGetValue(a.Id, out indexA);
                orderedPlots.TryGetValue(b.Id, out indexB);

                return indexA - indexB;
            }));

            CurrentEntities.LoadFrom(entities);

            foreach (PlotIsletExtensionView view in CurrentItems)
            {
                plots.TryGetValue(view.Id, out Plot plot);

                // The tag switches from the PlotView set in MakePlots to the list view;
                // UpdateViews relies on that cast afterwards.
                plot.Tag = view;
                plot.MapObjectId = view.MapObjectId;

                view.Plot = plot;
                view.PlotView = PlotModule.GetPlotView(view.Id);
                // The untouched area is stored so the view can compare it with the corrected area.
                view.OriginalArea = plot.Original.Area();
            }
        }

        /// <summary>
        /// Runs the correcter without a map engine at a tight tolerance and removes islets in which
        /// every plot already comes out Corrected, then stops the correcter.
        /// </summary>
        private void RemoveUncorrectable(Dictionary<Guid, Islet> islets)
        {
            _correcter.SheetId = PlotModule.MapCategorySheetView.SheetId;
            _correcter.MapEngine = null;
            _correcter.Islets = islets.Values.ToList();
            _correcter.Tolerance = 0.0001;
            _correcter.Start();

            // Iterates the correcter's own list copy, so removing entries from the dictionary is
            // allowed inside the loop.
            foreach (Islet islet in _correcter.Islets)
            {
                if (islet.Plots.All(plot => plot.State == CorrectionStates.Corrected))
                {
                    islets.Remove(islet.Id);
                }
            }

            _correcter.Stop(true, true, true);
        }

        /// <summary>
        /// Builds a correction Plot for each qualifying plot whose islet is in the dictionary, with
        /// a clone of its sheet geometry and label position.
        /// </summary>
        private void MakePlots(Dictionary<Guid, Islet> islets)
        {
            SheetRef sheet = PVMapEngine.Content.Map.Sheets.Get(PlotModule.MapCategorySheetView.SheetId);

            foreach (PlotView plotView in PlotModule.CurrentItems)
            {
                if (!IsSelectable(plotView)) 
                {
                    continue;
                }

                if (islets.TryGetValue(plotView.PlotDescription.IsletId.Value, out Islet islet))
                {
                    GeometryRef geoRef = sheet.Get(plotView.MapObjectId);
                    Plot plot = new Plot(islet);
                    islet.Plots.Add(plot);

                    plot.Id = plotView.Id;
                    // Cloned so the correcter can alter its geometry without changing the sheet's
                    // geometry.
                    plot.Original = geoRef.Geometry.Clone();
                    plot.OriginalLabelPosition = geoRef.LabelPosition;
                    plot.Tag = plotView;
                }
            }
        }

        /// <summary>
        /// Distinct islets of the given views, so each islet is updated only once.
        /// </summary>
        private static IEnumerable<Islet> GetIslets(IEnumerable<PlotIsletExtensionView> views)
        {
            return views.Select(item => item.Plot.Islet).Distinct();
        }

        private static void UpdateIsSelected(IEnumerable<PlotIsletExtensionView> views)
        {
            foreach (PlotIsletExtensionView item in views)
            {
                item.Plot.IsSelected = item.IsSelected;
            }
        }

        /// <summary>
        /// Copies the correcter's per-plot results into the list views, islet by islet.
        /// </summary>
        private static void UpdateViews(IEnumerable<Islet> islets)
        {
            foreach (Islet item in islets)
            {
                UpdateViews(item);
            }
        }

        private static void UpdateViews(Islet islet)
        {
            foreach (Plot item in islet.Plots)
            {
                // Only tagged plots have a list view to update.
                if (item.Tag != null)
                {
                    PlotIsletExtensionView view = (PlotIsletExtensionView)item.Tag;
                    view.State = item.State;
                    view.IsOutsideIslet = item.IsOutsideIslet;
                    view.CorrectedArea = item.CorrectedArea;
                    view.AddedArea = item.AddedArea;
                    // The removed area is stored negated in the view.
                    view.RemovedArea = -item.RemovedArea;
                }
            }
        }

        private void UpdateCorrectedCount()
        {
            CorrectedCount = CurrentItems.Count(item => item.State == CorrectionStates.Corrected);
        }

        #endregion [ helpers ]

        #region [ rework : [uncategorized] ]

        #region [ events ]

        private void CurrentItems_SelectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Either collection may be null, for example when items are only added or only
            // removed.
            IEnumerable<PlotIsletExtensionView> oldItems = e.OldItems == null ? Enumerable.Empty<PlotIsletExtensionView>() : e.OldItems.Cast<PlotIsletExtensionView>();
            IEnumerable<PlotIsletExtensionView> newItems = e.NewItems == null ? Enumerable.Empty<PlotIsletExtensionView>() : e.NewItems.Cast<PlotIsletExtensionView>();
            // Both deselected and newly selected items matter, since each changes the selection
            // flags of its islet.
            IEnumerable<PlotIsletExtensionView> views = oldItems.Concat(newItems);

            List<Islet> islets = GetIslets(views).ToList();

            // Flags must reach the Plot objects before the correcter recomputes the affected
            // islets.
            UpdateIsSelected(views);

            _correcter.Update(islets);
            UpdateViews(islets);

            UpdateCorrectedCount();

            CorrectCommand.Refresh();
            UncorrectCommand.Refresh();
        }

        /// <summary>
        /// Zooms only for selection changes not made on the map by the user, such as those coming
        /// from the list.
        /// </summary>
        private void ToolSelect_SelectionChanged(object sender, SelectEventArgs e)
        {
            if (!e.IsUserTriggered)
            {
                ZoomOnSelection();
            }
        }

        /// <summary>
        /// Acts only on a single click over more than one geometry.
        /// </summary>
        private void ToolSelect_Click(object sender, ToolSelect.ClickEventArgs e)
        {
            if (e.Ids.Count <= 1)
            {
                return;
            }

            if (e.ClickCount != 1)
            {
                return;
            }

            // Deferred through the dispatcher so the popup opens after the click has been handled;
            // each view is marked with whether the tool currently selects it.
            Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
            {
                List<IMapObjectView> mapObjectViews = PlotModule.GetIMapObjectViews(e.Ids).ToList();
                foreach (IMapObjectView view in mapObjectViews)
                {
                    view.IsCancelableSelected = _selectTool.IsSelected(view.MapObjectId);
                }

                PlotModule.OverlapMapObjectSelecteds = mapObjectViews;
                PlotModule.IsDoubleClickOverlapPopupOpen = false;
                PlotModule.IsOverlapPopupOpen = true;
            }));
        }

        #endregion [ events ]

        /// <summary>
        /// Zooms to the selected items, or to all items when none is selected.
        /// </summary>
        private void ZoomOnSelection()
        {
            IEnumerable<PlotIsletExtensionView> plots = CurrentItems.SelectedItems;
            if (plots.Count() == 0)
                plots = CurrentItems;

            ToolManager.Zoom.ZoomToFitGeometries(PlotModule.MapCategorySheetView.SheetId, plots.Select(item => item.MapObjectId));
        }

        /// <summary>
        /// Reverses Start: refreshes aspects of every loaded geometry, restores the default select
        /// tool, disposes the private one, unhooks the list handler, restores map mode and the
        /// saved selection, then deletes the aspects.
        /// </summary>
        private void Stop()
        {
            List<Guid> refreshGeoIds = ToolManager.IO.GetIdGeometriesLoaded(PlotModule.MapCategorySheetView.SheetId).ToList();
            PlotModule.RefreshMapAspects(refreshGeoIds);
            
            _syncMapSelection.Stop();
            _syncMapSelection.ToolSelect = null;
            _syncMapSelection.ListView = null;
            PVMapEngine.Selection.Tool = ToolManager.Select;

            _selectTool.Active = false;
            _selectTool.SelectionChanged -= ToolSelect_SelectionChanged;
            _selectTool.Click -= ToolSelect_Click;
            ToolManager.Remove(_selectTool);
            _selectTool.Dispose();
            _selectTool = null;
            ToolManager.Select.Active = true;

            // Unhooked before the selection changes below, so they no longer reach the correcter.
            CurrentItems.SelectionChanged -= CurrentItems_SelectionChanged;

            PlotModule.CurrentItems.UnselectAll();

            MainModule.MapMode = MapMode.Modification;

            // Restores the selection saved in Start; Start must have run or _initialSelection is
            // null.
            PlotModule.CurrentItems.UpdateSelection(_initialSelection, Enumerable.Empty<PlotView>());

            _aspects.Delete();

            _initialSelection = null;
        }

        private void SetAspects()
        {
            Guid sheetId = PlotModule.MapCategorySheetView.SheetId;

            ToolManager.Aspect.Affect(sheetId, ToolManager.IO.GetIdGeometriesLoaded(sheetId), _aspects.NotConcerned.Id);
        }

        /// <summary>
        /// Enabled while at least one selected item is still Uncorrected.
        /// </summary>
        private void CorrectCommand_CanExecute(ViewCommandCanExecuteEventArgs<PlotIsletExtensionModule> e)
        {
            e.CanExecute = CurrentItems.SelectedItems.Any(item => item.State == CorrectionStates.Uncorrected);
        }

        /// <summary>
        /// Applies the correction, refreshes only islets with selected plots, then clears the
        /// selection, which runs the selection handler again.
        /// </summary>
        private void CorrectCommand_Execute()
        {
            _correcter.Correct();

            UpdateViews(_correcter.Islets.Where(item => item.HaveSelectedPlots()));
            UpdateCorrectedCount();

            CurrentItems.UnselectAll();
        }

        private void UncorrectCommand_CanExecute(ViewCommandCanExecuteEventArgs<PlotIsletExtensionModule> e)
        {
            // Enabled while any selected item's plot was changed by the correcter.
            e.CanExecute = CurrentItems.SelectedItems.Any(item => item.Plot.Updated);
        }

        private void UncorrectCommand_Execute()
        {
            // Repeats the can-execute test so a stale command state cannot call Uncorrect with
            // nothing to undo.
            if (!CurrentItems.Any(item => item.IsSelected && item.Plot.Updated))
            {
                return;
            }

            _correcter.Uncorrect();

            UpdateViews(_correcter.Islets.Where(item => item.HaveSelectedPlots()));
            UpdateCorrectedCount();

            CurrentItems.UnselectAll();
        }

        #endregion [ rework : [uncategorized] ]

        #endregion [ methods ]
    }
}
