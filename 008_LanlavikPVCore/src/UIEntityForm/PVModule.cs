using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Common;
using Lanlavik.Rights;
using Lanlavik.IC.Common.Map.Data;
using Lanlavik.Progiciel.Enums;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Communications.Exchange;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.ConfigMap;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Materials.ConnectionModes;
using Lanlavik.PV.Common.Internal;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Border;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.PV.Core.Map.External;
using Lanlavik.PV.Core.Map.Group;
using Lanlavik.PV.Core.Map.ImportExport;
using Lanlavik.PV.Core.Map.Ram;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Core.Map.Snp;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.ALRARIX;
using Lanlavik.PV.Core.Parcels.Sampling;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.CutGrassCategory;
using Lanlavik.PV.Core.Presenter;
using Lanlavik.PV.Core.Presenter.Contracts;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Util;
using Lanlavik.PV.Core.Map.PrintingZone;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Common.Map.Location;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows.Rights;
using Lanlavik.IC.Geodata.Data.Is;
using Lanlavik.Progiciel.Windows.Controls;
using Lanlavik.PV.Common.Log;
using System.ServiceModel;
using Lanlavik.Assert;
using Vexcel.Geodata.Domain;
using System.Text;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common.List.ObjectType;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.WindowsBase;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.RegulAPI;
using Lanlavik.APISoapAdapter.OpenAPI.Domain.Uplda.Request;
using Lanlavik.PV.Core.Regulatory;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.Gpg;
using Lanlavik.PV.Core.Dependences;
using Lanlavik.PV.Core.Dependences.Parameters;
using Lanlavik.Progiciel.Windows.Domain.MapWorkReport;
using Lanlavik.PV.Common.List.Campaign;
using Lanlavik.PV.Core.Settings.Internal;
using Lanlavik.Progiciel.Windows.Domain.Authentication;
using Lanlavik.PV.Common.List.ProductSpecialCategory;
using Lanlavik.PV.Core.Fertilizing.Directory;
using System.Windows.Shell;
using Lanlavik.Windows.Data.Navigation;
using Lanlavik.PV.Common.Rights;
using Lanlavik.PV.Core.SpreadingReport;
using Lanlavik.PV.Engine.Mileos;
using MapCategorySheetView = Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap.MapCategorySheetView;

