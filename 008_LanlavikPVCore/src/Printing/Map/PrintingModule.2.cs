/*
 * Drives the map printing form: it collects the map's sheets, builds the legend list, picks a
 * starting grip kind, and turns the user's choices into printing task parameters. The sheets come
 * either from the open map module or from the map service. Setup reads MainMapModule and
 * DefaultGripKind, so set them first. Setup fills _sheets, Legends and
 * _printingZoneVisibleSheetIds, which later steps reuse. Handlers registered once in the static
 * constructor pass property changes to the instance: a new DocumentId loads saved settings, a
 * GripKind change switches which selection area is editable, and legend changes recompute the plot
 * totalisation right. At print time the selection, a fresh DocumentParametersBase and a
 * MapParameters built from the view properties are combined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;


using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
// The printed sheet of the document parameters (Common.Map.Config.Sheet names the map configuration's).
using Sheet = Lanlavik.PV.Engine.Printing.IterationParameters.Sheet;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Printing.Map
{
    /// <summary>
    /// The MapKind passed to the constructor decides the DocumentKind, which concrete selection
    /// module SelectionModule is cast to, which input module MainMapModule is cast to, and which
    /// sheet kind counts as the main sheet.
    /// </summary>
    public class PrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
    {
        /// <summary>
        /// Set only in the constructor; each five-case switch on it in this class throws
        /// NotImplementedException for any other kind.
        /// </summary>
        public MapKind MapKind { get; private set; }
        /// <summary>
        /// Optional. When null, sheets are loaded from the map service, the default filter comes
        /// from PVContextManager, and PrintScreen is never chosen or offered. When set and in map
        /// mode, each sheet's filter comes from the map's own loading filter.
        /// </summary>
        public IMapModule MainMapModule { get; set; }

        /// <summary>
        /// These three right types and LabelSelection are set together in GripKindProperty_Changed.
        /// Only one of the entity list, the printing zone list or the label is ReadWrite for a
        /// given grip kind.
        /// </summary>
        public static readonly ViewValueProperty<PrintingModule, RightType> SelectedEntitiesRightTypeProperty = new ViewValueProperty<PrintingModule, RightType>("SelectedEntitiesRightType");
        public static readonly ViewValueProperty<PrintingModule, RightType> SelectedPrintingZonesRightTypeProperty = new ViewValueProperty<PrintingModule, RightType>("SelectedPrintingZonesRightType");
        public static readonly ViewValueProperty<PrintingModule, RightType> LabelSelectionRightTypeProperty = new ViewValueProperty<PrintingModule, RightType>("LabelSelectionRightType");
        /// <summary>
        /// Text shown in place of a list for PrintScreen, or for PrintingZones when no zones were
        /// preselected; cleared to an empty string for Selection.
        /// </summary>
        public static readonly ViewValueProperty<PrintingModule, string> LabelSelectionProperty = new ViewValueProperty<PrintingModule, string>("LabelSelection");

        public RightType SelectedEntitiesRightType
        {
            get { return GetValue(SelectedEntitiesRightTypeProperty); }
            set { SetValue(SelectedEntitiesRightTypeProperty, value); }
        }
        public RightType SelectedPrintingZonesRightType
        {
            get { return GetValue(SelectedPrintingZonesRightTypeProperty); }
            set { SetValue(SelectedPrintingZonesRightTypeProperty, value); }
        }
        public RightType LabelSelectionRightType
        {
            get { return GetValue(LabelSelectionRightTypeProperty); }
            set { SetValue(LabelSelectionRightTypeProperty, value); }
        }
        public string LabelSelection
        {
            get { return GetValue(LabelSelectionProperty); }
            set { SetValue(LabelSelectionProperty, value); }
        }

        /// <summary>
        /// Most of the view values below are copied from MapPrintingSettings in SetSettings and
        /// back in GetSettings. GripKind is not among them, so it is chosen again by Setup each
        /// time.
        /// </summary>
        public static readonly ViewValueProperty<PrintingModule, ScaleKind> ScaleKindProperty = new ViewValueProperty<PrintingModule, ScaleKind>("ScaleKind");
        public static readonly ViewValueProperty<PrintingModule, MapGripKind> GripKindProperty = new ViewValueProperty<PrintingModule, MapGripKind>("GripKind");
        public static readonly ViewValueProperty<PrintingModule, PageOrientations> PageOrientationProperty = new ViewValueProperty<PrintingModule, PageOrientations>("PageOrientation");
        public static readonly ViewValueProperty<PrintingModule, PageDimensions> PageDimensionsProperty = new ViewValueProperty<PrintingModule, PageDimensions>("PageDimension");
        public static readonly ViewValueProperty<PrintingModule, Resolutions> ResolutionProperty = new ViewValueProperty<PrintingModule, Resolutions>("Resolution");
        /// <summary>
        /// Only validated while ScaleKind is UserDefined; see ScaleProperty_Changing for the range.
        /// </summary>
        public static readonly ViewValueProperty<PrintingModule, double> ScaleProperty = new ViewValueProperty<PrintingModule, double>("Scale");
        public static readonly ViewValueProperty<PrintingModule, bool> HasLegendsProperty = new ViewValueProperty<PrintingModule, bool>("HasLegends");
        /// <summary>
        /// The list is replaced as a whole. LegendsProperty_Changed moves the PropertyChanged
        /// subscriptions from the old list to the new one, so items added to the same list later
        /// are not watched.
        /// </summary>
        public static readonly ViewValueProperty<PrintingModule, List<LegendSheet>> LegendsProperty = new ViewValueProperty<PrintingModule, List<LegendSheet>>("Legends");
        public static readonly ViewValueProperty<PrintingModule, bool> HasTitleProperty = new ViewValueProperty<PrintingModule, bool>("HasTitle");
        public static readonly ViewValueProperty<PrintingModule, string> TitleProperty = new ViewValueProperty<PrintingModule, string>("Title");
        public static readonly ViewValueProperty<PrintingModule, bool> HasSubtitleProperty = new ViewValueProperty<PrintingModule, bool>("HasSubtitle");
        public static readonly ViewValueProperty<PrintingModule, string> SubtitleProperty = new ViewValueProperty<PrintingModule, string>("Subtitle");
        public static readonly ViewValueProperty<PrintingModule, bool> HasTechnicianProperty = new ViewValueProperty<PrintingModule, bool>("HasTechnician");
        public static readonly ViewValueProperty<PrintingModule, string> TechnicianProperty = new ViewValueProperty<PrintingModule, string>("Technician");
        public static readonly ViewValueProperty<PrintingModule, bool> HasPagingProperty = new ViewValueProperty<PrintingModule, bool>("HasPaging");
        public static readonly ViewValueProperty<PrintingModule, bool> HasHarvestYearProperty = new ViewValueProperty<PrintingModule, bool>("HasHarvestYear");
        public static readonly ViewValueProperty<PrintingModule, bool> HasPrintingDateProperty = new ViewValueProperty<PrintingModule, bool>("HasPrintingDate");
        /// <summary>
        /// Recomputed by UpdateHasPlotTotalisationRightType whenever HasLegends, the Legends list
        /// or a plot legend's IsSelected changes; it is ReadWrite only when totalisation makes
        /// sense.
        /// </summary>
        public static readonly ViewValueProperty<PrintingModule, RightType> HasPlotTotalisationRightTypeProperty = new ViewValueProperty<PrintingModule, RightType>("HasPlotTotalisationRightType");
        public static readonly ViewValueProperty<PrintingModule, bool> HasPlotTotalisationProperty = new ViewValueProperty<PrintingModule, bool>("HasPlotTotalisation");

        public ScaleKind ScaleKind
        {
            get { return GetValue(ScaleKindProperty); }
            set { SetValue(ScaleKindProperty, value); }
        }
        public MapGripKind GripKind
        {
            get { return GetValue(GripKindProperty); }
            set { SetValue(GripKindProperty, value); }
        }
        public PageOrientations PageOrientation
        {
            get { return GetValue(PageOrientationProperty); }
            set { SetValue(PageOrientationProperty, value); }
        }
        public PageDimensions PageDimension
        {
            get { return GetValue(PageDimensionsProperty); }
            set { SetValue(PageDimensionsProperty, value); }
        }
        public Resolutions Resolution
        {
            get { return GetValue(ResolutionProperty); }
            set { SetValue(ResolutionProperty, value); }
        }
        /// <summary>
        /// The value is sent to printing as ViewSettings.Scale together with ScaleKind.
        /// </summary>
        public double Scale
        {
            get { return GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        public bool HasLegends
        {
            get { return GetValue(HasLegendsProperty); }
            set { SetValue(HasLegendsProperty, value); }
        }
        public List<LegendSheet> Legends
        {
            get { return GetValue(LegendsProperty); }
            set { SetValue(LegendsProperty, value); }
        }
        public bool HasTitle
        {
            get { return GetValue(HasTitleProperty); }
            set { SetValue(HasTitleProperty, value); }
        }
        public string Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public bool HasSubtitle
        {
            get { return GetValue(HasSubtitleProperty); }
            set { SetValue(HasSubtitleProperty, value); }
        }
        public string Subtitle
        {
            get { return GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }
        public bool HasTechnician
        {
            get { return GetValue(HasTechnicianProperty); }
            set { SetValue(HasTechnicianProperty, value); }
        }
        public string Technician
        {
            get { return GetValue(TechnicianProperty); }
            set { SetValue(TechnicianProperty, value); }
        }

        public bool HasPaging
        {
            get { return GetValue(HasPagingProperty); }
            set { SetValue(HasPagingProperty, value); }
        }

        public bool HasHarvestYear
        {
            get { return GetValue(HasHarvestYearProperty); }
            set { SetValue(HasHarvestYearProperty, value); }
        }
        public bool HasPrintingDate
        {
            get { return GetValue(HasPrintingDateProperty); }
            set { SetValue(HasPrintingDateProperty, value); }
        }

        public RightType HasPlotTotalisationRightType
        {
            get { return GetValue(HasPlotTotalisationRightTypeProperty); }
            set { SetValue(HasPlotTotalisationRightTypeProperty, value); }
        }
        /// <summary>
        /// Only used in GetSheets, where it marks totalisations on a plot sheet whose legend is
        /// selected.
        /// </summary>
        public bool HasPlotTotalisation
        {
            get { return GetValue(HasPlotTotalisationProperty); }
            set { SetValue(HasPlotTotalisationProperty, value); }
        }

        /// <summary>
        /// Preferred grip kind for Setup. PrintScreen and PrintingZones are honoured only when
        /// available, otherwise the automatic choice applies; any other value is used as is.
        /// </summary>
        public MapGripKind? DefaultGripKind { get; set; }

        /// <summary>
        /// Holds the chosen entity ids for the Selection grip kind; each Initialize*Parameters
        /// method casts it to the module that matches MapKind.
        /// </summary>
        public ISelectionModule SelectionModule { get; private set; }
        /// <summary>
        /// When its SelectedIds is non-null, those zones are printed in order; when null, whole
        /// printing zone sheets are printed instead.
        /// </summary>
        public SelectedPrintingZoneModule SelectedPrintingZoneModule { get; private set; }
        /// <summary>
        /// Null when the user has no right to printing zones, empty when no visible printing zone
        /// sheet holds any zone under the default filter, and non-empty only when the PrintingZones
        /// grip kind can be offered.
        /// </summary>
        List<Guid> _printingZoneVisibleSheetIds;

        /// <summary>
        /// Built by the MapKind-specific initializer during Setup. At print time the first entry of
        /// its SelectedConceptDictionary receives the current selection and the dictionary is
        /// passed on.
        /// </summary>
        DocumentParametersBase _documentParameters;
        /// <summary>
        /// Filled by LoadSheets with the visible sheets plus the main sheet even if hidden.
        /// GetLegendSheets, GetPrintingZoneSheetIds, GetAdditionalParameters and GetSheets all read
        /// it, so it must be loaded before them.
        /// </summary>
        List<MapCategorySheet> _sheets;
        /// <summary>
        /// Last settings object loaded for the document. GetSettings overwrites the mirrored fields
        /// on this same instance, so any fields it does not touch keep their loaded values.
        /// </summary>
        MapPrintingSettings _settings;
        /// <summary>
        /// Runs once for the type. The length limits and handlers are set on the static property
        /// descriptors shared by every instance, and each handler reaches the right instance
        /// through e.EntityView.
        /// </summary>
        static PrintingModule()
        {
            // Maximum lengths for the three free texts: 50 for the title, 100 for the subtitle, 35
            // for the technician.
            TitleProperty.MaxLength = 50;
            SubtitleProperty.MaxLength = 100;
            TechnicianProperty.MaxLength = 35;

            HasLegendsProperty.Changed += HasLegendsProperty_Changed;
            LegendsProperty.Changed += LegendsProperty_Changed;
            GripKindProperty.Changed += OnGripKindPropertyChanged;
            // DocumentIdProperty is declared on the base module, so its event arguments carry the
            // base view type and need the cast done in OnDocumentIdPropertyChanged.
            DocumentIdProperty.Changed += OnDocumentIdPropertyChanged;
            ScaleProperty.Changing += OnScalePropertyChanging;
        }
        private static void OnGripKindPropertyChanged(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, PrintingModule, MapGripKind> e)
        {
            e.EntityView.GripKindProperty_Changed(sender, e);
        }
        /// <summary>
        /// The DocumentId property is shared with other modules derived from the same base; the
        /// as-cast lets changes on views that are not a PrintingModule pass without effect.
        /// </summary>
        private static void OnDocumentIdPropertyChanged(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            PrintingModule module = e.EntityView as PrintingModule;
            if (module != null)
            {
                module.DocumentIdProperty_Changed(sender, e);
            }
        }
        /// <summary>
        /// Changing runs before the value is accepted and carries a BusinessResult where range
        /// violations are recorded.
        /// </summary>
        private static void OnScalePropertyChanging(object sender, UpdatablePropertyChangingEventArgs<DocumentParametersBase, PrintingModule, double> e)
        {
            e.EntityView.ScaleProperty_Changing(sender, e);
        }
        static void LegendsProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, PrintingModule, List<LegendSheet>> e)
        {
            e.EntityView.LegendsProperty_Changed(e);
        }
        /// <summary>
        /// Unsubscribing from the old list first keeps replaced legend sheets from calling back
        /// into this module; subscribing the new one lets later IsSelected changes update the
        /// totalisation right.
        /// </summary>
        void LegendsProperty_Changed(UpdatablePropertyChangedEventArgs<DocumentParametersBase, PrintingModule, List<LegendSheet>> e)
        {
            if (e.OldValue != null)
            {
                foreach (var sheet in e.OldValue)
                {
                    sheet.PropertyChanged -= LegendSheet_PropertyChanged;
                }
            }
            if (e.CurrentValue != null)
            {
                foreach (var sheet in e.CurrentValue)
                {
                    sheet.PropertyChanged += LegendSheet_PropertyChanged;
                }
            }
            // A new list can differ in whether a plot legend exists or is selected, so the right
            // is recomputed right away.
            UpdateHasPlotTotalisationRightType();
        }

        /// <summary>
        /// Only IsSelected on a plot legend can change the result of GetHasPlotTotalisation, so
        /// other property changes and other sheet kinds are ignored.
        /// </summary>
        void LegendSheet_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected" && ((LegendSheet)sender).SheetBusinessKindKind == SheetBusinessKindKind.Plot)
            {
                UpdateHasPlotTotalisationRightType();
            }
        }

        /// <summary>
        /// Turning legends off makes plot totalisation ReadOnly, and turning them on may make it
        /// ReadWrite again.
        /// </summary>
        static void HasLegendsProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, PrintingModule, bool> e)
        {
            e.EntityView.UpdateHasPlotTotalisationRightType();
        }

        /// <summary>
        /// Either module may be null. The printing zone module receives the selection module only
        /// when both are present.
        /// </summary>
        public PrintingModule(MapKind mapKind, ISelectionModule selectionModule, SelectedPrintingZoneModule selectedPrintingZoneModule)
        {
            MapKind = mapKind;
            SelectionModule = selectionModule;
            SelectedPrintingZoneModule = selectedPrintingZoneModule;

            if (SelectedPrintingZoneModule != null && SelectionModule != null)
            {
                SelectedPrintingZoneModule.SelectionModule = SelectionModule;
            }

            // Each supported map kind maps to one document kind; any other kind throws at
            // construction time.
            switch (MapKind)
            {
                case MapKind.Plot:
                    DocumentKind = DocumentKinds.ParcelMap;
                    break;
                case MapKind.Spreading:
                    DocumentKind = DocumentKinds.PlanCommand;
                    break;
                case MapKind.Islet:
                    DocumentKind = DocumentKinds.IsletMap;
                    break;
                case MapKind.SoilAnalysis:
                    DocumentKind = DocumentKinds.SoilAnalysisMap;
                    break;
                case MapKind.CadastralPlot:
                    DocumentKind = DocumentKinds.CadastralMap;
                    break;
                default:
                    throw new NotImplementedException();
            }
            // The grip kind lookup handler is attached per instance on a shared static property.
            // Each new PrintingModule adds another subscription.
            LookupMapGripKindModule.LookupEvents[GripKindProperty].Initialize += Initialize_LookupGripKind;
        }

        /// <summary>
        /// Tells the grip kind lookup which choices to offer, using the same availability tests as
        /// GetDefaultGripKind. Before Setup fills _printingZoneVisibleSheetIds, printing zones are
        /// reported unavailable.
        /// </summary>
        void Initialize_LookupGripKind(object sender, InitializeLookupModuleEventArgs<LookupMapGripKindParams> e)
        {
            e.Params.PrintingZonesAvailable = _printingZoneVisibleSheetIds != null && _printingZoneVisibleSheetIds.Count != 0;
            e.Params.PrintScreenAvailable = MainMapModule != null && MainMapModule.IsMapMode;
        }

        /// <summary>
        /// The order matters: LoadSheets fills _sheets for the legend and printing zone lookups,
        /// and assigning Legends subscribes to its items. The printing zone ids must exist before
        /// the grip kind is chosen, and preselected zones must be loaded before GripKind is set so
        /// GripKindProperty_Changed sees them.
        /// </summary>
        public void Setup(DocumentPrintingParameters parameters)
        {
            LoadSheets();
            Legends = GetLegendSheets();
            InitSpecificParameters(parameters);
            InitializeLookupDocumentPrinting(parameters.DocumentCode);
            // Must follow LoadSheets, which fills _sheets, and precede GetDefaultGripKind, which
            // reads the result.
            _printingZoneVisibleSheetIds = GetPrintingZoneSheetIds();

            switch (MapKind)
            {
                case MapKind.Plot:
                    InitializePlotParameters(parameters);
                    break;
                case MapKind.Spreading:
                    InitializeSpreadingUnitParameters(parameters);
                    break;
                case MapKind.CadastralPlot:
                    InitializeCadastralPlotParameters(parameters);
                    break;
                case MapKind.Islet:
                    InitializeIsletParameters(parameters);
                    break;
                case MapKind.SoilAnalysis:
                    InitializeSoilAnalysisParameters(parameters);
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Done before the grip kind is set so that GripKindProperty_Changed can find
            // SelectedPrintingZoneModule.SelectedIds already filled.
            UpdateAndLoadSelectedPrintingZoneData();
            GripKind = GetDefaultGripKind();

            // Recomputed once more at the end so the right type matches the final state of Legends
            // and HasLegends.
            UpdateHasPlotTotalisationRightType();
        }

        /// <summary>
        /// Carries over the zones selected in an open printing zone editor. It returns early unless
        /// the map is in map mode, the active sheet is a printing zone sheet, the current module is
        /// the printing zone input module, and at least one item is selected. Example: with two
        /// zones selected, their two ids are set in SelectedItems order and loaded.
        /// </summary>
        private void UpdateAndLoadSelectedPrintingZoneData()
        {
            if (MainMapModule == null || !MainMapModule.IsMapMode || MainMapModule.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind != SheetBusinessKindKind.PrintingZone)
            {
                return;
            }
            var inputModule = MainMapModule.CurrentModule as Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZoneModule;
            if (inputModule == null)
            {
                return;
            }

            var selectedPrintingZoneIds = inputModule.CurrentItems.SelectedItems.Select(item => item.Id).ToList();
            if (selectedPrintingZoneIds.Count == 0)
            {
                return;
            }
            SelectedPrintingZoneModule.SelectedIds = selectedPrintingZoneIds;
            SelectedPrintingZoneModule.LoadData();
        }

        /// <summary>
        /// Sans droit on renvoie null, sinon la liste des feuilles de zones d'impression visibles (vidée s'il n'y a aucune zone d'impression)
        /// </summary>
        private List<Guid> GetPrintingZoneSheetIds()
        {
            // An Unauthorized right on this function makes the method return null, which every
            // availability test treats like having no zones.
            var function = FunctionManager.Instance.GetFunction("236");
            if (function.RightType == RightType.Unauthorized)
            {
                return null;
            }
            // _sheets also holds the main sheet when hidden, so the visibility test is repeated to
            // keep only visible printing zone sheets.
            List<Guid> sheetIds = _sheets.Where(item => item.SheetBusinessKindKind == SheetBusinessKindKind.PrintingZone)
                                         .Where(item => item.MapSheetSettings.IsVisible)
                                         .Select(item => item.SheetId)
                                         .ToList();

            // With no such sheet, the empty list is returned without calling the service.
            if (sheetIds.Count == 0)
            {
                return sheetIds;
            }
            // Counts the zones on those sheets under the default filter. Example: two visible
            // sheets but a count of 0 clear the list, so PrintingZones is neither defaulted nor
            // offered.
            Lanlavik.PV.Common.Map.PrintingZone.PrintingZoneFilter filter = new Lanlavik.PV.Common.Map.PrintingZone.PrintingZoneFilter();
            filter.DefaultFilterSettings = GetDefaultFilter();
            filter.SheetIds = sheetIds;
            var result = ServiceProviderHelper<Lanlavik.PV.Core.Map.PrintingZone.IInputPrintingZoneService>.Instance.Count(filter);
            CheckBusinessResult(result);

            if (result.Value == 0)
            {
                sheetIds.Clear();
            }
            return sheetIds;
        }

        /// <summary>
        /// Chooses the starting grip kind. A usable DefaultGripKind wins. Otherwise: PrintingZones
        /// when zones are available and nothing is selected, then PrintScreen in map mode with
        /// nothing selected, else Selection. Example: map mode, main sheet active, 4 objects
        /// selected gives Selection; with none selected and no zones it gives PrintScreen.
        /// </summary>
        private MapGripKind GetDefaultGripKind()
        {
            if (DefaultGripKind.HasValue)
            {
                switch (DefaultGripKind.Value)
                {
                    case MapGripKind.PrintScreen:
                        if (MainMapModule != null && MainMapModule.IsMapMode)
                        {
                            return MapGripKind.PrintScreen;
                        }
                        // An unavailable preferred kind falls through to the automatic choice
                        // below.
                        break;
                    case MapGripKind.PrintingZones:
                        if (_printingZoneVisibleSheetIds != null && _printingZoneVisibleSheetIds.Count != 0)
                        {
                            return MapGripKind.PrintingZones;
                        }
                        break;
                    // Any other preferred value, Selection included, is returned without an
                    // availability check.
                    default:
                        return DefaultGripKind.Value;
                }
            }

            bool hasSelectedIds = false;
            if (MainMapModule != null)
            {
                if (MainMapModule.IsMapMode)
                {
                    // In map mode a selection counts only while the main sheet is active; objects
                    // selected on another sheet are treated as no selection.
                    hasSelectedIds = MainMapModule.IsMainSheetActive && MainMapModule.PVMapEngine.Content.Selection.Count != 0;
                }
                else
                {
                    // Outside map mode any current object view counts as a selection.
                    hasSelectedIds = MainMapModule.CurrentIMapObjectViews.Any();
                }
            }

            // Printing zones are preferred over a print screen when nothing is selected.
            if (_printingZoneVisibleSheetIds != null && _printingZoneVisibleSheetIds.Count != 0 && !hasSelectedIds)
            {
                return MapGripKind.PrintingZones;
            }

            if (MainMapModule != null && MainMapModule.IsMapMode && !hasSelectedIds)
            {
                return MapGripKind.PrintScreen;
            }

            return MapGripKind.Selection;
        }

        /// <summary>
        /// Takes the sheets from the open map's sheet module when a map engine exists. Otherwise it
        /// loads the whole map for MapKind in the current setting mode and flattens its categories.
        /// </summary>
        private void LoadSheets()
        {
            SheetBusinessKindKind mainSheetKind = MapHelper.GetSheetBusinessKindKind(MapKind);
            IEnumerable<MapCategorySheet> sheets;
            if (MainMapModule != null && MainMapModule.PVMapEngine != null)
            {
                sheets = MainMapModule.SheetModule.GetSheets().Select(item => item.Entity);
            }
            else
            {
                BusinessResult businessResult;
                Common.Map.Map map = ServiceProviderHelper<IMapService>.Instance.LoadMap(MapKind, PVContextManager.CurrentSettingMode, out businessResult);
                CheckBusinessResult(businessResult);

                sheets = map.MapCategories.SelectMany(item => item.MapCategorySheets);
            }
            // The main sheet is kept even when hidden, because GetAdditionalParameters takes the
            // first sheet of the main kind as the active sheet and GetSheets puts the selection
            // filter on it.
            _sheets = sheets.Where(item => item.MapSheetSettings.IsVisible || item.SheetBusinessKindKind == mainSheetKind).ToList();
        }

        /// <summary>
        /// Builds one legend entry per visible, non-printing-zone sheet that is either an
        /// OtherVectorSheet or not a raster sheet. The name and kind are read from the full sheet
        /// fetched through the lookup provider, one fetch per sheet.
        /// </summary>
        private List<LegendSheet> GetLegendSheets()
        {
            List<LegendSheet> legends = new List<LegendSheet>();
            foreach (var sheet in _sheets)
            {
                if (sheet.MapSheetSettings.IsVisible && sheet.SheetBusinessKindKind != SheetBusinessKindKind.PrintingZone)
                {
                    // OtherVectorSheet is accepted whatever IsRasterSheet would say about it.
                    if (sheet.SheetBusinessKindKind == SheetBusinessKindKind.OtherVectorSheet
                        || !UIMapHelper.IsRasterSheet(sheet.SheetBusinessKindKind))
                    {
                        var fullSheet = InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(sheet.SheetId);
                        
                        LegendSheet legendSheet = new LegendSheet(sheet.SheetId);
                        legendSheet.Name = fullSheet.Name;
                        legendSheet.SheetBusinessKindKind = fullSheet.SheetBusinessKind.SheetBusinessKindKind;
                        // Icon order: the sheet kind's own icon, then the miniature icon for
                        // MapMiniature kinds, then the generic vector icon.
                        if (!string.IsNullOrEmpty(fullSheet.SheetBusinessKind.Icon))
                        {
                            legendSheet.IconResourceName = fullSheet.SheetBusinessKind.Icon;
                        }
                        else if (fullSheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.MapMiniature)
                        {
                            legendSheet.IconResourceName = "Icone-24C4E309";
                        }
                        else
                        {
                            legendSheet.IconResourceName = "IconeVecteursAutres";
                        }
                        legends.Add(legendSheet);
                    }
                }
            }
            return legends;
        }

        /// <summary>
        /// Casts MainMapModule to the input module that matches MapKind and returns its current
        /// filter. The callers here reach it only when MainMapModule is not null.
        /// </summary>
        private FilterBase GetMainMapModuleFilter()
        {
            switch (MapKind)
            {
                case MapKind.Plot:
                    return (MainMapModule as InputPlotModule).PlotFilter;
                case MapKind.Spreading:
                    return (MainMapModule as Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnitModule).SpreadingUnitFilter;
                case MapKind.Islet:
                    return (MainMapModule as InputIsletModule).IsletFilter;
                case MapKind.SoilAnalysis:
                    return (MainMapModule as InputSoilAnalysisModule).SoilAnalysisFilter;
                case MapKind.CadastralPlot:
                    return (MainMapModule as InputCadastralPlotModule).CadastralPlotFilter;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Without a map module the global default settings are returned. With one, Clone is called
        /// on the default settings of the map module's filter.
        /// </summary>
        private DefaultFilterSettings GetDefaultFilter()
        {
            if (MainMapModule == null)
            {
                return PVContextManager.DefaultFilterSettings;
            }
            else
            {
                return GetMainMapModuleFilter().DefaultFilterSettings.Clone();
            }
        }
        /// <summary>
        /// An input filter, when given, replaces the module's default filter settings before the
        /// document parameters are built. Without a map module and without selected ids, data is
        /// loaded from the default filter settings and the ids, farms and harvest year are not set.
        /// </summary>
        private void InitializePlotParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            SelectedPlotModule module = SelectionModule as SelectedPlotModule;
            if (documentPrintingParameters.InputFilter != null)
            {
                module.DefaultFilterSettings = documentPrintingParameters.InputFilter.DefaultFilterSettings;
            }

            _documentParameters = module.InitializeDocumentParametersBase(documentPrintingParameters);
            module.DocumentParameters = _documentParameters;
            if (MainMapModule == null)
            {
                if (documentPrintingParameters.SelectedIds == null || documentPrintingParameters.SelectedIds.Count == 0)
                {
                    module.LoadDataDefaultFilterSettings();
                    return;
                }
            }

            module.SelectedIds = documentPrintingParameters.SelectedIds;
            // Farm ids and harvest year come from the document parameters just built, not from the
            // input filter directly.
            module.FarmIds = module.DocumentParameters.DefaultFilterSettings.FarmIds;
            module.HarvestYearId = module.DocumentParameters.DefaultFilterSettings.HarvestYearId;
            module.LoadData();
        }
        /// <summary>
        /// Unlike the plot case, the document parameters are built by a static method and the ids
        /// are always set and loaded.
        /// </summary>
        private void InitializeSpreadingUnitParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            var module = SelectionModule as SelectedSpreadingUnitModule;
            _documentParameters = SelectedSpreadingUnitModule.InitializeDocumentParametersBase(documentPrintingParameters);
            module.DocumentParameters = _documentParameters;
            module.SelectedIds = documentPrintingParameters.SelectedIds;
            module.LoadData();
        }
        /// <summary>
        /// Same steps as the plot case with ids given, including farm ids and harvest year from the
        /// new parameters.
        /// </summary>
        private void InitializeCadastralPlotParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            SelectedCadastralPlotModule module = SelectionModule as SelectedCadastralPlotModule;
            _documentParameters = module.InitializeDocumentParametersBase(documentPrintingParameters);
            module.DocumentParameters = _documentParameters;
            module.SelectedIds = documentPrintingParameters.SelectedIds;
            module.FarmIds = _documentParameters.DefaultFilterSettings.FarmIds;
            module.HarvestYearId = _documentParameters.DefaultFilterSettings.HarvestYearId;
            module.LoadData();
        }
        /// <summary>
        /// Builds the document parameters statically, then sets and loads the selected ids.
        /// </summary>
        private void InitializeIsletParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            var module = SelectionModule as SelectedIsletModule;

            _documentParameters = SelectedIsletModule.InitializeDocumentParametersBase(documentPrintingParameters);
            module.SelectedIds = documentPrintingParameters.SelectedIds;
            module.LoadData();
        }
        private void InitializeSoilAnalysisParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            var module = SelectionModule as SelectedSoilAnalysisModule;

            _documentParameters = SelectedSoilAnalysisModule.InitializeDocumentParametersBase(documentPrintingParameters);
            module.SelectedIds = documentPrintingParameters.SelectedIds;
            module.LoadData();
        }
        /// <summary>
        /// Copies the current view values into the loaded settings object and saves it; a failed
        /// save goes through CheckBusinessResult.
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            MapPrintingSettings settings = GetSettings();
            BusinessResult businessResult;
            ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveMapPrintingSettings(settings, out businessResult);
            CheckBusinessResult(businessResult);
        }
        /// <summary>
        /// Any property violation blocks printing. PrintScreen and PrintingZones print without
        /// selected entities and skip the base check. Selection needs at least one id, then defers
        /// to the base rules.
        /// </summary>
        protected override bool PrintingCommandsCanExecute()
        {
            if (PropertiesViolations.Count > 0)
            {
                return false;
            }
            if (GripKind == MapGripKind.PrintScreen || GripKind == MapGripKind.PrintingZones)
            {
                return true;
            }
            if (SelectionModule.SelectedIds == null || SelectionModule.SelectedIds.Count == 0)
            {
                return false;
            }
            return base.PrintingCommandsCanExecute();
        }

        /// <summary>
        /// Each new document id loads that document's saved map printing settings at the Printing
        /// context level and pushes them into the view.
        /// </summary>
        void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            BusinessResult<MapPrintingSettings> result = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadMapPrintingSettings(e.CurrentValue, PVContextLevel.Printing);
            CheckBusinessResult(result);
            SetSettings(result.Value);
        }
        /// <summary>
        /// Keeps the settings object for GetSettings, then copies each value into its view
        /// property, which raises the usual change handlers. Example: saved legend ids {A, C}
        /// against legends A and B select A and deselect B; C is ignored.
        /// </summary>
        private void SetSettings(MapPrintingSettings settings)
        {
            _settings = settings;

            Scale = settings.Scale;
            ScaleKind = settings.ScaleKind;
            HasTitle = settings.HasTitle;
            Title = settings.Title;
            HasSubtitle = settings.HasSubtitle;
            Subtitle = settings.Subtitle;
            HasTechnician = settings.HasTechnician;
            Technician = settings.Technician;

            HasPrintingDate = settings.HasPrintingDate;
            HasHarvestYear = settings.HasHarvestYear;
            HasPaging = settings.HasPaging;
            HasLegends = settings.HasLegends;
            PageDimension = settings.PageDimension;
            PageOrientation = settings.PageOrientation;
            Resolution = settings.Resolution;

            HasPlotTotalisation = settings.HasPlotTotalisation;

            // A set makes each legend's membership test a single lookup.
            HashSet<Guid> setIds = new HashSet<Guid>(settings.SheetLegendIds);
            foreach (var leg in Legends)
            {
                leg.IsSelected = setIds.Contains(leg.Id);
            }
        }

        /// <summary>
        /// Writes the current view values and DocumentId into the same _settings instance and
        /// returns it. It needs SetSettings to have run first.
        /// </summary>
        private MapPrintingSettings GetSettings()
        {
            _settings.DocumentId = DocumentId;
            _settings.Scale = Scale;
            _settings.ScaleKind = ScaleKind;
            _settings.HasTitle = HasTitle;
            _settings.Title = Title;
            _settings.HasSubtitle = HasSubtitle;
            _settings.Subtitle = Subtitle;
            _settings.HasTechnician = HasTechnician;
            _settings.Technician = Technician;

            _settings.HasPrintingDate = HasPrintingDate;
            _settings.HasHarvestYear = HasHarvestYear;
            _settings.HasPaging = HasPaging;
            _settings.HasLegends = HasLegends;
            _settings.PageDimension = PageDimension;
            _settings.PageOrientation = PageOrientation;
            _settings.Resolution = Resolution;

            _settings.HasPlotTotalisation = HasPlotTotalisation;

            // Ids of selected legends in the order of the Legends list.
            _settings.SheetLegendIds = Legends.Where(item => item.IsSelected).Select(item => item.Id).ToList();

            return _settings;
        }



        /// <summary>
        /// Switches the editable selection area for the new grip kind. Selection enables the entity
        /// list and clears the label. PrintingZones shows the zone list if zones were preselected,
        /// otherwise the zones label. PrintScreen shows only its label. Other values leave
        /// everything unchanged.
        /// </summary>
        void GripKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, PrintingModule, MapGripKind> e)
        {
            switch (e.CurrentValue)
            {
                case MapGripKind.Selection:
                    SelectedPrintingZonesRightType = RightType.Unauthorized;
                    SelectedEntitiesRightType = RightType.ReadWrite;
                    LabelSelectionRightType = RightType.Unauthorized;
                    LabelSelection = string.Empty;
                    break;
                case MapGripKind.PrintingZones:
                    SelectedEntitiesRightType = RightType.Unauthorized;
                    // A null SelectedIds means no zones were preselected, so whole printing zone
                    // sheets will be printed and only a label is shown.
                    if (SelectedPrintingZoneModule.SelectedIds != null)
                    {
                        SelectedPrintingZonesRightType = RightType.ReadWrite;
                        LabelSelectionRightType = RightType.Unauthorized;
                    }
                    else
                    {
                        SelectedPrintingZonesRightType = RightType.Unauthorized;
                        LabelSelectionRightType = RightType.ReadWrite;
                        LabelSelection = ApplicationResources.Instance.GetString("Core.Printing.MapPrintingForm.PrintingZonesSelectionLabel");
                    }
                    break;
                case MapGripKind.PrintScreen:
                    SelectedPrintingZonesRightType = RightType.Unauthorized;
                    SelectedEntitiesRightType = RightType.Unauthorized;
                    LabelSelectionRightType = RightType.ReadWrite;
                    LabelSelection = ApplicationResources.Instance.GetString("Core.Printing.MapPrintingForm.PrintScreenSelectionLabel");
                    break;
            }
        }

        /// <summary>
        /// Only a user-defined scale is range-checked, with bounds 25 and 100000. Example: 20
        /// records a violation in e.BusinessResult, while any value passes under another scale
        /// kind.
        /// </summary>
        void ScaleProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<DocumentParametersBase, PrintingModule, double> e)
        {
            if (ScaleKind == ScaleKind.UserDefined)
            {
                ConsistencyRule.CheckNumberRange((decimal)e.ProposedValue, 25M, 100000M, e.EntityView, "Scale", e.BusinessResult);
            }
        }

        /// <summary>
        /// Copies the current selection, or an empty list, into the first entry of the document
        /// parameters' SelectedConceptDictionary. It then builds a fresh DocumentParametersBase
        /// that reuses only that dictionary, plus the default filter and map-specific parameters.
        /// </summary>
        protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            _documentParameters.SelectedConceptDictionary.First().Value.SelectedIds = SelectionModule.SelectedIds != null ? SelectionModule.SelectedIds.ToList() : new List<Guid>();

            PrintingTaskPVParameters parameters = base.InitializePrintingTaskPVParameters();

            PrintingMapParameters localParam = new PrintingMapParameters();
            {
                localParam.Resolution = Resolution;
                // The live map engine is passed only for a print screen while the map is in map
                // mode.
                if (GripKind == MapGripKind.PrintScreen && MainMapModule.IsMapMode)
                {
                    localParam.CurrentMap = MainMapModule.MapEngine;
                }
            }

            parameters.TaskPVId = DocumentId;
            parameters.DocumentParameters = new DocumentParametersBase();
            parameters.DocumentParameters.UniqueFieldsParameters = new UniqueFieldsParameters();
            parameters.DocumentParameters.DocumentIds = new List<Guid> { DocumentId };
            parameters.DocumentParameters.DefaultFilterSettings = GetDefaultFilter();
            parameters.DocumentParameters.SelectedConceptDictionary = _documentParameters.SelectedConceptDictionary;
            parameters.LocalParameters = localParam;
            parameters.DocumentParameters.AdditionalParameters = GetAdditionalParameters();
            // Marked as executing a filter change preview; ChangeFilterPreviewExecuting is always
            // set to true here.
            parameters.ChangeFilterPreviewExecuting = true;
            return parameters;
        }

        /// <summary>
        /// Packs the view values into MapParameters. Printing zones are sent either as the ordered
        /// selected zone ids or as the visible printing zone sheet ids. The active sheet is the
        /// map's current sheet for PrintScreen, otherwise the first main-kind sheet in _sheets.
        /// </summary>
        private MapParameters GetAdditionalParameters()
        {
            MapParameters additionalParameters = new MapParameters();
            {
                additionalParameters.MapKind = MapKind;
                additionalParameters.ViewSettings = new MapViewSettings();
                additionalParameters.ViewSettings.MapGripKind = GripKind;
                additionalParameters.ViewSettings.ScaleKind = ScaleKind;
                additionalParameters.ViewSettings.Scale = Scale;
                additionalParameters.Sheets = GetSheets();

                if (GripKind == MapGripKind.PrintingZones)
                {
                    if (SelectedPrintingZoneModule.SelectedIds != null)
                    {
                        // The zone order comes from GetOrderedItems, not from the order of
                        // SelectedIds.
                        additionalParameters.ViewSettings.PrintingZoneIds = SelectedPrintingZoneModule.GetOrderedItems().Select(item => item.Id).ToList();
                    }
                    else
                    {
                        additionalParameters.ViewSettings.PrintingZoneSheetIds = _printingZoneVisibleSheetIds;
                    }
                }
                if (GripKind == MapGripKind.PrintScreen)
                {
                    additionalParameters.ActiveSheetId = MainMapModule.LookupActiveSheet.Id;
                }
                else
                {
                    SheetBusinessKindKind mainSheetKind = MapHelper.GetSheetBusinessKindKind(MapKind);
                    additionalParameters.ActiveSheetId = _sheets.First(item => item.SheetBusinessKindKind == mainSheetKind).SheetId;
                }

                additionalParameters.PageDimension = PageDimension;
                additionalParameters.PageOrientation = PageOrientation;
                additionalParameters.HasLegends = HasLegends;

                // Disabled texts are sent as empty strings while the stored texts stay untouched
                // for saving.
                additionalParameters.Title = HasTitle ? Title : string.Empty;
                additionalParameters.Subtitle = HasSubtitle ? Subtitle : string.Empty;
                // The technician also requires a Professional customer kind; otherwise it is blank
                // even when HasTechnician is set.
                additionalParameters.Technician = (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Professional && HasTechnician) ? Technician : string.Empty;

                additionalParameters.HasPaging = HasPaging;
                additionalParameters.HasHarvestYear = HasHarvestYear;
                additionalParameters.HasPrintingDate = HasPrintingDate;
            }

            return additionalParameters;
        }

        /// <summary>
        /// Builds one printing sheet per entry in _sheets except printing zones. A sheet shows its
        /// legend when its legend is selected, and a plot sheet also gets totalisations when
        /// HasPlotTotalisation is on. Example: MapKind Plot, Selection grip, ids {p1, p2}: the plot
        /// sheet filter gets Ids {p1, p2} at Entity level, and other sheets keep their filters.
        /// </summary>
        private List<Sheet> GetSheets()
        {
            List<Sheet> sheets = new List<Sheet>();

            SheetBusinessKindKind mainSheetKind = MapHelper.GetSheetBusinessKindKind(MapKind);
            HashSet<Guid> sheetLegenIdSelecteds = new HashSet<Guid>(Legends.Where(item => item.IsSelected)
                                                                           .Select(item => item.Id));
            foreach (MapCategorySheet item in _sheets)
            {
                if (item.SheetBusinessKindKind == SheetBusinessKindKind.PrintingZone)
                {
                    continue;
                }
                Sheet sheet = new Sheet();
                sheet.Id = item.SheetId;
                sheet.Kind = item.SheetBusinessKindKind;
                sheet.HasLegends = sheetLegenIdSelecteds.Contains(item.SheetId);

                if (sheet.HasLegends && item.SheetBusinessKindKind == SheetBusinessKindKind.Plot && HasPlotTotalisation)
                {
                    sheet.HasTotalisations = true;
                }

                // Filter source order: in map mode the map's own loading filter for each sheet;
                // outside map mode a clone of the input module filter, for the main sheet only.
                if (MainMapModule != null)
                {
                    if (MainMapModule.IsMapMode)
                    {
                        sheet.Filter = MainMapModule.GetBusinessFilterForMapLoading(item.SheetId, item.SheetBusinessKindKind, item.RightLinkLevel, item.UserDataSourceFormat);
                    }
                    else
                    {
                        if (item.SheetBusinessKindKind == mainSheetKind)
                        {
                            sheet.Filter = GetMainMapModuleFilter().Clone();
                        }
                    }
                }

                // Builds a filter from the default filter and the sheet's right link level and
                // data source format when no filter was found above.
                if (sheet.Filter == null)
                {
                    BusinessFilterBuilder filterBuilder = new BusinessFilterBuilder();
                    filterBuilder.DefaultFilter = GetDefaultFilter();

                    filterBuilder.RightLinkLevel = item.RightLinkLevel;
                    filterBuilder.SheetId = item.SheetId;
                    filterBuilder.Execute(item.SheetBusinessKindKind, item.UserDataSourceFormat);

                    sheet.Filter = filterBuilder.Result;
                }
                // For the Selection grip the main sheet's filter, whatever its source, is narrowed
                // to exactly the selected entities.
                if (item.SheetBusinessKindKind == mainSheetKind && GripKind == MapGripKind.Selection)
                {
                    sheet.Filter.LoadingLevel = LoadingLevel.Entity;
                    sheet.Filter.Ids = new HashSet<Guid>(SelectionModule.SelectedIds);
                }
                sheets.Add(sheet);
            }
            return sheets;
        }

        /// <summary>
        /// Sets only ReadWrite or ReadOnly, so the totalisation option stays visible and is merely
        /// locked when unavailable.
        /// </summary>
        private void UpdateHasPlotTotalisationRightType()
        {
            HasPlotTotalisationRightType = GetHasPlotTotalisation() ? RightType.ReadWrite : RightType.ReadOnly;
        }

        /// <summary>
        /// True only when Legends exists, HasLegends is on, and the first plot legend is present
        /// and selected.
        /// </summary>
        private bool GetHasPlotTotalisation()
        {
            if (Legends == null)
            {
                return false;
            }
            if (!HasLegends)
            {
                return false;
            }
            // Only the first plot legend is checked, even if the list holds several.
            LegendSheet legendSheetPlot = Legends.FirstOrDefault(i => i.SheetBusinessKindKind == SheetBusinessKindKind.Plot);
            if (legendSheetPlot == null)
            {
                return false;
            }
            if (!legendSheetPlot.IsSelected)
            {
                return false;
            }

            return true;
        }

    }
}
