/*
 * Runs an overlap-correction session over the outdoor-crop plots of an input plot module. Start
 * gathers the correctable plots and wraps each in a list item. It then puts the map into overlap
 * editing mode with a dedicated selection tool and display aspects, and hands the items to an
 * OverlapCorrecter. While the session runs, list and map selection stay in step, and the Correct
 * and Uncorrect commands act on the selected items through the correcter. Validate saves the items
 * marked Updated, Cancel reverts every correction, and both finish in Stop, which relies on the
 * tool and saved selection set up by a Start that returned true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using PVMapEngine = Lanlavik.PV.Core.Map.PVMapEngine;

namespace Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection
{
	public class PlotOverlapCorrectModule : UIListModule<PlotOverlap, PlotOverlapView>
	{
		private readonly OverlapCorrecter _correcter;
		private readonly Aspects _aspects;
		/// <summary>
		/// Plot module selection captured in Start before it is cleared, so Stop can put it back.
		/// </summary>
		private List<PlotView> _initialSelection;
		/// <summary>
		/// Maps each listed item's map object id to its item; the selection tool's filter and the
		/// selection sync both resolve map geometries through it.
		/// </summary>
		private Dictionary<Guid, PlotOverlapView> _itemsMoIdIndexed;
		private readonly SyncMapSelection<PlotOverlapView> _syncMapSelection;
		private ToolSelect _selectTool;

		public InputPlotModule PlotModule { get; set; }

		#region CorrectCommand

		public static readonly ViewBase<ListOfEntities<PlotOverlap>>.ViewCommandProperty<PlotOverlapCorrectModule> CorrectCommandProperty =
			new ViewBase<ListOfEntities<PlotOverlap>>.ViewCommandProperty<PlotOverlapCorrectModule>(nameof(CorrectCommand), CorrectCommand_Execute, CorrectCommand_CanExecute);

		private static void CorrectCommand_Execute(object sender, ViewCommandExecutedEventArgs<PlotOverlapCorrectModule> e)
		{
			e.EntityView.CorrectCommand_Execute();
		}

		private static void CorrectCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PlotOverlapCorrectModule> e)
		{
			e.EntityView.CorrectCommand_CanExecute(e);
		}

		public ViewCommand CorrectCommand => GetValue(CorrectCommandProperty);

		#endregion CorrectCommand

		#region UncorrectCommand

		public static readonly ViewBase<ListOfEntities<PlotOverlap>>.ViewCommandProperty<PlotOverlapCorrectModule> UncorrectCommandProperty =
			new ViewBase<ListOfEntities<PlotOverlap>>.ViewCommandProperty<PlotOverlapCorrectModule>(nameof(UncorrectCommand), UncorrectCommand_Execute, UncorrectCommand_CanExecute);

		private static void UncorrectCommand_Execute(object sender, ViewCommandExecutedEventArgs<PlotOverlapCorrectModule> e)
		{
			e.EntityView.UncorrectCommand_Execute();
		}

		private static void UncorrectCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PlotOverlapCorrectModule> e)
		{
			e.EntityView.UncorrectCommand_CanExecute(e);
		}

		public ViewCommand UncorrectCommand => GetValue(UncorrectCommandProperty);

		#endregion UncorrectCommand

		#region CorrectedCount

		public static readonly ViewBase<ListOfEntities<PlotOverlap>>.ViewValueProperty<PlotOverlapCorrectModule, int> CorrectedCountProperty =
			new ViewBase<ListOfEntities<PlotOverlap>>.ViewValueProperty<PlotOverlapCorrectModule, int>(nameof(CorrectedCount));

		public int CorrectedCount
		{
			get { return GetValue(CorrectedCountProperty); }
			private set { SetValue(CorrectedCountProperty, value); }
		}

		#endregion CorrectedCount

		[DependOn(nameof(CorrectedCount))]
		public string UncorrectedCountMessage
		{
			get
			{
				// Items still needing correction: for example 5 items with 3 corrected gives 2,
				// which takes the plural resource; 0 and 1 take the singular one.
				int count = CurrentItems.Count - CorrectedCount;
				string resource = count < 2 ? "Core.Map.SideBar.SideBar.FieldToCorrect" : "Core.Map.SideBar.SideBar.FieldsToCorrect";
				return ApplicationResources.Instance.GetString(resource, count);
			}
		}

		[DependOn(nameof(CorrectedCount))]
		public string CorrectedCountMessage
		{
			get
			{
				string resource = CorrectedCount < 2 ? "Core.Map.SideBar.SideBar.FieldCorrected" : "Core.Map.SideBar.SideBar.FieldsCorrected";
				return ApplicationResources.Instance.GetString(resource, CorrectedCount);
			}
		}

		public PlotOverlapCorrectModule()
		{
			_correcter = new OverlapCorrecter();
			_aspects = new Aspects();
			_syncMapSelection = new SyncMapSelection<PlotOverlapView>();
		}

		public bool Start()
		{
			_aspects.PVMapEngine = PVMapEngine;
			_correcter.MapEngine = PVMapEngine.Engine;
			_correcter.SheetId = PlotModule.MapCategorySheetView.SheetId;

			// With nothing to correct, the message is shown and Start returns before touching
			// selection, map mode or tools.
			List<IMapObjectView> correctables = _correcter.GetCorrectables(GetWorkingPlots());
			if (correctables.Count == 0)
			{
				DialogBox.ShowMessage("Core.Map.UIMapForm.UIMapForm.FieldOverlapNoErrors", MessageBoxButton.OK);
				return false;
			}
			// Snapshot taken before UnselectAll below, otherwise there would be nothing left to
			// restore.
			this._initialSelection = PlotModule.CurrentItems.SelectedItems.ToList();
			LoadViews(correctables);

			PlotModule.CurrentItems.MoveCurrentToPosition(-1);
			PlotModule.CurrentItems.UnselectAll();
			MainModule.MapMode = MapMode.EditingOverlap;

			// Passes the plot of every listed item to the plot module before any correction runs;
			// Validate later pairs this with AfterModifyMapObject and Cancel with CancelEdit.
			PlotModule.BeforeModifyMapObject(MapToolKind.Overlap, CurrentItems.Select(item => item.Plot));
			// Aspects must exist before their ids are used: every loaded geometry on the sheet
			// first gets the NotConcerned aspect, and the correcter receives the other three ids.
			_aspects.Create();
			SetAspects();

			_correcter.AspectCorrectedId = _aspects.Corrected.Id;
			_correcter.AspectUncorrectedId = _aspects.Uncorrected.Id;
			_correcter.AspectOverlapId = _aspects.Overlap.Id;
			// The correcter works directly on these list items through IOverlapCorrectable, so
			// state it writes shows up in the list.
			_correcter.Items = CurrentItems.Cast<IOverlapCorrectable>().ToList();
			_correcter.Start();
			// Seeds the count before any selection change can refresh it.
			CorrectedCount = _correcter.CorrectedCount;

			CurrentItems.SelectionChanged += CurrentItems_SelectionChanged;

			// The default select tool is switched off and replaced by one that only accepts
			// geometries of listed items; Stop reverses this.
			ToolManager.Select.Active = false;
			_selectTool = new ToolSelect(ToolManager);
			_selectTool.SelectionChanged += ToolSelect_SelectionChanged;
			_selectTool.Click += ToolSelect_Click;
			ToolManager.Add(_selectTool);
			// The lambda reads the dictionary field each time it is called, so it sees the index
			// built a few lines below.
			_selectTool.Selectable = geo => this._itemsMoIdIndexed.ContainsKey(geo.Id);
			_selectTool.SelectAlwaysOnTop = true;
			_selectTool.FlyOverAlwaysOnTop = true;
			_selectTool.TopOnly = true;
			_selectTool.Active = true;
			PVMapEngine.Selection.Tool = _selectTool;

			// ToDictionary throws if two items share a map object id.
			_itemsMoIdIndexed = CurrentItems.ToDictionary(item => item.MapObjectId);
			_syncMapSelection.ToolSelect = _selectTool;
			_syncMapSelection.ListView = CurrentItems;
			_syncMapSelection.GetMapObjectId = view => view.MapObjectId;
			// Unknown ids yield null instead of throwing.
			_syncMapSelection.GetEntityView = id => { _itemsMoIdIndexed.TryGetValue(id, out PlotOverlapView viewFound); return viewFound; };
			_syncMapSelection.Start();

			ZoomOnSelection();
			return true;
		}

		public void Cancel()
		{
			// Corrections are reverted before the plot edit is cancelled, then the session is torn
			// down.
			_correcter.UncorrectAll();
			PlotModule.CancelEdit();
			Stop();
		}

		public bool CanValidate()
		{
			return CurrentItems.Any(item => item.Updated);
		}

		public void Validate()
		{
			// Lazy query, evaluated again at each use below; the Updated flags are not changed in
			// this method, so each pass sees the same items.
			IEnumerable<PlotOverlapView> updatedItems = CurrentItems.Where(item => item.Updated);
			if (updatedItems.Any())
			{
				UpdateInputMode updateInputMode = UpdateInputMode.UpdateIfEqual;
				// The user is asked only when some updated plot's plan surface differs from its
				// surface; answering Yes forces UpdateAlways, anything else keeps UpdateIfEqual.
				if (updatedItems.Any(item => !item.Plot.PlotSurfaces.IsPlanSurfaceEqualSurface()))
				{
					if (DialogBox.ShowMessage("Core.Map.UIMapForm.UIMapForm.UpdateSurfaceMessage", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						updateInputMode = UpdateInputMode.UpdateAlways;
					}
				}
				// The id list has to be set before AfterModifyMapObject and the surface update,
				// and is cleared once the save is done.
				PlotModule.ModifiedMapObjectIds = updatedItems.Select(item => item.MapObjectId).ToList();
				PlotModule.AfterModifyMapObject();
				PlotModule.UpdateMapObjectSurfacesLengths(PlotModule.ModifiedMapObjectIds, updateInputMode);
				foreach (PlotOverlapView view in updatedItems)
				{
					// Each saved plot leaves edit mode before Save is called.
					view.Plot.EndEdit();
				}
				PlotModule.Save(true);
				PlotModule.ModifiedMapObjectIds.Clear();
			}

			// Plots left out of the save still leave edit mode.
			foreach (PlotOverlapView view in CurrentItems.Where(item => !item.Updated).ToList())
			{
				view.Plot.CancelEdit();
			}
			Stop();
		}

		public IMapModule MainModule
		{
			get
			{
				// A plot module that is not the main module reports through its parent for map
				// mode and engine.
				if (!PlotModule.IsMainModule)
				{
					return PlotModule.ParentModule;
				}
				return PlotModule;
			}
		}

		private PVMapEngine PVMapEngine => MainModule.PVMapEngine;

		private ToolManager ToolManager => PVMapEngine.ToolManager;

		private static PlotOverlap MakePlotOverlap(PlotView plot)
		{
			return new PlotOverlap
			{
				Id = plot.Id,
				MapObjectId = plot.MapObjectId,
				PlotName = plot.PlotDescription.Name,
			};
		}

		private void LoadViews(IEnumerable<IMapObjectView> views)
		{
			// Builds one PlotOverlap per plot, then links each resulting item back to its PlotView
			// by Id.
			CurrentEntities.LoadFrom(views.Cast<PlotView>().Select(item => MakePlotOverlap(item)).ToList());
			foreach (PlotOverlapView item in CurrentItems)
			{
				item.Plot = PlotModule.GetPlotView(item.Id);
			}
		}

		private void Stop()
		{
			// Aspects of all loaded sheet geometries are refreshed first, while the session
			// aspects still exist; they are deleted last.
			PlotModule.RefreshMapAspects(ToolManager.IO.GetIdGeometriesLoaded(PlotModule.MapCategorySheetView.SheetId).ToList());
			_syncMapSelection.Stop();
			_syncMapSelection.ToolSelect = null;
			_syncMapSelection.ListView = null;

			// The default tool is restored as the selection tool before the dedicated one is
			// detached and disposed.
			PVMapEngine.Selection.Tool = ToolManager.Select;
			_selectTool.Active = false;
			_selectTool.SelectionChanged -= ToolSelect_SelectionChanged;
			_selectTool.Click -= ToolSelect_Click;
			ToolManager.Remove(_selectTool);
			_selectTool.Dispose();
			_selectTool = null;
			ToolManager.Select.Active = true;

			CurrentItems.SelectionChanged -= CurrentItems_SelectionChanged;
			PlotModule.CurrentItems.UnselectAll();
			MainModule.MapMode = MapMode.Standard;
			// Brings back the plot selection saved in Start.
			PlotModule.CurrentItems.UpdateSelection(_initialSelection, Enumerable.Empty<PlotView>());
			_correcter.Stop();
			_aspects.Delete();
			_initialSelection = null;
		}

		private void SetAspects()
		{
			Guid sheetId = PlotModule.MapCategorySheetView.SheetId;
			ToolManager.Aspect.Affect(sheetId, ToolManager.IO.GetIdGeometriesLoaded(sheetId), _aspects.NotConcerned.Id);
		}

		private List<PlotView> GetWorkingPlots()
		{
			List<PlotView> result = GetWorkingPlots(PlotModule);
			if (!PlotModule.IsMainModule)
			{
				// Name order applies only when the plot module is not the main module; otherwise
				// the filtered list order is kept.
				result.Sort(new PlotViewNameComparer());
			}
			return result;
		}

		public static List<PlotView> GetWorkingPlots(InputPlotModule module)
		{
			int selectedCount = module.CurrentItems.SelectedItems.Count;
			List<PlotView> result = new List<PlotView>();
			for (int i = 0; i < module.CurrentItems.FilteredCount; i++)
			{
				PlotView plot = module.CurrentItems.GetItemView(i);
				// When nothing is selected, every filtered plot is examined, for example all 10 of
				// 10; otherwise only the selected ones are.
				if (selectedCount == 0 || plot.IsSelected)
				{
					// Only outdoor-crop plots that have a map object id are kept.
					if ((plot.PlotCrop.PVPlotKind == PVPlotKinds.OutdoorCrop) && !GuidHelper.IsNullOrEmpty(plot.MapObjectId))
					{
						result.Add(plot);
					}
				}
			}
			return result;
		}

		private class PlotViewNameComparer : IComparer<PlotView>
		{
			public int Compare(PlotView x, PlotView y)
			{
				// Culture-aware, case-insensitive name comparison.
				return string.Compare(x.PlotDescription.Name, y.PlotDescription.Name, StringComparison.CurrentCultureIgnoreCase);
			}
		}

		private void CurrentItems_SelectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Every list selection change re-runs the correcter, then refreshes the count and both
			// commands' enabled state.
			_correcter.Update();
			CorrectedCount = _correcter.CorrectedCount;
			CorrectCommand.Refresh();
			UncorrectCommand.Refresh();
		}

		private void ToolSelect_SelectionChanged(object sender, SelectEventArgs e)
		{
			// Only selection changes the user did not make directly on the map, such as those
			// coming from the list, move the view.
			if (!e.IsUserTriggered)
			{
				ZoomOnSelection();
			}
		}

		private void ToolSelect_Click(object sender, ToolSelect.ClickEventArgs e)
		{
			// The popup is opened only for a single click that hits more than one map object.
			if (e.Ids.Count <= 1)
			{
				return;
			}
			if (e.ClickCount != 1)
			{
				return;
			}
			// Posted to the dispatcher so it runs after the current click handling ends.
			Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
			{
				List<IMapObjectView> views = PlotModule.GetIMapObjectViews(e.Ids).ToList();
				foreach (IMapObjectView view in views)
				{
					// Each candidate is flagged with whether the tool currently has it selected.
					view.IsCancelableSelected = _selectTool.IsSelected(view.MapObjectId);
				}
				PlotModule.OverlapMapObjectSelecteds = views;
				PlotModule.IsDoubleClickOverlapPopupOpen = false;
				PlotModule.IsOverlapPopupOpen = true;
			}));
		}

		private void ZoomOnSelection()
		{
			// Zooms to the selected items, or to all items when none is selected.
			IEnumerable<IOverlapCorrectable> toolTrace = CurrentItems.SelectedItems.Any() ? CurrentItems.SelectedItems : CurrentItems;
			ToolManager.Zoom.ZoomToFitGeometries(_correcter.SheetId, toolTrace.Select(item => item.MapObjectId));
		}

		private void CorrectCommand_CanExecute(ViewCommandCanExecuteEventArgs<PlotOverlapCorrectModule> e)
		{
			// Enabled while at least one selected item is not yet Corrected.
			e.CanExecute = CurrentItems.SelectedItems.Any(item => item.State != CorrectionStates.Corrected);
		}

		private void CorrectCommand_Execute()
		{
			_correcter.Correct();
			CurrentItems.UnselectAll();
		}

		private void UncorrectCommand_CanExecute(ViewCommandCanExecuteEventArgs<PlotOverlapCorrectModule> e)
		{
			e.CanExecute = CurrentItems.SelectedItems.Any(item => item.Updated);
		}

		private void UncorrectCommand_Execute()
		{
			// Repeats the CanExecute condition so a direct call with no updated selected item does
			// nothing.
			if (!CurrentItems.Any(item => item.IsSelected && item.Updated))
			{
				return;
			}
			_correcter.Uncorrect();
			CurrentItems.UnselectAll();
		}
	}
}