namespace Lanlavik.PV.Core.UIEntityForm
{
    public abstract partial class PVModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>, IPVModule, IMapModule, IDistanceProvider, ISurfaceProvider, IBusinessModule
        where TEntity : class
        where TEntityView : ViewBase<TEntity>
    {
        private IMapModule _parentModule;
        private ToolManager _toolManager;
        private PVMapEngine _mapEngine;
        private bool _compassVisible;
        private bool _zoomBarVisible;
        private ClientContextBase _clientContext;
        private LookupSheet _lookupActiveSheet;
        private bool? _isMapMode;
        private IMapModule _currentModule;
        private bool _suppressValidateMap;
        private bool _isMainSheetActive;
        private HashSet<MapToolKind> _mapToolsBarCollection;
        private List<GeoObjectPendingDelete> _mapObjectPendingDelete;
        private List<Guid> _modifiedMapObjectIds;
        private string _sheetName;
        private bool _isRecursiveMode;
        private SheetManagerModule _sheetModule;
        private bool _isModeMapAllowed;
        private bool _canSaveFormatState;
        private SidebarControlFormatState _mapSidebarControlFormatState;
        private SidebarControlFormatState _textSidebarControlFormatState;
        private MapPositioningControlFormatState _mapPositioningControlFormatState;
        private bool _mapPositionInitalized;
        private MapModeFilterModule _mapModeFilterModule;
        private MainFormatState _loadedFormatState;
        private bool _isClosed;
        private InputIsletModule _isletModule;
        private Lanlavik.PV.Core.Parcels.Islet.ALRARIX.InputALRARIXIsletModule _rPGisletModule;
        private InputSoilAnalysisModule _soilAnalysisModule;
        private InputSecondaryObjectModule _secondaryObjectModule;
        private ExternalObjectModule _externalObjectModule;
        private InputPlantedGrapeModule _plantedGrapeModule;
        private InputSpreadingUnitModule _spreadingUnitModule;
        private InputExcludedSPAreaModule _excludedSPAreaModule;
        private InputExclusionSPZoneModule _exclusionSPZoneModule;
        private InputExcludedZntAreaModule _excludedZntAreaModule;
        private InputExclusionZntZoneModule _exclusionZntZoneModule;
        private InputPlotModule _plotModule;
        private InputFertiModule _fertiModule;
        private InputCadastralPlotModule _cadastralPlotModule;
        private InputExclusionCauseModule _exclusionCauseModule;
        private InputExclusionZoneModule _exclusionZoneModule;
        private InputExcludedAreaModule _excludedAreaModule;
        private InputSIEModule _sIEModule;
        private InputSnaModule _snaModule;
        private InputZDHModule _zdhModule;
        private InputPrintingZoneModule _printingZoneModule;
        private DateTime _dateClick;
        private List<IMapObjectView> _overlapMapObjectSelecteds;
        private bool _isOverlapPopupOpen;
        private bool _isDoubleClickOverlapPopupOpen;
        private DelegateCommand _showModaleCommand;
        private DelegateCommand _cancelToolCommand;
        private UIDelegateCommand _validatingToolCommand;
        private UIDelegateCommand _cancelLastCommand;
        private LookupUnit _distanceLookupUnit;
        private bool _toolLocalizeActive;
        private IBusinessFilterModule _businessFilterModule;
        private ServiceProvider _currentServiceProvider;

        #region Graph's elmid
        /// <summary>
        /// Right type of graph button
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        public RightType GraphButtonRightType
        {
            get
            {
                // Creation right is given only for plot sheets; every other sheet, or no active
                // sheet, gets None.
                if (LookupActiveSheet != null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot)
                    return RightType.Creation;
                return RightType.None;
            }
        }

        /// <summary>
        /// Right type of button "Import"
        /// </summary>
        [DependOn(nameof(ActiveSheetId))]
        [DependOn(nameof(IsMapMode))]
        public RightType ElmidImportOverrideRightType
        {
            get
            {
                // Import needs map mode, a spreading sheet and the creation right on function
                // "308"; if any of these is missing the button gets None.
                if (IsMapMode
                    && LookupActiveSheet != null
                    && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Spreading
                    && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "308"))
                    return RightType.Creation;

                return RightType.None;
            }
        }

        #endregion

        public RightType ReadOnlyRightType
        {
            get { return RightType.ReadOnly; }
        }

        /// <summary>
        /// Reference to module that call this model
        /// </summary>
        public IMapModule ParentModule
        {
            get { return _parentModule; }
            // With a parent, the sheet manager is shared with it; without one, a new manager is
            // created and bound to this module, but only when map mode is allowed.
            set
            {
                _parentModule = value;

                if (value != null)
                {
                    SheetModule = _parentModule.SheetModule;

                }
                else
                {
                    if (IsModeMapAllowed)
                    {
                        SheetModule = InstanceFor<SheetManagerModule>(SheetManagerModule.Description);
                        SheetModule.MapModule = this;

                    }
                }
            }
        }

        public IMapModule MainModule
        {
            // The main module is this instance when it has no parent, otherwise the parent, so
            // commands such as CopyTo always run at the top of the chain.
            get { return (IsMainModule ? this : ParentModule); }
        }

        public MapEngine MapEngine
        {
            // A child module reads the parent's engine; a main module unwraps its own PVMapEngine,
            // and yields null before SetMapEngine has been called.
            get { return _parentModule != null ? _parentModule.MapEngine : _mapEngine == null ? null : _mapEngine.Engine; }
        }

