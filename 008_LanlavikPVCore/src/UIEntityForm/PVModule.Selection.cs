using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Tools;
using static Lanlavik.IC.Core.Tools.ToolSelect;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Map.PrintingZone;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Threading;
using Lanlavik.Windows.Input;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.UIEntityForm
{
    /// <summary>
    /// Base class for all modules in PV application.
    /// Every module is in charge of managing a list of visual entities
    /// and offers several property to make its work easier.
    /// </summary>
    /// <typeparam name="TEntity">The managed entity class</typeparam>
    /// <typeparam name="TEntityView">The managed visual entity class</typeparam>
    public abstract partial class PVModule<TEntity, TEntityView>
        : Lanlavik.Windows.Data.UIListModule<TEntity, TEntityView>, IPVModule, Lanlavik.PV.Core.Map.UIMapForm.IMapModule
        where TEntity : class
        where TEntityView : Lanlavik.Windows.Data.Internal.ViewBase<TEntity>
    {
        #region Get module

        private Lanlavik.PV.Core.Map.SIE.InputSIEModule GetSIEModule()
        {
            if (_sIEModule == null)
            {
                // Created only once, on first access. The wiring and LoadData below run only for a
                // new instance, and later calls return the cached module unchanged.
                _sIEModule = InstanceFor<Lanlavik.PV.Core.Map.SIE.InputSIEModule>(Lanlavik.PV.Core.Map.SIE.InputSIEModule.Description);
                _sIEModule._businessFilterModule = MapModeFilterModule.SIEFilterModule;
                _sIEModule.ParentModule = this;
                _sIEModule.IsModeMapAllowed = true;
                _sIEModule.LookupModuleSheet = LookupActiveSheet;
                _sIEModule.ShowModale += CurrentModule_ShowModale;

                // Data is loaded before the id cache is built, and the cache must exist before map
                // events are hooked. Filtered is turned off so every loaded item shows on this
                // secondary layer.
                _sIEModule.LoadData();
                _sIEModule.InitDicMapObjectView();
                _sIEModule.CurrentItems.Filtered = false;
                _sIEModule.InitializeSecondaryMapEvent();
                // Init the legend translation
                _sIEModule.RefreshLegend();
            }
            return _sIEModule;
        }

        private Lanlavik.PV.Core.Map.SNA.InputSnaModule GetSnaModule()
        {
            if (_snaModule == null)
            {
                _snaModule = InstanceFor<Lanlavik.PV.Core.Map.SNA.InputSnaModule>(Lanlavik.PV.Core.Map.SNA.InputSnaModule.Description);

                _snaModule.ParentModule = this;
                _snaModule.IsModeMapAllowed = true;
                _snaModule.LookupModuleSheet = LookupActiveSheet;
                _snaModule.ShowModale += CurrentModule_ShowModale;
                // The filter sheet and the module both get the parent's default filter before the
                // first load, so the first load already uses it.
                _snaModule.Filter.DefaultFilterSettings = DefaultFilter;
                _snaModule.DefaultFilter = DefaultFilter;

                _snaModule.LoadData();
                _snaModule.InitDicMapObjectView();
                _snaModule.CurrentItems.Filtered = false;
                _snaModule.InitializeSecondaryMapEvent();
                // Init the legend translation
                _snaModule.RefreshLegend();
            }
            return _snaModule;
        }

        private Lanlavik.PV.Core.Map.ZDH.InputZDHModule GetZDHModule()
        {
            if (_zdhModule == null)
            {
                _zdhModule = InstanceFor<Lanlavik.PV.Core.Map.ZDH.InputZDHModule>(Lanlavik.PV.Core.Map.ZDH.InputZDHModule.Description);

                _zdhModule.ParentModule = this;
                _zdhModule.IsModeMapAllowed = true;
                _zdhModule.LookupModuleSheet = LookupActiveSheet;
                _zdhModule.ShowModale += CurrentModule_ShowModale;
                _zdhModule.DefaultFilter = DefaultFilter;

                _zdhModule.LoadData();
                _zdhModule.InitDicMapObjectView();
                _zdhModule.CurrentItems.Filtered = false;
                _zdhModule.InitializeSecondaryMapEvent();
                // Init the legend translation
                _zdhModule.RefreshLegend();
            }
            return _zdhModule;
        }

        private Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZoneModule GetPrintingZoneModule()
        {
            if (_printingZoneModule == null)
            {
                _printingZoneModule = InstanceFor<Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZoneModule>(Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZoneModule.Description);

                _printingZoneModule.ParentModule = this;
                _printingZoneModule.IsModeMapAllowed = true;
                _printingZoneModule.LookupModuleSheet = LookupActiveSheet;
                _printingZoneModule.ShowModale += CurrentModule_ShowModale;
                _printingZoneModule.DefaultFilter = DefaultFilter;

                _printingZoneModule.LoadData();
                _printingZoneModule.InitDicMapObjectView();
                _printingZoneModule.CurrentItems.Filtered = false;
                _printingZoneModule.InitializeSecondaryMapEvent();
                // Init the legend translation
                _printingZoneModule.RefreshLegend();
            }
            return _printingZoneModule;
        }

        /// <summary>
        /// Called to show the map filter
        /// </summary>
        public event EventHandler<ShowMapFilterEventArgs> ShowMapFilter;

        /// <summary>
        /// The onshowMapFilter
        /// </summary>
        /// <param name="sender">Filter sender</param>
        /// <param name="e">Event argument of the filter</param>
        protected void OnShowMapFilter(object sender, ShowMapFilterEventArgs e)
        {
            ShowMapFilter?.Invoke(sender, e);
        }

        /// <summary>
        /// Load data in plotModule. <br />
        /// If this load returns false, the user will edit the current filter a new loading will be done. <br />
        /// This currently happens when there are too many elements for the current filter
        /// </summary>
        /// <returns>True, false if page is shrink</returns>
        private bool LoadPlotModule()
        {
            // LoadData returns false when too many items match the filter. The user is then shown
            // the filter in error mode to narrow it, and loading is retried until it succeeds.
            while (!_plotModule.LoadData())
            {
                var eventArg = new ShowMapFilterEventArgs()
                {
                    InError = true,
                    CurrentSheetBusinessKindKind = SheetBusinessKindKind.PlotMark
                };
                OnShowMapFilter(this, eventArg);
                // Returns false when the user cancels the filter, or when the module was released
                // while the filter was open. Without this, the loop would keep showing the filter.
                if (eventArg.Cancel || _plotModule == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Load data in fertiModule. <br />
        /// If this load returns false, the user will edit the current filter a new loading will be done. <br />
        /// This currently happens when there are too many elements for the current filter
        /// </summary>
        /// <returns>True, false if page is shrink</returns>
        private bool LoadFertiModule()
        {
            while (!_fertiModule.LoadData(Common.Fertilizing.FertiPlotInfoLevels.Alrarix))
            {
                var eventArg = new ShowMapFilterEventArgs()
                {
                    InError = true,
                    CurrentSheetBusinessKindKind = SheetBusinessKindKind.Fertiliz
                };
                OnShowMapFilter(this, eventArg);
                if (eventArg.Cancel || _fertiModule == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Load data in isletModule. <br />
        /// If this load returns false, the user will edit the current filter a new loading will be done. <br />
        /// This currently happens when there are too many elements for the current filter
        /// </summary>
        /// <returns>True, false if page is shrink</returns>
        private bool LoadIsletModule()
        {
            while (!_isletModule.LoadData())
            {
                var eventArg = new ShowMapFilterEventArgs()
                {
                    InError = true,
                    CurrentSheetBusinessKindKind = SheetBusinessKindKind.ALRARIX
                };
                OnShowMapFilter(this, eventArg);
                if (eventArg.Cancel || _isletModule == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Load data in plantedGrapeModule. <br />
        /// If this load returns false, the user will edit the current filter a new loading will be done. <br />
        /// This currently happens when there are too many elements for the current filter
        /// </summary>
        /// <returns>True, false if page is shrink</returns>
        private bool LoadPlantedGrapeModule()
        {
            // The planted-grape filter is a copy derived from the plot filter, so it has to be
            // rebuilt after each filter edit. Without that, the retry would reuse the old
            // criteria.
            var plantedGrapeFilter = PlantedGrapeFilter.CreateFrom(((Lanlavik.Windows.Data.UIItemModule<PlotFilter, Parcels.Plot.PlotBusinessFilter.PlotFilterView, Lanlavik.Windows.Data.UIItemModuleManager>)this.MapModeFilterModule.PlotFilterModule).CurrentEntity);
            while (!_plantedGrapeModule.LoadData(plantedGrapeFilter))
            {
                var eventArg = new ShowMapFilterEventArgs()
                {
                    InError = true,
                    CurrentSheetBusinessKindKind = SheetBusinessKindKind.PlantedGrape
                };
                OnShowMapFilter(this, eventArg);
                if (eventArg.Cancel || _plantedGrapeModule == null)
                {
                    return false;
                }
                // Rebuilt from the plot filter the user just edited, before the next load attempt.
                plantedGrapeFilter = PlantedGrapeFilter.CreateFrom(((Lanlavik.Windows.Data.UIItemModule<PlotFilter, Parcels.Plot.PlotBusinessFilter.PlotFilterView, Lanlavik.Windows.Data.UIItemModuleManager>)this.MapModeFilterModule.PlotFilterModule).CurrentEntity);
            }

            return true;
        }

        /// <summary>
        /// Load data in RPGisletModule. <br />
        /// If this load returns false, the user will edit the current filter a new loading will be done. <br />
        /// This currently happens when there are too many elements for the current filter
        /// </summary>
        /// <returns>True, false if page is shrink</returns>
        private bool LoadALRARIXIsletModule()
        {
            while (!_rPGisletModule.LoadData())
            {
                var eventArg = new ShowMapFilterEventArgs()
                {
                    InError = true,
                    CurrentSheetBusinessKindKind = SheetBusinessKindKind.Islet
                };
                OnShowMapFilter(this, eventArg);
                if (eventArg.Cancel || _rPGisletModule == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Load data in cadastralPlotModule. <br />
        /// If this load returns false, the user will edit the current filter a new loading will be done. <br />
        /// This currently happens when there are too many elements for the current filter
        /// </summary>
        /// <returns>True, false if page is shrink</returns>
        private bool LoadCadastralePlotModule()
        {
            while (!_cadastralPlotModule.LoadData())
            {
                var eventArg = new ShowMapFilterEventArgs()
                {
                    InError = true,
                    CurrentSheetBusinessKindKind = SheetBusinessKindKind.CadastralPlot
                };
                OnShowMapFilter(this, eventArg);
                if (eventArg.Cancel || _cadastralPlotModule == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Load data in spreadingUnitModule. <br />
        /// If this load returns false, the user will edit the current filter a new loading will be done. <br />
        /// This currently happens when there are too many elements for the current filter
        /// </summary>
        /// <returns>True, false if page is shrink</returns>
        private bool LoadSpreadingUnitModule()
        {
            while (!_spreadingUnitModule.LoadData())
            {
                var eventArg = new ShowMapFilterEventArgs()
                {
                    InError = true,
                    CurrentSheetBusinessKindKind = SheetBusinessKindKind.SpreadingUnit
                };
                OnShowMapFilter(this, eventArg);
                if (eventArg.Cancel || _spreadingUnitModule == null)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Get module

        #region PVModule events

        private void CurrentModule_ShowModale(object sender, Map.UIMapForm.ShowModaleEventArgs e)
        {
            OnShowModale(e);
        }

        private void CurrentModule_ShowCutModale(object sender, Lanlavik.PV.Core.Map.UIMapForm.CutEventArgs e)
        {
            OnShowCutModale(sender, e);
        }

        #endregion PVModule events

        #region UIMapForm

        /// <summary>
        /// Get IMapObjectView by MapObjectId
        /// </summary>
        /// <param name="mapObjectIds">MapObjectId collection</param>
        /// <returns>IMapObjectView collection</returns>
        public IEnumerable<IMapObjectView> GetIMapObjectViews(IEnumerable<Guid> mapObjectIds)
        {
            return mapObjectIds.Select(id =>
            {
                return GetIMapObjectView(id);
            }).Where(item => item != null);
        }

        /// <summary>
        /// Get IMapObjectView by MapObjectId
        /// </summary>
        /// <param name="mapObjectId">The MapObjectId</param>
        /// <returns>The IMapObjectView</returns>
        public IMapObjectView GetIMapObjectView(Guid mapObjectId)
        {
            IMapObjectView mapObjectView;
            // The dictionary is a cache that can lag behind CurrentItems. On a miss, the loop
            // below scans the list and adds every view it passes, stopping at the first match, so
            // a miss costs one partial scan and later lookups find those views directly.
            if (_dicMapObjectView.TryGetValue(mapObjectId, out mapObjectView))
            {
                return mapObjectView;
            }
            foreach (TEntityView item in CurrentItems)
            {
                IMapObjectView iMapObjectView = item as IMapObjectView;
                // Views without a map object (Guid.Empty) are never cached. Only the first view
                // seen for each id is kept, so a duplicate id always resolves to the earlier item.
                if (iMapObjectView.MapObjectId != Guid.Empty && !_dicMapObjectView.ContainsKey(iMapObjectView.MapObjectId))
                {
                    _dicMapObjectView.Add(iMapObjectView.MapObjectId, iMapObjectView);
                }
                if (iMapObjectView.MapObjectId == mapObjectId)
                {
                    return iMapObjectView;
                }
            }

            // Returns null when no view carries this id, for example a shape that belongs to
            // another layer. Callers must filter out or check for null.
            return null;
        }

        /// <summary>
        /// Init the dictionary with key=>mapObjectId value=> IMapObjectView
        /// </summary>
        protected void InitDicMapObjectView()
        {
            // Rebuilds the cache from scratch. Call it after CurrentItems is reloaded, or stale
            // views would still be returned by id.
            _dicMapObjectView.Clear();
            foreach (TEntityView item in CurrentItems)
            {
                IMapObjectView mapObjectView = item as IMapObjectView;
                if (mapObjectView.MapObjectId != Guid.Empty && !_dicMapObjectView.ContainsKey(mapObjectView.MapObjectId))
                {
                    _dicMapObjectView.Add(mapObjectView.MapObjectId, mapObjectView);
                }
            }
        }

        /// <summary>
        /// Gets the nature of the selecteds elements on the map
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public SelectionContentKind SelectionContentKind
        {
            get
            {
                // The current item sets the starting kind. Each selected item is then compared
                // with it. The checks go in order: disassociable gives OUTTAKE, trace gives
                // FOLLOWING, otherwise INTAKE.
                SelectionContentKind toreturn = SelectionContentKind.UNDEFINED;
                if (CurrentItems.CurrentItem != null)
                {
                    if (GetCurrentTraceView().IsDisassociable) toreturn = SelectionContentKind.OUTTAKE;
                    else if (GetCurrentTraceView().IsTrace) toreturn = SelectionContentKind.FOLLOWING;
                    else if (!GetCurrentTraceView().IsDisassociable) toreturn = SelectionContentKind.INTAKE;
                }

                foreach (TEntityView item in CurrentItems.SelectedItems)
                {
                    ITraceView iMapObjectView = item as ITraceView;

                    // The first selected item sets the kind only when there is no current item.
                    // Otherwise the current item's kind is the reference.
                    if (toreturn == SelectionContentKind.UNDEFINED)
                    {
                        if (iMapObjectView.IsDisassociable) toreturn = SelectionContentKind.OUTTAKE;
                        else if (iMapObjectView.IsTrace) toreturn = SelectionContentKind.FOLLOWING;
                        else if (!iMapObjectView.IsDisassociable) toreturn = SelectionContentKind.INTAKE;
                    }
                    else
                    {
                        // The first item that does not match the reference kind returns MIXED at
                        // once. An INTAKE reference breaks only on a disassociable item, so a
                        // trace item mixed with intake items is not reported as MIXED.
                        if (toreturn == SelectionContentKind.FOLLOWING && !iMapObjectView.IsTrace) return SelectionContentKind.MIXED;
                        if (toreturn == SelectionContentKind.OUTTAKE && !iMapObjectView.IsDisassociable) return SelectionContentKind.MIXED;
                        if (toreturn == SelectionContentKind.INTAKE && iMapObjectView.IsDisassociable) return SelectionContentKind.MIXED;
                    }
                }

                // With no current item and no selection, this returns UNDEFINED.
                return toreturn;
            }
        }

        /// <summary>
        /// Move the current item to item with the specified MapObjectId
        /// </summary>
        /// <param name="mapObjectId">The MapObjectId</param>
        /// <returns></returns>
        public bool MoveCurrentToMapObjectId(Guid mapObjectId)
        {
            TEntityView entityView = this.CurrentItems.FirstOrDefault(item => (item as Lanlavik.PV.Core.Map.UIMapForm.IMapObjectView).MapObjectId == mapObjectId);
            return entityView != null && CurrentItems.MoveCurrentTo(entityView);
        }

        /// <summary>
        /// Move the current item to the item with the position in param
        /// </summary>
        /// <param name="pos">The desired position</param>
        /// <returns></returns>
        public bool MoveCurrentToPosition(int pos)
        {
            return this.CurrentItems.MoveCurrentToPosition(pos);
        }

        /// <summary>
        /// Move the current item to the desired view
        /// </summary>
        /// <param name="view">The <see cref="IMapObjectView">View</see></param>
        /// <returns></returns>
        public bool MoveCurrentTo(IMapObjectView view)
        {
            return this.CurrentItems.MoveCurrentTo(view as TEntityView);
        }

        public void SetSelection(HashSet<Guid> ids, Guid? currentId, Func<TEntityView, Guid> getId)
        {
            List<TEntityView> selectedItems = new List<TEntityView>();
            List<TEntityView> unselectedItems = new List<TEntityView>();
            TEntityView currrentEntityView = default(TEntityView);
            foreach (TEntityView item in CurrentItems)
            {
                Guid itemId = getId(item);

                if (ids.Contains(itemId))
                {
                    selectedItems.Add(item);
                }
                else
                {
                    unselectedItems.Add(item);
                }

                if (currentId == itemId)
                {
                    currrentEntityView = item;
                }
            }

            // The item whose id equals currentId becomes current, even if that id is not in ids.
            // Otherwise the first selected item in list order is used. With nothing selected, the
            // current position is cleared (-1).
            if (currrentEntityView != null)
            {
                (this.CurrentItems as UIItemCollection<TEntityView>).MoveCurrentTo(currrentEntityView);
            }
            else
            {
                if (selectedItems.Count > 0)
                {
                    (this.CurrentItems as UIItemCollection<TEntityView>).MoveCurrentTo(selectedItems[0]);
                }
                else
                {
                    (this.CurrentItems as UIItemCollection<TEntityView>).MoveCurrentToPosition(-1);
                }
            }

            // Selection is applied once, in bulk, after the current item is moved, instead of item
            // by item.
            CurrentItems.UpdateSelection(selectedItems, unselectedItems);
        }

        public void InitSelection()
        {
            if (IsMapMode)
            {
                foreach (TEntityView item in CurrentItems)
                {
                    var iMapObjectView = item as IMapObjectView;
                    // A selected item with no map object cannot be shown on the map, so its
                    // selection is dropped. Every other selected item is pushed to the map one by
                    // one.
                    if (iMapObjectView.IsSelected && iMapObjectView.MapObjectId == Guid.Empty)
                    {
                        iMapObjectView.IsSelected = false;
                    }
                    else if (iMapObjectView.IsSelected)
                    {
                        SelectCarto(new List<Guid>() { iMapObjectView.MapObjectId });
                    }
                }
            }
        }

        private void IsSelectedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TEntity, EntityViewBase<TEntity>, bool> e)
        {
            Guid selectId = (e.EntityView as Lanlavik.PV.Core.Map.UIMapForm.IMapObjectView).MapObjectId;

            // When the current item itself is deselected, and only when this module has a parent
            // module, the current position moves to the most recently selected item, or to -1 when
            // nothing is selected. The map is not touched in this branch.
            if (CurrentItems != null && CurrentItems.CurrentItem != null
                && CurrentItems.CurrentItem == e.EntityView)
            {
                if (!e.EntityView.IsSelected && _parentModule != null)
                {
                    if (CurrentItems.SelectedItems.Count > 0)
                    {
                        CurrentItems.MoveCurrentTo(CurrentItems.SelectedItems[CurrentItems.SelectedItems.Count - 1]);
                    }
                    else
                    {
                        CurrentItems.MoveCurrentToPosition(-1);
                    }
                }
            }
            else
            {
                // A selection made while there is no current item gives it a current item: the
                // last selected one.
                if (CurrentItems.CurrentItem == null && CurrentItems.SelectedItems.Count > 0 && _parentModule != null)
                {
                    CurrentItems.MoveCurrentTo(CurrentItems.SelectedItems[CurrentItems.SelectedItems.Count - 1]);
                }
                // Items without a map object change only the list selection and are never sent to
                // the map.
                if (selectId != Guid.Empty && e.EntityView.IsSelected)
                {
                    SelectCarto(selectId.Yield());
                }
                else if (selectId != Guid.Empty)
                {
                    UnselectCarto(selectId.Yield());
                }
            }
        }

        /// <summary>
        /// Select These items in map
        /// </summary>
        /// <param name="idsToSelect"></param>
        internal void SelectCarto(IEnumerable<Guid> idsToSelect)
        {
            // The lock must be taken before the map selection changes, and the finally block
            // releases it even if the selection throws. If it were left set, every later map
            // selection by the user would be ignored.
            Map.UIMapForm.UIMapHelper.LockMapSelectionChanged();
            try
            {
                // After the module is closed, the map is no longer driven from here, but the lock
                // is still taken and released so the pairing stays balanced.
                if (!_isClosed)
                {
                    ToolManager.Select.Select(idsToSelect);
                }
            }
            finally
            {
                Map.UIMapForm.UIMapHelper.UnlockMapSelectionChanged();
            }
        }

        /// <summary>
        /// UnSelect These items in Carto
        /// </summary>
        /// <param name="idsToUnselect"></param>
        private void UnselectCarto(IEnumerable<Guid> idsToUnselect)
        {
            Map.UIMapForm.UIMapHelper.LockMapSelectionChanged();
            try
            {
                ToolManager.Select.Unselect(idsToUnselect);
            }
            finally
            {
                Map.UIMapForm.UIMapHelper.UnlockMapSelectionChanged();
            }
        }

        private void SelectManager_SelectionChanged(object sender, SelectEventArgs e)
        {
            // SelectCarto and UnselectCarto set this lock while they push a selection to the map.
            // Without this check, the map's SelectionChanged would come back into
            // MapSelectionChanged and apply the same change to the list again, looping between
            // list and map.
            if (Map.UIMapForm.UIMapHelper.IsMapSelectionChangedLocked)
            {
                return;
            }
            if (CurrentModule != null)
            {
                CurrentModule.MapSelectionChanged(e);
            }
        }

        /// <summary>
        /// SelectionChanged from map => selection changed in carto
        /// </summary>
        /// <param name="e">The <see cref="SelectEventArgs">Event argument list</see></param>
        public virtual void MapSelectionChanged(SelectEventArgs e)
        {
            try
            {
                Wait.EnableWaitStatus();
                List<IMapObjectView> itemsToUnselect = GetIMapObjectViews(e.IdsUnselect).ToList();
                List<IMapObjectView> itemsToSelect = GetIMapObjectViews(e.IdsSelect).ToList();

                // Nothing to do when none of the map ids resolve to views of this module.
                // Returning here still runs the finally block, so the wait status is always
                // disabled.
                if (EnumerableHelper.IsEmpty(itemsToSelect) && EnumerableHelper.IsEmpty(itemsToUnselect))
                {
                    return;
                }

                // The current item is set before the list selection is updated, so the current
                // item is already one of the map's selected shapes when selection handlers run.
                InitCurrentItem();
                CurrentItems.UpdateSelection(itemsToSelect, itemsToUnselect);

                if (PVMapEngine.Content.Selection.Count == 0)
                {
                    MainModule.Legend.UnckeckAll();
                }
            }
            finally
            {
                Wait.DisableWaitStatus();
            }
        }

        /// <summary>
        /// Initialize the current Item base on selection in map
        /// </summary>
        private void InitCurrentItem()
        {
            // An empty map selection clears the current item. A current item that is no longer
            // selected on the map is replaced by the view of the first selected shape, but only if
            // this module owns that shape.
            if (PVMapEngine.Content.Selection.Count == 0)
            {
                CurrentItems.MoveCurrentToPosition(-1);
            }
            else if (CurrentItems.CurrentItem == null || !PVMapEngine.ToolManager.Select.IsSelected((CurrentItems.CurrentItem as IMapObjectView).MapObjectId))
            {
                IMapObjectView iView = GetIMapObjectView(PVMapEngine.Content.Selection.First().Id);
                if (iView != null)
                {
                    CurrentItems.MoveCurrentTo(iView as TEntityView);
                }
            }
        }

        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<TEntityView> e)
        {
            // Moving the current item always selects its shape on the map. The old item's shape is
            // removed from the map only if that item is not selected in the list and is not the
            // same object as the new one.
            Guid newId = e.NewCurrentItem != null ? (e.NewCurrentItem as IMapObjectView).MapObjectId : Guid.Empty;
            if (newId != Guid.Empty) SelectCarto(newId.Yield());

            IMapObjectView imapObjectView = e.OldCurrentItem as IMapObjectView;
            if (e.OldCurrentItem != null && !imapObjectView.IsSelected)
            {
                Guid oldId = imapObjectView.MapObjectId;
                if (oldId != Guid.Empty && newId != oldId)
                {
                    UnselectCarto(oldId.Yield());
                }
            }

            ((ExtendedCommand)DeleteCommand).Refresh();
        }

        /// <summary>
        /// Select current item
        /// </summary>
        public void SelectCurrentItem()
        {
            if (CurrentModule == null)
            {
                return;
            }
            IMapObjectView iMapObjectView = CurrentModule.GetCurrentMapObjectView();
            if (iMapObjectView != null)
            {
                iMapObjectView.IsSelected = true;
            }
        }

        private void SelectManager_Click(object sender, ClickEventArgs e)
        {
            if (CurrentModule == null)
            {
                return;
            }

            // A click counts as a double click only when it comes within the system double-click
            // time of the previous click and Ctrl is not held. With Ctrl held, two quick clicks
            // stay two single clicks, so multi-selection is not turned into opening a record.
            bool isDblClick = ((DateTime.UtcNow - _dateClick).TotalMilliseconds < SystemInformation.DoubleClickTime
                && (Keyboard.Modifiers & ModifierKeys.Control) == 0);
            // The timestamp is updated on every click, so a third quick click counts as a double
            // click again, measured from the second click.
            _dateClick = DateTime.UtcNow;

            CurrentModule.MapClicked(e, isDblClick);
        }

        /// <summary>
        ///  Actions after click event in map
        /// </summary>
        /// <param name="e">The event to pass</param>
        /// <param name="isDblClick">Is it a double click ?</param>
        public virtual void MapClicked(ClickEventArgs e, bool isDblClick)
        {
            // Several ids means overlapping shapes were clicked. The popup work is posted to the
            // dispatcher so it runs after the current click has been fully handled.
            if (e.Ids.Count > 1)
            {
                // This is captured before posting, since CanOpenModale can be different by the
                // time the posted action runs.
                bool showDoubleClickOverlapPopupOpen = isDblClick && CanOpenModale;
                Dispatcher.CurrentDispatcher
                  .BeginInvoke(new System.Action(() =>
                  {
                      OverlapMapObjectSelecteds = GetIMapObjectViews(e.Ids).ToList();
                      IsDoubleClickOverlapPopupOpen = IsOverlapPopupOpen = false;
                      // Several ids can resolve to fewer than two views here, because ids owned by
                      // other layers are dropped. No popup is shown for fewer than two.
                      if (OverlapMapObjectSelecteds.Count < 2) return;

                      if (showDoubleClickOverlapPopupOpen)
                      {
                          IsDoubleClickOverlapPopupOpen = true;
                      }
                      else
                      {
                          // The choice popup works on a copy of each item's selection state
                          // (IsCancelableSelected). The real map selection changes only when
                          // ValidateCancelableSelection runs.
                          InitCancelableSelection(OverlapMapObjectSelecteds);
                          IsOverlapPopupOpen = true;
                      }
                  }), null);
            }
            else if (e.Ids.Count == 1 && isDblClick && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                // Pending edits must be saved before another record is opened. If the save fails
                // or is refused, the double click does nothing.
                if (EditState != EditState.Unchanged && !Manager.SaveExecutedDefault(this))
                {
                    return;
                }
                // The form opens only if the clicked shape belongs to this module and it became
                // the current item.
                if (MoveCurrentToMapObjectId(e.Ids.First()) && CanOpenModale)
                {
                    OpenModale();
                }
            }
        }

        /// <summary>
        /// Can we open the modale in this module ?
        /// </summary>
        public virtual bool CanOpenModale { get { return true; } }

        private void InitCancelableSelection(IEnumerable<IMapObjectView> toInit)
        {
            foreach (var item in toInit)
            {
                item.IsCancelableSelected = item.IsSelected;
            }
        }

        public virtual void ValidateCancelableSelection()
        {
            // Overlap items that are ticked are selected and the others are unselected, in one map
            // update.
            PVMapEngine.Selection.Tool.Update(OverlapMapObjectSelecteds.Where(item => item.IsCancelableSelected).Select(item => item.MapObjectId),
                                          OverlapMapObjectSelecteds.Where(item => !item.IsCancelableSelected).Select(item => item.MapObjectId),
                                          true);
        }

        #region Properties

        /// <summary>
        ///   Gets or sets the OverlapMapObjectSelecteds for currentModule
        /// </summary>
        public List<IMapObjectView> OverlapMapObjectSelecteds
        {
            get
            {
                return _overlapMapObjectSelecteds;
            }

            set
            {
                this._overlapMapObjectSelecteds = value;
                this.RaisePropertyChanged(nameof(OverlapMapObjectSelecteds));
            }
        }

        /// <summary>
        ///     Get or Set if the olverlap popup is open
        /// </summary>
        public bool IsOverlapPopupOpen
        {
            get
            {
                return _isOverlapPopupOpen;
            }

            set
            {
                this._isOverlapPopupOpen = value;
                this.RaisePropertyChanged(nameof(IsOverlapPopupOpen));
            }
        }

        #endregion Properties

        #endregion UIMapForm
    }
}
