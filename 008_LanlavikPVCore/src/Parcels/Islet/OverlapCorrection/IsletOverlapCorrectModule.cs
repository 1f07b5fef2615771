/*
 * Runs an interactive session for correcting overlaps between islets on the map. Start collects
 * the working islets, asks the OverlapCorrecter which ones can be corrected, loads them as
 * IsletOverlapView rows and puts the map into view-only mode with its own selection tool and
 * aspects. It then hands the rows to the correcter. The Correct and Uncorrect commands act on the
 * selected rows through the correcter, and each list selection change refreshes the corrected
 * count and the command states. Cancel reverts everything and Validate saves the updated islets;
 * both end in Stop, which undoes what Start set up, so they assume Start returned true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Parcels.Islet.OverlapCorrection
{
    /// <summary>
    /// List module whose rows are IsletOverlap entities shown through IsletOverlapView; it also
    /// holds the state of one correction session.
    /// </summary>
    public class IsletOverlapCorrectModule : UIListModule<IsletOverlap, IsletOverlapView>
    {
        /// <summary>
        /// The helpers live as long as the module; each Start configures them and each Stop tears
        /// down what Start created.
        /// </summary>
        public IsletOverlapCorrectModule()
        {
            _correcter = new OverlapCorrecter();
            _aspects = new Aspects();
            _syncMapSelection = new SyncMapSelection<IsletOverlapView>();
        }

        /// <summary>
        /// Must be set before Start, since nearly every member dereferences it.
        /// </summary>
        public InputIsletModule IsletModule { get; set; }
        /// <summary>
        /// When the islet module is itself the main map module it is used directly; otherwise its
        /// parent module is used.
        /// </summary>
        public IMapModule MainModule => IsletModule.IsMainModule ? (IMapModule) IsletModule : IsletModule.ParentModule;



        private PVMapEngine PVMapEngine => MainModule.PVMapEngine;
        private ToolManager ToolManager => PVMapEngine.ToolManager;



        /// <summary>
        /// Returns false after showing a message, before any selection, tool or map mode change,
        /// when there is nothing to correct. The correcter needs its engine and sheet before
        /// GetCorrectables is called.
        /// </summary>
        public bool Start()
        {
            _aspects.PVMapEngine = PVMapEngine;
            _correcter.MapEngine = PVMapEngine.Engine;
            _correcter.SheetId = IsletModule.MapCategorySheetView.SheetId;

            var correctables = _correcter.GetCorrectables(GetWorkingIslets());
            if (correctables.Count == 0)
            {
                DialogBox.ShowMessage("Core.Map.UIMapForm.UIMapForm.IsletOverlapNoErrors", MessageBoxButton.OK);
                return false;
            }
            // Saved so that Stop can restore the islet list selection at the end of the session.
            _initialSelection = IsletModule.CurrentItems.SelectedItems.ToList();

            LoadViews(correctables);
            // Clears the current item and the selection of the islet list while the session runs.
            IsletModule.CurrentItems.MoveCurrentToPosition(-1);
            IsletModule.CurrentItems.UnselectAll();

            MainModule.MapMode = MapMode.ViewOnlyWithoutCreate;

            // Announces the cut-overlap modification for every loaded islet before the correcter
            // touches any geometry.
            IsletModule.BeforeModifyMapObject(MapToolKind.CutIsletOverlap, CurrentItems.Select(item => item.Islet));

            // The aspects must exist before their Ids are handed to the correcter; SetAspects
            // first marks every loaded geometry of the sheet as not concerned.
            _aspects.Create();
            SetAspects();

            _correcter.AspectCorrectedId = _aspects.Corrected.Id;
            _correcter.AspectUncorrectedId = _aspects.Uncorrected.Id;
            _correcter.AspectOverlapId = _aspects.Overlap.Id;
            // IsletOverlapView implements IOverlapCorrectable, so the cast holds for every row.
            _correcter.Items = CurrentItems.Cast<IOverlapCorrectable>().ToList();
            _correcter.Start();
            CorrectedCount = _correcter.CorrectedCount;


            CurrentItems.SelectionChanged += CurrentItems_SelectionChanged;
            // The default select tool is switched off and replaced by a dedicated one; Stop
            // reverses this in the opposite order.
            ToolManager.Select.Active = false;
                _selectTool = new ToolSelect(ToolManager);
                _selectTool.SelectionChanged += ToolSelect_SelectionChanged;
                _selectTool.Click += ToolSelect_Click;
                ToolManager.Add(_selectTool);
                // Limits picking to geometries of listed rows; the dictionary is read each time
                // the predicate runs, not when it is assigned.
                _selectTool.Selectable = geo => _itemsMoIdIndexed.ContainsKey(geo.Id);
                _selectTool.SelectAlwaysOnTop = true;
                _selectTool.FlyOverAlwaysOnTop = true;
                _selectTool.TopOnly = true;
                _selectTool.Active = true;
            PVMapEngine.Selection.Tool = _selectTool;


            // Keyed by map object id; ToDictionary throws ArgumentException if two rows share one.
            _itemsMoIdIndexed = CurrentItems.ToDictionary(item => item.MapObjectId);
            _syncMapSelection.ToolSelect = _selectTool;
            _syncMapSelection.ListView = CurrentItems;
            _syncMapSelection.GetMapObjectId = view => view.MapObjectId;
            // Returns null for an id with no row, because TryGetValue leaves the out value at its
            // default.
            _syncMapSelection.GetEntityView = id => { _itemsMoIdIndexed.TryGetValue(id, out var item); return item; };
            _syncMapSelection.Start();
            // No row is selected yet, so this zooms on all rows.
            ZoomOnSelection();
            return true;
        }



        /// <summary>
        /// Geometries are reverted before the edit is cancelled, then the session is torn down.
        /// </summary>
        public void Cancel()
        {
            _correcter.UncorrectAll();
            IsletModule.CancelEdit();
            Stop();
        }



        /// <summary>
        /// True only when at least one row has been changed by a correction.
        /// </summary>
        public bool CanValidate() => CurrentItems.Any(item => item.Updated);



        /// <summary>
        /// With no updated row, only Stop runs. The query is deferred, so it is re-evaluated by
        /// Any, Select and foreach. ModifiedMapObjectIds must be set before AfterModifyMapObject
        /// and the surface update read it, the islets end their edit before Save, and the list is
        /// cleared afterwards.
        /// </summary>
        public void Validate()
        {
            var isletOverlaps = CurrentItems.Where(item => item.Updated);
            if (isletOverlaps.Any())
            {
                IsletModule.ModifiedMapObjectIds = isletOverlaps.Select(item => item.MapObjectId).ToList();
                IsletModule.AfterModifyMapObject();
                IsletModule.UpdateMapObjectSurfacesLengths(IsletModule.ModifiedMapObjectIds, UpdateInputMode.UpdateAlways);


                foreach (var isletOverlap in isletOverlaps)
                    isletOverlap.Islet.EndEdit();
                IsletModule.Save(true);


                IsletModule.ModifiedMapObjectIds.Clear();
            }
            Stop();
        }



        /// <summary>
        /// Copies the islet's Id, map object id and unified code into a new entity; the row's Id
        /// matches the islet's Id.
        /// </summary>
        private static IsletOverlap MakeIsletOverlap(IsletView islet) => new IsletOverlap
        {
            Id = islet.Id,
            MapObjectId = islet.MapObjectId,
            IsletCode = islet.UnifiedCode
        };



        /// <summary>
        /// Every correctable must be an IsletView, or Cast throws InvalidCastException. After
        /// loading, each row is linked back to its IsletView by Id.
        /// </summary>
        private void LoadViews(IEnumerable<IMapObjectView> correctables)
        {
            CurrentEntities.LoadFrom(correctables.Cast<IsletView>().Select(item => MakeIsletOverlap(item)).ToList());
            foreach (var view in CurrentItems)
                view.Islet = IsletModule.GetIsletView(view.Id);
        }



        /// <summary>
        /// Refreshes the aspects of every geometry loaded on the sheet first, then restores the
        /// default tool, map mode and initial selection, and finally stops the correcter and
        /// deletes the session aspects.
        /// </summary>
        private void Stop()
        {
            IsletModule.RefreshMapAspects(ToolManager.IO.GetIdGeometriesLoaded(IsletModule.MapCategorySheetView.SheetId).ToList());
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

            CurrentItems.SelectionChanged -= CurrentItems_SelectionChanged;
            IsletModule.CurrentItems.MoveCurrentToPosition(-1);
            MainModule.MapMode = MapMode.CreateAndModify;
            // Restores the selection saved by Start, removing nothing.
            IsletModule.CurrentItems.UpdateSelection(_initialSelection, Enumerable.Empty<IsletView>());

            _correcter.Stop();
            _aspects.Delete();
            _initialSelection = null;
        }



        private void SetAspects()
        {
            var sheetId = IsletModule.MapCategorySheetView.SheetId;
            var mapObjectIds = ToolManager.IO.GetIdGeometriesLoaded(sheetId);
            // Every geometry loaded on the sheet gets the not-concerned aspect.
            ToolManager.Aspect.Affect(sheetId, mapObjectIds, _aspects.NotConcerned.Id);
        }



        /// <summary>
        /// Sorts only when the islet module is not the main module.
        /// </summary>
        private List<IsletView> GetWorkingIslets()
        {
            var list = GetWorkingIslets(IsletModule);
            if (!IsletModule.IsMainModule)
                list.Sort(new IsletViewCodeNameComparer());

            return list;
        }



        /// <summary>
        /// When nothing is selected, every filtered item is considered; otherwise only selected
        /// ones. Only Islet-kind views with a non-empty map object id are kept. Example: 10
        /// filtered, 3 selected, one lacking a map object gives 2 islets.
        /// </summary>
        public static List<IsletView> GetWorkingIslets(InputIsletModule module)
        {
            int selectedCount = module.CurrentItems.SelectedItems.Count;
            var workingIslets = new List<IsletView>();
            for (int i = 0; i < module.CurrentItems.FilteredCount; i++)
            {
                IsletView isletView = module.CurrentItems.GetItemView(i);
                if (selectedCount == 0 || isletView.IsSelected)
                    if (isletView.PVIsletKind == PVIsletKinds.Islet && !GuidHelper.IsNullOrEmpty(isletView.MapObjectId))
                        workingIslets.Add(isletView);
            }
            return workingIslets;
        }



        /// <summary>
        /// Each selection change lets the correcter update, then recounts corrections and refreshes
        /// both commands' availability.
        /// </summary>
        private void CurrentItems_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _correcter.Update();
            CorrectedCount = _correcter.CorrectedCount;
            CorrectCommand.Refresh();
            UncorrectCommand.Refresh();
        }






        #region selection
        /// <summary>
        /// Selection changes made by the user on the map leave the view alone; other selection
        /// changes zoom to the selection.
        /// </summary>
        private void ToolSelect_SelectionChanged(object sender, SelectEventArgs e)
        {
            if (!e.IsUserTriggered)
                ZoomOnSelection();
        }



        /// <summary>
        /// Acts only on a single click over more than one geometry, where the overlap popup is
        /// useful.
        /// </summary>
        private void ToolSelect_Click(object sender, ToolSelect.ClickEventArgs e)
        {
            //Disable doubleclick
            if (e.Ids.Count <= 1)
                return;
            if (e.ClickCount != 1)
                return;

            // Queued on the current thread's dispatcher, so it runs after the click has been
            // processed. Each object is flagged with whether the tool currently selects it, then
            // the overlap popup opens and the double-click popup closes.
            Dispatcher.CurrentDispatcher.BeginInvoke((System.Action)(() =>
            {
                List<IMapObjectView> selectedMapObjects = IsletModule.GetIMapObjectViews(e.Ids).ToList();
                foreach (IMapObjectView mapObjectView in selectedMapObjects)
                    mapObjectView.IsCancelableSelected = _selectTool.IsSelected(mapObjectView.MapObjectId);
                IsletModule.OverlapMapObjectSelecteds = selectedMapObjects;
                IsletModule.IsDoubleClickOverlapPopupOpen = false;
                IsletModule.IsOverlapPopupOpen = true;
            }));
        }



        /// <summary>
        /// The cast gives both branches the same type for the conditional expression.
        /// </summary>
        private void ZoomOnSelection()
        {
            // Zoom on selected items if there are any, otherwise zoom on all
            IEnumerable<IOverlapCorrectable> correctables = CurrentItems.SelectedItems.Count > 0 ? (IEnumerable<IOverlapCorrectable>)CurrentItems.SelectedItems : CurrentItems;
            ToolManager.Zoom.ZoomToFitGeometries(_correcter.SheetId, correctables.Select(item => item.MapObjectId));
        }
        #endregion



        #region correction
        /// <summary>
        /// Static handlers forward to the module instance that the command passes as EntityView.
        /// </summary>
        private static void CorrectCommand_Execute(object sender, ViewCommandExecutedEventArgs<IsletOverlapCorrectModule> e) =>
            e.EntityView.CorrectCommand_Execute();



        private static void CorrectCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<IsletOverlapCorrectModule> e) =>
            e.EntityView.CorrectCommand_CanExecute(e);



        /// <summary>
        /// Enabled when any selected row is not yet Corrected.
        /// </summary>
        private void CorrectCommand_CanExecute(ViewCommandCanExecuteEventArgs<IsletOverlapCorrectModule> e) =>
            e.CanExecute = CurrentItems.SelectedItems.Any(item => item.State != CorrectionStates.Corrected);



        /// <summary>
        /// Clears the selection after correcting the selected rows.
        /// </summary>
        private void CorrectCommand_Execute()
        {
            _correcter.Correct();
            CurrentItems.UnselectAll();
        }



        private static void UncorrectCommand_Execute(object sender, ViewCommandExecutedEventArgs<IsletOverlapCorrectModule> e) =>
            e.EntityView.UncorrectCommand_Execute();



        private static void UncorrectCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<IsletOverlapCorrectModule> e) =>
            e.EntityView.UncorrectCommand_CanExecute(e);



        /// <summary>
        /// Enabled when any selected row has been changed.
        /// </summary>
        private void UncorrectCommand_CanExecute(ViewCommandCanExecuteEventArgs<IsletOverlapCorrectModule> e) =>
            e.CanExecute = CurrentItems.SelectedItems.Any(item => item.Updated);



        private void UncorrectCommand_Execute()
        {
            // Checks again at run time and does nothing if no selected row is updated.
            if (!CurrentItems.Any(item => item.IsSelected && item.Updated))
                return;
            _correcter.Uncorrect();
            CurrentItems.UnselectAll();
        }



        public ViewCommand CorrectCommand => GetValue(CorrectCommandProperty);
        /// <summary>
        /// Binds the command name to its static execute and can-execute handlers;
        /// UncorrectCommandProperty below follows the same pattern.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<IsletOverlap>>.ViewCommandProperty<IsletOverlapCorrectModule> CorrectCommandProperty = new ViewBase<ListOfEntities<IsletOverlap>>.ViewCommandProperty<IsletOverlapCorrectModule>("CorrectCommand", CorrectCommand_Execute, CorrectCommand_CanExecute);



        public ViewCommand UncorrectCommand => GetValue(UncorrectCommandProperty);
        public static readonly ViewBase<ListOfEntities<IsletOverlap>>.ViewCommandProperty<IsletOverlapCorrectModule> UncorrectCommandProperty = new ViewBase<ListOfEntities<IsletOverlap>>.ViewCommandProperty<IsletOverlapCorrectModule>("UncorrectCommand", UncorrectCommand_Execute, UncorrectCommand_CanExecute);






        /// <summary>
        /// Only this class sets it, always from the correcter's count.
        /// </summary>
        public int CorrectedCount
        {
            get => GetValue(CorrectedCountProperty);
            private set => SetValue(CorrectedCountProperty, value);
        }
        public static readonly ViewBase<ListOfEntities<IsletOverlap>>.ViewValueProperty<IsletOverlapCorrectModule, int> CorrectedCountProperty = new ViewBase<ListOfEntities<IsletOverlap>>.ViewValueProperty<IsletOverlapCorrectModule, int>("CorrectedCount");


        [DependOn(nameof(CorrectedCount))]
        public string UncorrectedCountMessage
        {
            get
            {
                // Example: 5 rows and 3 corrected give 2, so the plural resource is used; 0 or 1
                // use the singular one.
                var uncorrectedIslets = CurrentItems.Count - CorrectedCount;
                var resourceId = uncorrectedIslets < 2 ? "Core.Map.SideBar.SideBar.IsletToCorrect" : "Core.Map.SideBar.SideBar.IsletsToCorrect";
                return ApplicationResources.Instance.GetString(resourceId, uncorrectedIslets);
            }
        }



        [DependOn(nameof(CorrectedCount))]
        public string CorrectedCountMessage
        {
            get
            {
                // 0 and 1 both take the singular resource.
                var resourceId = CorrectedCount < 2 ? "Core.Map.SideBar.SideBar.IsletCorrected" : "Core.Map.SideBar.SideBar.IsletsCorrected";
                return ApplicationResources.Instance.GetString(resourceId, CorrectedCount);
            }
        }
        #endregion



        #region variables
        /// <summary>
        /// Correction engine shared by Start, the commands, Cancel and Stop.
        /// </summary>
        readonly OverlapCorrecter _correcter;
        readonly Aspects _aspects;

        /// <summary>
        /// Selection of the islet list saved at Start; null outside a session.
        /// </summary>
        List<IsletView> _initialSelection;
        /// <summary>
        /// Maps map object id to row; used for picking and for the map-to-list selection sync.
        /// </summary>
        Dictionary<Guid, IsletOverlapView> _itemsMoIdIndexed;

        private readonly SyncMapSelection<IsletOverlapView> _syncMapSelection;
        /// <summary>
        /// Exists only between Start and Stop.
        /// </summary>
        ToolSelect _selectTool;
        #endregion



        /// <summary>
        /// Orders islets by ascending Code.Value, using the difference of the two values as the
        /// comparison result.
        /// </summary>
        private class IsletViewCodeNameComparer : IComparer<IsletView>
        {
            public int Compare(IsletView x, IsletView y)
            {
                return x.Code.Value - y.Code.Value;
            }
        }
    }



    /// <summary>
    /// Entity behind a row; Id is its key and equals the islet's Id.
    /// </summary>
    public class IsletOverlap
    {
        [Key]
        public Guid Id { get; set; }



        public string IsletCode { get; set; }



        public Guid MapObjectId { get; set; }
    }



    /// <summary>
    /// Row of the correction list; through IOverlapCorrectable it exposes the geometry versions and
    /// the state the correcter works with.
    /// </summary>
    public class IsletOverlapView : EntityViewBase<IsletOverlap>, IOverlapCorrectable
    {
        public Guid Id => Entity.Id;
        public Guid MapObjectId => Entity.MapObjectId;


        #region corrected
        /// <summary>
        /// Maps each correction state to an icon; any other state throws NotSupportedException.
        /// </summary>
        [DependOn(nameof(State))]
        public string WarningIconResourceId
        {
            get
            {
                switch (State)
                {
                    case CorrectionStates.Impossible:
                        return "IconeErreur";
                    case CorrectionStates.Uncorrected:
                        return "IconeAlerte2";
                    case CorrectionStates.Corrected:
                        return "IconeAlerte1";
                    default:
                        throw new NotSupportedException();
                }
            }
        }



        public IsletView Islet { get; set; }

        /// <summary>
        /// Original, Corrected and Proposed hold separate versions of the islet geometry; Updated
        /// marks rows changed by a correction and drives Validate and Uncorrect.
        /// </summary>
        public GeometryBase Original { get; set; }
        public LabelPosition OriginalLabelPosition { get; set; }
        public GeometryBase Corrected { get; set; }
        public GeometryBase Proposed { get; set; }
        public bool Updated { get; set; }


        public CorrectionStates State
        {
            get => GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }
        /// <summary>
        /// A new row starts in the Corrected state.
        /// </summary>
        public static readonly ViewBase<IsletOverlap>.ViewValueProperty<IsletOverlapView, CorrectionStates> StateProperty = new ViewBase<IsletOverlap>.ViewValueProperty<IsletOverlapView, CorrectionStates>("State", CorrectionStates.Corrected);


        /// <summary>
        /// Computed on every read from the original geometry.
        /// </summary>
        public double OriginalArea => Original.Area();


        public double CorrectedArea
        {
            get => GetValue(CorrectedAreaProperty);
            set => SetValue(CorrectedAreaProperty, value);
        }
        /// <summary>
        /// Bindable value; the area difference below is raised when it changes.
        /// </summary>
        public static readonly ViewBase<IsletOverlap>.ViewValueProperty<IsletOverlapView, double> CorrectedAreaProperty = new ViewBase<IsletOverlap>.ViewValueProperty<IsletOverlapView, double>("CorrectedArea");


        /// <summary>
        /// The cast truncates toward zero: a corrected area of 950.7 with an original of 1000.2
        /// gives -49.5, shown as -49.
        /// </summary>
        [DependOn(nameof(CorrectedArea))]
        public int AreaDifference => (int)(CorrectedArea - OriginalArea);
        #endregion



        /// <summary>
        /// Static icon id, the same for every row.
        /// </summary>
        public static string InformationResourceId => "IconeInformation";
    }
}