        public PVMapEngine PVMapEngine
        {
            get { return (_parentModule != null ? _parentModule.PVMapEngine : _mapEngine); }
        }

        public ToolManager ToolManager
        {
            get { return _parentModule != null ? _parentModule.ToolManager : _toolManager; }
        }

        public void SetMapEngine(PVMapEngine mapEngine)
        {
            _mapEngine = mapEngine;
            // The tool manager is cached from the engine so that ToolManager needs no null check
            // on _mapEngine; passing null clears both together.
            _toolManager = mapEngine == null ? null : _mapEngine.ToolManager;
        }

        public LookupSheet LookupActiveSheet
        {
            get
            {
                return _parentModule != null ? _parentModule.LookupActiveSheet : _lookupActiveSheet;
            }
            set
            {
                // A child module forwards the new sheet to its parent first, so that every module
                // in the chain sees one active sheet; the local field and the notification still
                // follow.
                if (_parentModule != null) _parentModule.LookupActiveSheet = value;
                if (_lookupActiveSheet == value) return;
                _lookupActiveSheet = value;
                RaisePropertyChanged("LookupActiveSheet");
            }
        }

        public ObjectBusinessKind CurrentObjectBusinessKindToAdd { get; set; }

        /// <summary>
        /// Gets or sets the lookup sheet module.
        /// </summary>
        /// <value>The lookup sheet.</value>
        public LookupSheet LookupModuleSheet { get; set; }

        /// <summary>
        /// Retourne la configuration d'affichage de la feuille active
        /// </summary>
        public MapCategorySheetView MapCategorySheetView
        {
            get
            {
                MapCategorySheetView mapCategorySheetView = null;

                if (SheetModule != null && LookupModuleSheet != null)
                    mapCategorySheetView = SheetModule.GetMapCategorySheetView(LookupModuleSheet.Id);

                return mapCategorySheetView;
            }
        }

        /// <summary>
        /// Indique si la validation de la carte est nécessaire ou non au changement du mode d'affichage
        /// </summary>
        public bool IsNotNeededToValidate { get; set; }

        /// <summary>
        /// Id de la feuille active
        /// </summary>
        public Guid ActiveSheetId
        {
            // Yields Guid.Empty while no engine is attached, so bindings that depend on the active
            // sheet can read it before the map exists.
            get { return MapEngine != null ? ToolManager.Sheet.ActiveSheetId : Guid.Empty; }
        }

        /// <summary>
        /// Indique si le module est actif
        /// </summary>
        public bool IsMapMode
        {
            get
            {
                // An explicit local value takes precedence; until one is set, a child follows its
                // parent and a main module reports false.
                if (_isMapMode != null)
                    return _isMapMode.Value;
                return _parentModule == null ? false : _parentModule.IsMapMode;
            }
            set
            {
                // Setting the same value again is ignored, so IsMapModeChanged never runs twice
                // for one state.
                if (_isMapMode != null && _isMapMode.Value == value) return;
                AssertParentModule();
                _isMapMode = value;

                // The flag is raised only for the duration of IsMapModeChanged and is cleared in
                // finally even if it throws, so derived code can tell when it is being called from
                // within the mode switch.
                _isMapModeChangedExec = true;
                try
                {
                    IsMapModeChanged();
                }
                finally
                {
                    _isMapModeChangedExec = false;
                }
                // The notification follows the handler, so listeners see the already refreshed
                // items, selection and legend.
                RaisePropertyChanged("IsMapMode");
            }
        }

        bool _isMapModeChangedExec;
        /// <summary>
        /// Récupère l'indicateur permettant de savoir si la méthode IsMapModeChanged est en cours d'exécution
        /// </summary>
        protected bool IsMapModeChangedExec { get { return _isMapModeChangedExec; } }

