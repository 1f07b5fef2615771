/*
 * Keeps the map side of a PV module in step with the active sheet: it resolves the sheet,
 * configures tools and toolbar, picks the sub-module that handles the sheet, and builds the
 * business filters used when sheets load. When the active sheet id changes, OnActiveSheetChanged
 * looks up the sheet, sets up the select and zoom tools and calls RefreshModule. RefreshModule
 * detaches and clears every cached sub-module field that is set, then InitCurrentModule chooses
 * the new CurrentModule from the sheet's business kind. RefreshMap runs the same refresh between
 * unloading and reloading sheets. Closed and the Refresh helpers remove the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map.Config;
using System.Windows;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.ToolBar;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.UIEntityForm
{
    public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule where TEntity : class where TEntityView : ViewBase<TEntity>
    {
        /// <summary>
        /// Detaches this module's handlers for current-item changes, item deletion, collection
        /// changes and selection changes. Removing with a newly created delegate works because
        /// delegates compare equal by target and method. IsSelectedProperty is reached through the
        /// EntityViewBase type rather than an instance, so a handler left on its Changed event
        /// would keep this module reachable.
        /// </summary>
        private void RemoveSecondaryMapEvent()
        {
            CurrentItemsProperty.CurrentItemChange -= new EventHandler<CurrentItemChangeEventArgs<TEntityView>>(CurrentItemsProperty_CurrentItemChange);
            CurrentItemsProperty.DeleteItems -= new EventHandler<DeleteItemsEventArgs<TEntityView>>(CurrentItemsProperty_DeleteItems);
            CurrentItems.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CurrentItems_CollectionChanged);
            EntityViewBase<TEntity>.IsSelectedProperty.Changed -= new EventHandler<UpdatablePropertyChangedEventArgs<TEntity, EntityViewBase<TEntity>, bool>>(IsSelectedProperty_Changed);
        }

        /// <summary>
        /// With no MapEngine this returns at once, so _isClosed stays false and no handler is
        /// removed. Otherwise it marks the module closed, unhooks the aspect, sheet-tool and
        /// select-tool events, unhooks Created and Modified on each tool in ToolManager.Tools, and
        /// then removes the secondary events.
        /// </summary>
        public void Closed()
        {
            if (MapEngine == null) return;
            _isClosed = true;
            AspectDataProvider.AspectsModified -= new EventHandler<AspectDataProvider.AspectsModifiedEventArgs>(AspectDataProvider_AspectsModified);
            ToolManager.Sheet.PropertyChanged -= new PropertyChangedEventHandler(ToolSheet_PropertyChanged);
            ToolManager.Select.SelectionChanged -= new EventHandler<SelectEventArgs>(SelectManager_SelectionChanged);
            ToolManager.Select.Click -= new EventHandler<ToolSelect.ClickEventArgs>(SelectManager_Click);
            foreach (Tool tool in ToolManager.Tools)
            {
                tool.Created -= new EventHandler<IdsEventArgs>(MapObjectManager_Created);
                tool.Modified -= new EventHandler<IdsEventArgs>(MapObjectManager_Modified);
            }
            RemoveSecondaryMapEvent();
        }

        /// <summary>
        /// Hook that InitCurrentModule calls on the outgoing module when CurrentModule changes to a
        /// different instance; empty here so subclasses may override it.
        /// </summary>
        public virtual void WasCurrentModule()
        {
        }

        /// <summary>
        /// Hook that InitCurrentModule calls on the incoming module when CurrentModule changes to a
        /// different instance; empty by default.
        /// </summary>
        public virtual void BecomeCurrentModule()
        {
        }

        /// <summary>
        /// Reacts to a new ActiveSheetId. LookupActiveSheet must be set before RefreshModule,
        /// because InitCurrentModule, IsSheetActive and the tool settings all read it.
        /// </summary>
        private void OnActiveSheetChanged()
        {
            // Guid.Empty means there is no sheet, so nothing changes and no wait status is shown.
            if (ActiveSheetId == Guid.Empty) return;
            Wait.ShowWaitStatus();
            LookupActiveSheet = GetLookupSheet(ActiveSheetId);
            // An id the provider does not resolve leaves LookupActiveSheet null and stops here,
            // before the tools, the module or the toolbar are updated.
            if (LookupActiveSheet == null) return;
            // Whether the select tool is active depends only on the sheet's business kind.
            ToolManager.Select.Active = UIMapHelper.GetToolSelectActiveState(LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind);
            IsMainSheetActive = EvalIsMainSheetActive();
            // IsRasterSheetActive and IsVectorSheetActive carry DependOn("ActiveSheetId"), so they
            // are tied to this notification name.
            RaisePropertyChanged("ActiveSheetId");
            // Drops the cached sub-modules and picks CurrentModule for the new sheet.
            RefreshModule();
            // Selection is initialised only when the active sheet is the module's own main sheet,
            // using the flag computed just above.
            if (IsMainSheetActive) InitSelection();
            SheetName = LookupActiveSheet.Name;
            UpdateToolBar();
            // Each sheet id of the sheet tool goes through the lookup provider; the returned
            // sheets are not kept here.
            foreach (Guid sheetId in ToolManager.Sheet.GetSheetsIds()) GetLookupSheet(sheetId);
            RefreshLegend();
            // Keys.A becomes the select-all key only for sheet kinds where HaveSelectAll is true,
            // and '*' becomes the zoom-to-fit key only where HaveZoomToFit is true; other kinds
            // get Keys.None and null, which turn the shortcuts off.
            ToolManager.Select.SelectAllKey = UIMapHelper.HaveSelectAll(LookupActiveSheet.SheetBusinessKind) ? Keys.A : Keys.None;
            ToolManager.Zoom.ZoomToFitKeyChar = UIMapHelper.HaveZoomToFit(LookupActiveSheet.SheetBusinessKind) ? '*' : (char?)null;
        }

        /// <summary>
        /// Rebuilds MapToolsBarCollection for the active sheet. When the helper returns a loader,
        /// it gets the active sheet, the map mode, map kind and every sheet whose lookup succeeds
        /// (ids that resolve to null are skipped), and its Result becomes the tool set. Without a
        /// loader, the tool set is empty.
        /// </summary>
        private void UpdateToolBar()
        {
            ToolBarLoader toolBarLoader = MapToolBarHelper.GetToolBarLoader(MapKind, LookupActiveSheet);
            if (toolBarLoader != null)
            {
                LookupSheetCollection sheets = new LookupSheetCollection();
                foreach (Guid sheetId in ToolManager.Sheet.GetSheetsIds())
                {
                    LookupSheet sheet = GetLookupSheet(sheetId);
                    if (sheet != null) sheets.Add(sheet);
                }
                toolBarLoader.Sheet = LookupActiveSheet;
                toolBarLoader.MapMode = MapMode;
                toolBarLoader.Sheets = sheets;
                toolBarLoader.MapKind = MapKind;
                toolBarLoader.Execute();
                MapToolsBarCollection = toolBarLoader.Result;
            }
            else
            {
                MapToolsBarCollection = new HashSet<MapToolKind>();
            }
        }

        /// <summary>
        /// False when there is no active sheet; otherwise it compares the active sheet's kind with
        /// the main kind of this module's MapKind.
        /// </summary>
        private bool EvalIsMainSheetActive()
        {
            if (LookupActiveSheet == null) return false;
            SheetBusinessKindKind kind = LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind;
            return IsMainSheet(kind);
        }

        /// <summary>
        /// MapKind.None, the default returned by the MapKind property here, never has a main sheet.
        /// For another MapKind, MapHelper gives its sheet kind; for example, if it maps to Plot,
        /// only a Plot sheet counts as main.
        /// </summary>
        private bool IsMainSheet(SheetBusinessKindKind kind)
        {
            MapKind mapKind = MapKind;
            if (mapKind == MapKind.None) return false;
            return MapHelper.GetSheetBusinessKindKind(mapKind) == kind;
        }

        /// <summary>
        /// Gives the filter used to load a sheet of the given kind. Most kinds return Clone() of
        /// the current entity of the matching filter module in MapModeFilterModule. The
        /// excluded-area kinds build one from DefaultFilter, and PlantedGrape derives one from the
        /// plot filter. sheetId, rightLinkLevel and dataSourceFormat are used only in the default
        /// branch.
        /// </summary>
        public Common.BusinessFilter.FilterBase GetBusinessFilterForMapLoading(Guid sheetId, SheetBusinessKindKind sheetbusinessKindKind, RightLinkLevel rightLinkLevel, DataSourceFormat? dataSourceFormat)
        {
            switch (sheetbusinessKindKind)
            {
                case SheetBusinessKindKind.Plot:
                    return MapModeFilterModule.PlotFilterModule.CurrentEntity.Clone();
                case SheetBusinessKindKind.Islet:
                    var isletFilter = (Common.Parcels.Islet.IsletFilter)MapModeFilterModule.IsletFilterModule.CurrentEntity.Clone();
                    // An islet filter whose PVIsletKinds is None is set to IsletWithAid before it
                    // is returned; any other value passes through unchanged.
                    if (isletFilter.PVIsletKinds == Common.Parcels.Islet.PVIsletKinds.None) isletFilter.PVIsletKinds = Common.Parcels.Islet.PVIsletKinds.IsletWithAid;
                    return isletFilter;
                case SheetBusinessKindKind.ALRARIXIslet:
                    return MapModeFilterModule.ALRARIXIsletFilterModule.CurrentEntity.Clone();
                case SheetBusinessKindKind.CadastralPlot:
                    return MapModeFilterModule.CadastralPlotFilterModule.CurrentEntity.Clone();
                case SheetBusinessKindKind.ExcludedArea:
                    return MapModeFilterModule.ExcludedAreaFilterModule.MakeFilter(DefaultFilter);
                case SheetBusinessKindKind.ZntExcludedArea:
                    return MapModeFilterModule.ExcludedZntArea.GetFilter(DefaultFilter);
                case SheetBusinessKindKind.ExclusionZone:
                    return MapModeFilterModule.ExclusionZoneBusinessFilterModule.CurrentEntity.Clone();
                case SheetBusinessKindKind.SIE:
                    return MapModeFilterModule.SIEFilterModule.CurrentEntity.Clone();
                case SheetBusinessKindKind.PlantedGrape:
                    // PlantedGrape has no filter module of its own here; its filter is created
                    // from the plot filter module's current entity.
                    return Common.Parcels.Plot.PlantedGrapeFilter.CreateFrom(MapModeFilterModule.PlotFilterModule.CurrentEntity);
                case SheetBusinessKindKind.SpExcludedArea:
                    return MapModeFilterModule.ExcludedSPAreaFilterModule.MakeFilter(DefaultFilter);
                case SheetBusinessKindKind.ExclusionSPZone:
                    return MapModeFilterModule.ExclusionSPZoneBusinessFilterModule.CurrentEntity.Clone();
                case SheetBusinessKindKind.TreatmentUnit:
                    return MapModeFilterModule.SpreadingUnitFilterModule.CurrentEntity.Clone();
                case SheetBusinessKindKind.Ferti:
                    return MapModeFilterModule.FertiPlotFilterModule.CurrentEntity.Clone();
                default:
                    // Any kind without a case is built by BusinessFilterBuilder from the default
                    // filter module's current UpdatingEntity, the sheet id and the right level,
                    // then run with the kind and data source format; its Result is returned.
                    BusinessFilterBuilder builder = new BusinessFilterBuilder()
                    {
                        DefaultFilter = DefaultFilterModule.CurrentItem.UpdatingEntity,
                        SheetId = sheetId,
                        RightLinkLevel = rightLinkLevel
                    };
                    builder.Execute(sheetbusinessKindKind, dataSourceFormat);
                    return builder.Result;
            }
        }

        /// <summary>
        /// Reloads sheets. A null argument means every sheet in PVMapEngine.Content.Map. The steps
        /// run in order: save the executed default, unload the ids, refresh the modules, reset the
        /// map object views, then load the same ids again. Modules are refreshed only when all
        /// sheets reload or the given sheets contain the active one. The manager trace is raised
        /// only in Reporting mode, and the legend is refreshed last.
        /// </summary>
        public void RefreshMap(IEnumerable<LookupSheet> sheets = null)
        {
            SheetModule.Manager.SaveExecutedDefault(this);

            List<Guid> ids = sheets == null ? PVMapEngine.Content.Map.Sheets.Select(item => item.Id).ToList() : sheets.Select(item => item.Id).ToList();
            SheetModule.UnloadSheets(ids);
            if (sheets == null || sheets.Contains(LookupActiveSheet)) RefreshModule();
            InitDicMapObjectView();
            SheetModule.LoadSheets(ids);
            if (MapMode == MapMode.Reporting) RaiseManagerTrace();
            RefreshLegend();
        }

        /// <summary>
        /// Resolves a sheet id through the LookupSheetDataProvider instance. Callers in this class
        /// check for null, since an id may not resolve.
        /// </summary>
        public LookupSheet GetLookupSheet(Guid sheetId)
        {
            return InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(sheetId);
        }

        /// <summary>
        /// Subclasses override this to name their map kind; with None, no sheet counts as the main
        /// sheet.
        /// </summary>
        public virtual MapKind MapKind => MapKind.None;

        /// <summary>
        /// False when there is no active sheet, so every kind test fails and InitCurrentModule
        /// falls through to its last branch.
        /// </summary>
        protected bool IsSheetActive(SheetBusinessKindKind sheetBusinessKindKindToTest)
        {
            return LookupActiveSheet != null ? LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == sheetBusinessKindKindToTest : false;
        }

        /// <summary>
        /// False with no active sheet; because IsVectorSheetActive is the negation, a module with
        /// no active sheet reports a vector sheet.
        /// </summary>
        [DependOn("ActiveSheetId")]
        public bool IsRasterSheetActive => LookupActiveSheet != null ? UIMapHelper.IsRasterSheet(LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind) : false;

        [DependOn("ActiveSheetId")]
        public bool IsVectorSheetActive => !IsRasterSheetActive;

        /// <summary>
        /// Picks CurrentModule from the active sheet, testing in this order: the main sheet gives
        /// this module, a missing PVMapEngine gives this module through the backing field, an
        /// ExternalObject sheet type gives the external-object module, then each business kind.
        /// When nothing matches, CurrentModule becomes null. The previous module is captured first
        /// so the change can be signalled at the end.
        /// </summary>
        private IMapModule InitCurrentModule()
        {
            IMapModule defaultModule = CurrentModule;
            if (EvalIsMainSheetActive())
            {
                CurrentModule = this;
                // Only the main-sheet branch passes the active sheet to the module as its
                // LookupModuleSheet.
                CurrentModule.LookupModuleSheet = LookupActiveSheet;
            }
            else if (PVMapEngine == null)
            {
                // Writes the backing field directly instead of going through the CurrentModule
                // property as the other branches do.
                _currentModule = this;
            }
            else if (LookupActiveSheet != null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType == Common.Map.SheetBusinessKindType.ExternalObject)
            {
                // The ExternalObject type is tested before any kind, so it takes precedence
                // whatever the sheet's kind is.
                CurrentModule = GetExternalObjectModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.Islet))
            {
                // For Islet, Plot, CadastralPlot, ALRARIXIslet and TreatmentUnit, a null getter result
                // keeps the previous CurrentModule. The other kinds assign the getter result even
                // when it is null.
                IMapModule isletModule = GetIsletModule();
                if (isletModule != null)
                    CurrentModule = isletModule;
            }
            else if (IsSheetActive(SheetBusinessKindKind.SoilAnalysis))
            {
                CurrentModule = GetSoilAnalysisModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.SecondaryObject) || IsSheetActive(SheetBusinessKindKind.TreatmentLevel) || IsSheetActive(SheetBusinessKindKind.SampleLocation))
            {
                // SecondaryObject, TreatmentLevel and SampleLocation sheets are all served by the
                // same secondary-object module.
                CurrentModule = GetSecondaryObjectModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.Plot))
            {
                IMapModule plotModule = GetPlotModule();
                if (plotModule != null)
                    CurrentModule = plotModule;
            }
            else if (IsSheetActive(SheetBusinessKindKind.CadastralPlot))
            {
                IMapModule cadastralPlotModule = GetCadastralPlotModule();
                if (cadastralPlotModule != null)
                    CurrentModule = cadastralPlotModule;
            }
            else if (IsSheetActive(SheetBusinessKindKind.ALRARIXIslet))
            {
                IMapModule rPGisletModule = GetALRARIXIsletModule();
                if (rPGisletModule != null)
                    CurrentModule = rPGisletModule;
            }
            else if (IsSheetActive(SheetBusinessKindKind.ExclusionCause))
            {
                CurrentModule = GetExclusionCauseModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.ExclusionZone))
            {
                CurrentModule = GetExclusionZoneModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.ExcludedArea))
            {
                CurrentModule = GetExcludedAreaModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.SIE))
            {
                CurrentModule = GetSIEModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.SNA))
            {
                CurrentModule = GetSnaModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.DigestiveTrap))
            {
                CurrentModule = GetZDHModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.PlantedGrape))
            {
                CurrentModule = GetPlantedGrapeModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.TreatmentUnit))
            {
                IMapModule spreadingUnitModule = GetSpreadingUnitModule();
                if (spreadingUnitModule != null)
                    CurrentModule = spreadingUnitModule;
            }
            else if (IsSheetActive(SheetBusinessKindKind.SpExcludedArea))
            {
                CurrentModule = GetExcludedSPAreaModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.ExclusionSPZone))
            {
                CurrentModule = GetExclusionSPZoneModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.ZntExcludedArea))
            {
                CurrentModule = GetExcludedZntAreaModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.ExclusionZntZone))
            {
                CurrentModule = GetExclusionZntZoneModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.PrintingZone))
            {
                CurrentModule = GetPrintingZoneModule();
            }
            else if (IsSheetActive(SheetBusinessKindKind.Ferti))
            {
                CurrentModule = GetFertiModule();
            }
            else CurrentModule = null;
            // The != on interfaces compares references. For example, switching from a Plot sheet
            // to a SIE sheet calls WasCurrentModule on the plot module and then
            // BecomeCurrentModule on the SIE module; when the same instance is chosen again,
            // neither hook runs.
            if (defaultModule != CurrentModule)
            {
                if (defaultModule != null) defaultModule.WasCurrentModule();
                if (CurrentModule != null) CurrentModule.BecomeCurrentModule();
            }
            return CurrentModule;
        }

        /// <summary>
        /// Each cached sub-module that is set is detached and its field cleared, so every getter
        /// called by InitCurrentModule runs with its field null. A previous CurrentModule that was
        /// one of these sub-modules is detached here first, and still receives WasCurrentModule
        /// afterwards if a different module is chosen.
        /// </summary>
        protected void RefreshModule()
        {
            if (_isletModule != null) RefreshIsletModule();
            if (_rPGisletModule != null) RefreshRPGisletModule();
            if (_soilAnalysisModule != null) RefreshSoilAnalysisModule();
            if (_secondaryObjectModule != null) RefreshSecondaryObjectModule();
            if (_externalObjectModule != null) RefreshExternalObjectModule();
            if (_plotModule != null) RefreshPlotModule();
            if (_exclusionCauseModule != null) RefreshExclusionCauseModule();
            if (_exclusionZoneModule != null) RefreshExclusionZoneModule();
            if (_excludedAreaModule != null) RefreshExcludedAreaModule();
            if (_cadastralPlotModule != null) RefreshCadastralPlotModule();
            if (_sIEModule != null) RefreshSIEModule();
            if (_zdhModule != null) RefreshZDHModule();
            if (_snaModule != null) RefreshSnaModule();
            if (_plantedGrapeModule != null) RefreshPlantedGrapeModule();
            if (_spreadingUnitModule != null) RefreshSpreadingUnitModule();
            if (_excludedSPAreaModule != null) RefreshExcludedSPAreaModule();
            if (_exclusionSPZoneModule != null) RefreshExclusionSPZoneModule();
            if (_excludedZntAreaModule != null) RefreshExcludedZntAreaModule();
            if (_exclusionZntZoneModule != null) RefreshExclusionZntZoneModule();
            if (_printingZoneModule != null) RefreshPrintingZoneModule();
            if (_fertiModule != null) RefreshFertiModule();
            
            InitCurrentModule();
        }

        /// <summary>
        /// The helpers share one order: unhook the parent's ShowModale handler, let the sub-module
        /// remove its own secondary events, reset its map object views, then drop the field. Islet
        /// and plot also unhook ShowCutModale.
        /// </summary>
        private void RefreshIsletModule()
        {
            _isletModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _isletModule.ShowCutModale -= new EventHandler<CutEventArgs>(CurrentModule_ShowCutModale);
            _isletModule.RemoveSecondaryMapEvent();
            _isletModule.InitDicMapObjectView();
            _isletModule = null;
        }

        /// <summary>
        /// Same steps as the islet helper, without ShowCutModale.
        /// </summary>
        private void RefreshRPGisletModule()
        {
            _rPGisletModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _rPGisletModule.RemoveSecondaryMapEvent();
            _rPGisletModule.InitDicMapObjectView();
            _rPGisletModule = null;
        }

        private void RefreshSoilAnalysisModule()
        {
            _soilAnalysisModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _soilAnalysisModule.RemoveSecondaryMapEvent();
            _soilAnalysisModule.InitDicMapObjectView();
            _soilAnalysisModule = null;
        }

        private void RefreshSecondaryObjectModule()
        {
            _secondaryObjectModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _secondaryObjectModule.RemoveSecondaryMapEvent();
            _secondaryObjectModule.InitDicMapObjectView();
            _secondaryObjectModule = null;
        }
        
        private void RefreshExternalObjectModule()
        {
            _externalObjectModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _externalObjectModule.RemoveSecondaryMapEvent();
            _externalObjectModule.InitDicMapObjectView();
            _externalObjectModule = null;
        }

        /// <summary>
        /// Like the islet helper, this also unhooks ShowCutModale, because the plot sub-module
        /// raises cut dialogs to this module too.
        /// </summary>
        private void RefreshPlotModule()
        {
            _plotModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _plotModule.ShowCutModale -= new EventHandler<CutEventArgs>(CurrentModule_ShowCutModale);
            _plotModule.RemoveSecondaryMapEvent();
            _plotModule.InitDicMapObjectView();
            _plotModule = null;
        }

        /// <summary>
        /// The ferti sub-module is released the same way; RefreshModule calls this last, just
        /// before InitCurrentModule.
        /// </summary>
        private void RefreshFertiModule()
        {
            _fertiModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _fertiModule.RemoveSecondaryMapEvent();
            _fertiModule.InitDicMapObjectView();
            _fertiModule = null;
        }

        private void RefreshExclusionCauseModule()
        {
            _exclusionCauseModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _exclusionCauseModule.RemoveSecondaryMapEvent();
            _exclusionCauseModule.InitDicMapObjectView();
            _exclusionCauseModule = null;
        }

        private void RefreshExclusionZoneModule()
        {
            _exclusionZoneModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _exclusionZoneModule.RemoveSecondaryMapEvent();
            _exclusionZoneModule.InitDicMapObjectView();
            _exclusionZoneModule = null;
        }

        private void RefreshExcludedAreaModule()
        {
            _excludedAreaModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _excludedAreaModule.RemoveSecondaryMapEvent();
            _excludedAreaModule.InitDicMapObjectView();
            _excludedAreaModule = null;
        }

        /// <summary>
        /// The SP and Znt excluded-area and exclusion-zone helpers below follow the same four steps
        /// as their plain counterparts.
        /// </summary>
        private void RefreshExcludedSPAreaModule()
        {
            _excludedSPAreaModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _excludedSPAreaModule.RemoveSecondaryMapEvent();
            _excludedSPAreaModule.InitDicMapObjectView();
            _excludedSPAreaModule = null;
        }
        private void RefreshExclusionSPZoneModule()
        {
            _exclusionSPZoneModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _exclusionSPZoneModule.RemoveSecondaryMapEvent();
            _exclusionSPZoneModule.InitDicMapObjectView();
            _exclusionSPZoneModule = null;
        }
        
        private void RefreshExcludedZntAreaModule()
        {
            _excludedZntAreaModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _excludedZntAreaModule.RemoveSecondaryMapEvent();
            _excludedZntAreaModule.InitDicMapObjectView();
            _excludedZntAreaModule = null;
        }
        private void RefreshExclusionZntZoneModule()
        {
            _exclusionZntZoneModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _exclusionZntZoneModule.RemoveSecondaryMapEvent();
            _exclusionZntZoneModule.InitDicMapObjectView();
            _exclusionZntZoneModule = null;
        }

        private void RefreshCadastralPlotModule()
        {
            _cadastralPlotModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _cadastralPlotModule.RemoveSecondaryMapEvent();
            _cadastralPlotModule.InitDicMapObjectView();
            _cadastralPlotModule = null;
        }

        /// <summary>
        /// Releases the SIE sub-module with the same four steps, leaving _sIEModule null for the
        /// next GetSIEModule call from InitCurrentModule.
        /// </summary>
        private void RefreshSIEModule()
        {
            _sIEModule.ShowModale -= new EventHandler<ShowModaleEventArgs>(CurrentModule_ShowModale);
            _sIEModule.RemoveSecondaryMapEvent();
            _sIEModule.InitDicMapObjectView();
            _sIEModule = null;
        }
    }
}