        protected virtual void IsMapModeChanged()
        {
            if (IsMapMode)
            {
                if (MapMode == Common.Map.MapMode.Manager)
                    RaiseManagerTrace();

                InitDicMapObjectView();
            }
            // The selection is captured before visibility is recomputed, because refreshing the
            // view can drop hidden items from the selection.
            List<TEntityView> selection = CurrentItems.SelectedItems.ToList();
            bool visibleInMasterChanged = false;
            // Only traces and views without a geometry, whose MapObjectId is Guid.Empty, have
            // their master visibility recomputed for the new mode.
            foreach (TEntityView childView in CurrentItems.Where(item => item is IMapObjectView && ((item as IMapObjectView).IsTrace || (item as IMapObjectView).MapObjectId == Guid.Empty)))
            {
                visibleInMasterChanged = true;
                InitIsVisibleInMaster(childView);
            }
            // The refresh and the total recalculation run only when at least one view was touched,
            // which avoids an extra refresh of the list.
            if (visibleInMasterChanged)
            {
                CurrentItems.Refresh();
                CurrentItems.DataTotal.InitTotals(CurrentItems);
            }
            // Views from the earlier selection are reselected only if they are still visible in
            // the master list.
            foreach (TEntityView item in selection)
            {
                if(item is IMapObjectView && ((item as IMapObjectView).IsVisibleInMaster))
                {
                    (item as IMapObjectView).IsSelected = true;
                }
            }
            InitCurrentModule();
            RefreshLegend();
        }

        /// <summary>
        /// Hook for derived modules that decide whether a trace or geometry-less view appears in
        /// the master list; the base does nothing.
        /// </summary>
        protected virtual void InitIsVisibleInMaster(TEntityView view)
        {

        }

        /// <summary>
        /// Returns true if any item changed. Map visibility is applied only when an engine is
        /// attached and the item has a map object; MapCategorySheetView is read only when
        /// PVMapEngine is not null.
        /// </summary>
        protected bool SetIsVisibleInMaster(IEnumerable<IMapObjectView> items, bool value)
        {
            bool change = false;
            SheetRef sheetRef = PVMapEngine != null ? PVMapEngine.Content.Map.Sheets.Get(MapCategorySheetView.SheetId) : null;
            foreach (IMapObjectView item in items)
            {
                if (item.IsVisibleInMaster != value)
                {
                    item.IsVisibleInMaster = value;
                    if (sheetRef != null && item.MapObjectId != Guid.Empty)
                    {
                        sheetRef.Get(item.MapObjectId).Visible = value;
                    }
                    change = true;
                }
            }
            return change;
        }

        /// <summary>
        /// Lanlavik.PV.Common.Map.Category.Module
        /// Module lié à l'objet (Module de saisine des parcelles ou des zonages, etc.)
        /// </summary>
        public IMapModule CurrentModule
        {
            get
            {
                return _currentModule;
            }
            private set
            {
                if (_currentModule == value) return;
                _currentModule = value;
                RaisePropertyChanged("CurrentModule");
            }
        }

        public bool SuppressValidateMap
        {
            get { return _suppressValidateMap; }
            set { _suppressValidateMap = value; }
        }

        public bool IsMainSheetActive
        {
            get { return _isMainSheetActive; }
            private set
            {
                if (_isMainSheetActive == value) return;
                _isMainSheetActive = value;
                RaisePropertyChanged("IsMainSheetActive");
            }
        }

        [DependOn("ActiveSheetId")]
        public SheetBusinessKind ActiveSheetBusinessKind
        {
            get { return LookupActiveSheet == null ? null : LookupActiveSheet.SheetBusinessKind; }
        }

        protected MapSettings MapSettings
        {
            get { return SettingsManager.GetSettings<MapSettings>(); }
        }

        public bool IsSlaveExpanded
        {
            get
            {
                return _parentModule != null ? _parentModule.IsSlaveExpanded : _isSlaveExpanded;
            }
            // A child only forwards to its parent and never raises the event itself; the parent's
            // notification is the one that matters, because the getter also reads the parent.
            set
            {
                if (_parentModule != null)
                {
                    _parentModule.IsSlaveExpanded = value;
                    return;
                }
                if (value == _isSlaveExpanded) return;
                _isSlaveExpanded = value;
                RaisePropertyChanged("IsSlaveExpanded");
            }
        }
        /// <summary>
        /// Mode d'affichage des données en mode Liste
        /// </summary>
        public DisplayDataMode CurrentDisplayDataMode { get; set; }

        private void AssertParentModule()
        {
        }

        #region Mode Map

        [DependOn("ActiveSheetId")]
        [DependOn("MapMode")]
        public bool ToolsTabAccessible
        {
            get { 
                // The Toolbox tab needs the sheet kind to list it as a flag and the mode to be
                // Manipulation or Manager; it is never accessible in Consultation mode.
                return LookupActiveSheet != null && 
                    ((LookupActiveSheet.SheetBusinessKind.AvailableSideBarTabs & SideBarTabs.Toolbox) == SideBarTabs.Toolbox) &&
                    (MapMode == Common.Map.MapMode.Manipulation || MapMode == Common.Map.MapMode.Manager); 
            }
        }

        [DependOn("ActiveSheetId")]
        public bool SheetsTabAccessible
        {
            // The flag test is a bitwise AND against the enum value, so other tab flags on the
            // sheet kind do not affect the result.
            get { return LookupActiveSheet != null &&
                    ((LookupActiveSheet.SheetBusinessKind.AvailableSideBarTabs & SideBarTabs.Sheets) == SideBarTabs.Sheets); 
            }
        }

        public HashSet<MapToolKind> MapToolsBarCollection
        {
            get
            {
                AssertParentModule();
                if (_mapToolsBarCollection == null)
                {
                    _mapToolsBarCollection = new HashSet<MapToolKind>();
                }
                return _mapToolsBarCollection;
            }
            set
            {
                AssertParentModule();
                if (_mapToolsBarCollection == value)
                    return;
                _mapToolsBarCollection = value;
                RaisePropertyChanged("MapToolsBarCollection");
            }
        }

        /// <summary>
        /// Indique si on est en mode Consultation
        /// </summary>
        [DependOn("MapMode")]
        public bool IsConsultationMode
        {
            get { return (MapMode == MapMode.Consultation); }
        }

        /// <summary>
        /// Indique si on est en mode Manipulation
        /// </summary>
        [DependOn("MapMode")]
        public bool IsManipulationMode
        {
            get { return (MapMode == MapMode.Manipulation); }
        }

        /// <summary>
        /// Indique si on est en mode Manager
        /// </summary>
        [DependOn("MapMode")]
        public bool IsManagerMode
        {
            get { return (MapMode == MapMode.Manager); }
        }

        public MapMode MapMode
        {
            get
            {
                // A child always reads its parent's mode, whereas the setter only writes the local
                // field, so setting the mode on a child has no visible effect through this getter.
                return (_parentModule != null ? _parentModule.MapMode : _mapMode);
            }
            set
            {
                AssertParentModule();
                // An unchanged mode returns early, so MapModeChanged and the notification run only
                // on a real change.
                if (_mapMode == value)
                    return;
                _mapMode = value;
                MapModeChanged();
                RaisePropertyChanged("MapMode");
            }
        }


        /// <summary>
        /// Renvoi vrai s'il n'y a pas de module parent
        /// </summary>
        public bool IsMainModule
        {
            get { return _parentModule == null; }
        }

        public List<Guid> ModifiedMapObjectIds
        {
            get { return _modifiedMapObjectIds; }
            set { _modifiedMapObjectIds = value; }
        }

        /// <summary>
        /// Nom de la feuille en cours
        /// </summary>
        public string SheetName
        {
            get { return _sheetName; }
            private set
            {
                AssertParentModule();
                if (_sheetName == value) return;
                _sheetName = value;
                RaisePropertyChanged("SheetName");
            }
        }

        public string SheetObjectName
        {
            get
            {
                // Plot sheets show a fixed resource label; every other kind, or no active sheet,
                // which gives null, falls back to SheetName.
                switch (LookupActiveSheet?.SheetBusinessKind.SheetBusinessKindKind)
                {
                    case SheetBusinessKindKind.Plot:
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Field");
                    default:
                        return SheetName;
                }
            }
        }

        public ImageSource SheetIcon
        {
            get
            {
                // Returns null without an active sheet; an empty icon key falls back to one of two
                // default icons chosen by the sheet type, and any other key is looked up in the
                // application resources.
                return LookupActiveSheet is null ? null :
                    string.IsNullOrEmpty(LookupActiveSheet.SheetBusinessKind.Icon) ? GetDefaultSheetIcon() :
                    (ImageSource)System.Windows.Application.Current.FindResource(LookupActiveSheet.SheetBusinessKind.Icon);

                ImageSource GetDefaultSheetIcon() =>
                    LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.SoilAnalysis
                        ? (ImageSource)System.Windows.Application.Current.FindResource("Icone-24C4E309")
                        : (ImageSource)System.Windows.Application.Current.FindResource("IconeVecteursAutres");
            }
        }

        #endregion

        #region Commands

        private static void ZoomToFitCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.ToolManager.Zoom.ZoomToFit();
        }

        /// <summary>
        /// Get the ZoomToFitCommand object
        /// </summary>
        public ViewCommand ZoomToFitCommand
        {
            get { return GetValue(ZoomToFitCommandProperty); }
        }

        private static void ZoomToFitMapCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.ToolManager.Zoom.ZoomToFitMap();
        }

        /// <summary>
        /// Get the ZoomToFitMapCommand object
        /// </summary>
        public ViewCommand ZoomToFitMapCommand
        {
            get { return GetValue(ZoomToFitMapCommandProperty); }
        }


        private static void AddMapObjectCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // On a raster sheet the command opens the import wizard instead of a drawing tool, and
            // a non-generic configuration first has to pass the code prompt.
            if (e.EntityView.IsRasterSheetActive)
            {
                if (e.EntityView.GetCurrentConfigurationType() == ConfigurationType.Generic || SavCodeForm.AskSavCode())
                {
                    e.EntityView.OnShowImportRasterWizard(e.EntityView, EventArgs.Empty);

                    Guid sheetId = e.EntityView.LookupActiveSheet.Id;
                    // After the import the top geometry of the sheet is used as the raster asset
                    // and its cache is reset, so the new image shows; a sheet without geometries
                    // skips this step.
                    if (e.EntityView.ToolManager.IO.GetGeometriesRef(sheetId, GeometryOrder.Top).Any())
                    {
                        Guid assetId = e.EntityView.ToolManager.IO.GetGeometriesRef(sheetId, GeometryOrder.Top).First().Id;
                        e.EntityView.ToolManager.IO.ResetRasterCache(sheetId, assetId);
                    }
                }
            }
            else
            {
                // The parameter has to be a MapTool here; CanExecute refuses a null parameter, but
                // a different type would make the cast throw.
                e.EntityView.CurrentModule.ExecuteTool(((MapTool)e.Parameter).MapToolKind, e.Parameter);
            }
        }

        private static void AddMapObjectCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // Raster import is allowed only in Consultation mode and only with the creation right
            // on the import wizard.
            if (e.EntityView.IsRasterSheetActive && e.EntityView.LookupActiveSheet != null)
            {
                if ((e.EntityView.WizardImportRasterOverrideRightType == RightType.Creation && e.EntityView.IsConsultationMode))
                    e.CanExecute = true;
                else
                    e.CanExecute = false;
            }
            else
            {
                // CanExecute is false without a parameter or a current module; otherwise the
                // decision is left to the current module's tool check.
                e.CanExecute = (e.Parameter != null && e.EntityView.CurrentModule != null && e.EntityView.CurrentModule.CanExecuteTool(((MapTool)e.Parameter).MapToolKind));
            }
        }

        /// <summary>
        /// Get the AddMapObjectCommand object
        /// </summary>
        [DependOn("MapMode")]
        public ViewCommand AddMapObjectCommand
        {
            get { return GetValue(AddMapObjectCommandProperty); }
        }

        private static void DeleteCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // With no current module the delete command silently does nothing.
            if (e.EntityView.CurrentModule == null) return;
            e.EntityView.CurrentModule.ExecuteTool(MapToolKind.Delete, null);
        }

        private static void DeleteCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.CanExecute = (e.EntityView.CurrentModule != null && e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.Delete));
        }

        /// <summary>
        /// Get the DeleteCommand object
        /// </summary>
        [DependOn("CurrentItems.SelectionState")]
        public ViewCommand DeleteCommand
        {
            get { return GetValue(DeleteCommandProperty); }
        }

        private static void CopyToCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.EntityView.MainModule.OpenCopyToModale();
        }

        private static void CopyToCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.CanExecute = e.EntityView.CopyToCanbeExecuted();
        }

        public ViewCommand CopyToCommand
        {
            get { return GetValue(CopyToCommandProperty); }
        }

        private static void ModifyMapObjectCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            e.CanExecute = e.EntityView.CurrentModule != null && e.EntityView.CurrentModule.CanExecuteTool(MapToolKind.Modify);
        }

        private static void ModifyMapObjectCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PVModule<TEntity, TEntityView>> e)
        {
            // No null check here; this relies on CanExecute having ensured that CurrentModule is
            // set.
            e.EntityView.CurrentModule.ExecuteTool(MapToolKind.Modify, null);
        }

        public ViewCommand ModifyMapObjectCommand
        {
            get { return GetValue(ModifyMapObjectCommandProperty); }
        }

        #endregion

        public ViewCommand GetAddCommand(ObjectKind objectKind)
        {
            switch (objectKind)
            {
                // Traces, classified streams and ALRARIX flows all share the generic trace command.
                case ObjectKind.Trace:
                    return AddTraceCommand;

                case ObjectKind.SecondaryPlot:
                case ObjectKind.PreviousUndersownPlot:
                    {
                        // The same plot module supplies both the secondary plot and the previous
                        // undersown plot commands.
                        var module = GetInputPlotModule();
                        if (objectKind == ObjectKind.SecondaryPlot)
                            return module.AddSecondaryPlotCommand;

                        return module.AddPreviousUndersownPlotCommand;
                    }
                case ObjectKind.ClassifiedStream:
                    return AddTraceCommand;

                case ObjectKind.ALRARIXFlow:
                    return AddTraceCommand;

                case ObjectKind.PrintingZone:
                    // This module is reused when it already is a printing zone module; otherwise
                    // an instance is obtained for its description.
                    var inputPrintingZoneModule = this as InputPrintingZoneModule ?? InstanceFor<InputPrintingZoneModule>(InputPrintingZoneModule.Description);
                    return inputPrintingZoneModule.CreatePrintingZoneCommand;

                default:
                    return AddMapObjectCommand;
            }
        }

        private InputPlotModule GetInputPlotModule()
        {
            // This module is reused when it already is a plot module; otherwise a map plot module
            // is obtained, and the Mileos helper is initialised only on that new instance.
            if (!(this is InputPlotModule module))
            {
                module = InstanceFor<InputPlotModule>(InputPlotModule.MapDescription);
                module?.InitializeMileosUIHelper(this.InstanceOf<IMileosManagerService>());
            }
            return module;
        }
    }
}
