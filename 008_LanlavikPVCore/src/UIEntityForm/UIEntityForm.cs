/*
 * Provides a base WPF form that shows a master grid and a detail element in a split container,
 * with a navigator strip, a ribbon contextual tab, and optional map, timeline and sidebar views.
 * The constructor builds the visual tree and the toolbar groups. Setting Master and Detail
 * triggers descriptor callbacks that place them in the tree. Loaded wires the InternalPVModule
 * events, runs the first data load and finishes the toolbar. Display mode switches pass through
 * DisplayDataModeChanging, which saves and may cancel, and then CurrentDisplayDataModeChanged,
 * which shows the matching view. Default filter edits, the business filter dialogs and refreshes
 * all reload through ApplyFilterOnData, which shares the first-load, load-success, dialog-open and
 * saved-key state with the rest of the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Controls;
using Lanlavik.Progiciel.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Help;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.SidebarControl;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Common.UITimeLine;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Diagnostics;
using System.Windows.Input;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Progiciel.Windows.Controls.HelpVideos;

namespace Lanlavik.PV.Core.UIEntityForm
{
	/// <summary>
	/// Formulaire abstrait pour afficher un contrôle ItemsControl et un contrôle FrameworkElement.
	/// Permet également d'afficher une sidebar à la placer en mode Map.
	/// </summary>
	public class UIEntityForm : UIForm
	{
        /// <summary>
        /// Timer for a display mode switch. DisplayDataModeChanging starts it only when
        /// _changedModeStopWatch is true and the old mode was really set. StopStopwatch reports the
        /// elapsed time and then clears it.
        /// </summary>
        protected Stopwatch _stopWatch;
        /// <summary>
        /// Derived forms set this flag. While it is false, a display mode change never starts
        /// _stopWatch.
        /// </summary>
        protected bool _changedModeStopWatch = false;// Le mode Map mais aussi le passage de text à image trigger cet évènement.
        /// <summary>
        /// Stays true until MasterMoveOnCurrent first runs or the map control is first created.
        /// While it is true, ApplyFilterOnData reloads only after a failed load,
        /// OverrideDefaultFilterSettings stores the filter without applying it, and
        /// MasterMoveOnCurrent picks the initial row from OpenMode.
        /// </summary>
        private bool _isFirstLoad = true;

        /// <summary>
        /// Split container. Its Master is the DockPanel built in the constructor, which holds the
        /// navigator strip, grid, map and timeline. Its Slave is Detail when the user has a right
        /// on the Master function.
        /// </summary>
        private readonly DisplayDataControl _masterDetail;
		/// <summary>
		/// Horizontal strip docked at the top of the master panel. It holds the Navigator, or
		/// NavigatorPanel in its place, followed by the video, search, copy, diagnosis and extra
		/// controls. It is hidden in Map mode.
		/// </summary>
		private readonly StackPanel _containerNavigator;
        /// <summary>
        /// Bottom margin of 4 shared by the navigator, the copy button and the diagnosis control,
        /// so they line up in the strip.
        /// </summary>
        private Thickness _containerNavigatorMargin;

        /// <summary>
        /// Created at most once, in Loaded, and only when the help videos are loaded.
        /// </summary>
        private HelpVideosControl _videoButton;

        private const int _defaultFilterToolBarControlIndex = 1;

        /// <summary>
        /// Lets the image ids be loaded in bulk only on the first switch to an image mode.
        /// </summary>
        private bool _firstTimeDisplayImageMode = true;
        private const int _displayModeToolBarControlIndex = 0;
        /// <summary>
        /// Zero means no override. ResizeSidebarControl copies the value to the sidebar only when
        /// it is positive.
        /// </summary>
        private double _minWidthSideControl = 0.0;

        private const int _defaultFilterToolBarGroupIndex = 0;
        /// <summary>
        /// Index into ContextualGroups. Group 0 is the display mode group and group 1 is the
        /// default filter group, both added in the constructor. In group 1, Controls[0] is the
        /// default filter control and Controls[1] is the BusinessFilter button once Loaded adds it.
        /// </summary>
        private const int _businessFilterToolBarGroupIndex = 1;

        /// <summary>
        /// Holds a single tab. Its Groups collection is what ContextualGroups exposes, and its
        /// header follows the form title.
        /// </summary>
        private readonly ToolBarContextualTabGroupAction _internalContextualTabGroupSource;
        /// <summary>
        /// Ribbon wrapper around _defaultFilterSettingsControl. RibbonVisibiltyChanged enables it
        /// only while the application ribbon is not collapsed.
        /// </summary>
        private readonly ToolBarUIControlAction _defaultFilterToolBarControl;
        /// <summary>
        /// "Filter" entry under BusinessFilter, created in Loaded. Its checked state is kept equal
        /// to InternalPVModule.HasBusinessFilterApplied.
        /// </summary>
        private ToolBarMenuItemAction _businessFilterApply;

        /// <summary>
        /// Set when the map control is first created and cleared after ShowBusinessFilter runs.
        /// While it is set, cancelling the filter dialog after a failed load closes the form.
        /// </summary>
        private bool _isFirstMapLoad;
        /// <summary>
        /// Year text last recorded by UpdateInputTitle, so that the next call can find it in the
        /// title and replace it.
        /// </summary>
        private string _oldHarvestYearId;
        /// <summary>
        /// Slave visibility saved when leaving Map mode and restored by DisplayModeMap. Before the
        /// first save it holds Visibility.Visible, the enum's default value.
        /// </summary>
        private Visibility _masterDetailSlaveVisibility;
        /// <summary>
        /// The module's CurrentItems list, read by reflection in Loaded. Its collection and
        /// selection events drive the slave right type.
        /// </summary>
        private ICollection _currentItems;
        /// <summary>
        /// Key of the current row, saved before a reload. MasterMoveOnCurrent uses it to select the
        /// same entity among the new item instances.
        /// </summary>
        private EntityKey _currentKey;
        /// <summary>
        /// These three flags are set from the function resolved in ApplyModificationConceptRight.
        /// They control the navigator buttons, the row editing, the copy button and the search
        /// control rights.
        /// </summary>
        private bool _isModification;
        private bool _isConsultation;
        private bool _isCreation;
        /// <summary>
        /// Filters reported by the last FilterChanging. When it is Departments, the map is not
        /// repositioned. The deferred positioning step resets it to None.
        /// </summary>
        private ChangedFilters _changedFilters;
        /// <summary>
        /// While a filter dialog is open, ApplyFilterOnData returns true without loading, so filter
        /// edits made inside the dialog do not trigger reloads.
        /// </summary>
        private bool _isBusinessFilterModalOpened;

        /// <summary>
        /// Created on first use by InitBusinessFilterForm. The map variant is built along with the
        /// map control. GetCurrentBusinessFilterForm picks one of them by display mode.
        /// </summary>
        private BusinessFilterForm _businessFilterForm;
        protected MapModeFilterForm _mapModeFilterForm;

        /// <summary>
        /// MapModeChanged saves these four fields when the map enters Modification or Merge, and
        /// restores them when it returns to Consultation.
        /// </summary>
        private SidebarMode _previousSideBarMode;
        private SidebarItem _previousSidebarItem;
        private Visibility _previousSlaveVisibility;
        private MapMode _previousMapMode;

        /// <summary>
        /// Runs once for the type. It registers the sidebar format state behavior, makes the image
        /// group's default mode the normal size, and makes Text this class's default display mode.
        /// </summary>
        static UIEntityForm()
        {
            FormatStateBehaviorBase.RegisterBehavior(new SidebarControlFormatStateBehavior());
            DisplayDataModesAvailablesBase.ImageGroup.LastMode = DisplayDataModesAvailablesBase.ImageWithNormalSize;
            CurrentDisplayDataModeProperty.OverrideMetadata(typeof(UIEntityForm), new FrameworkPropertyMetadata(DisplayDataModesAvailables.Text));
        }

        /// <summary>
        ///     Force IsSlaveExpanded value
        /// </summary>
        protected bool IsSlaveExpanded
        {
            get => _masterDetail.IsSlaveExpanded;
            // Writes only on a real change, so no redundant change notification reaches the bound
            // module property.
            set
            {
                if (_masterDetail.IsSlaveExpanded != value)
                {
                    _masterDetail.IsSlaveExpanded = value;
                }
            }
        }

        /// <summary>
        /// Oblige la classe enfant de définir un Width avec cette propriété
        /// </summary>
        protected double MinWidthSideControl
        {
            get => _minWidthSideControl;
            set { _minWidthSideControl = value; }
        }

        /// <summary>
        /// Force la taille maximale de la SidebarControl avec cette propriété
        /// </summary>
        protected double MaximizedWidthSideControl { get; set; }

        /// <summary>
        /// Gets the master minimum height.
        /// </summary>
        /// <value>The master minimum height.</value>
        protected virtual double MasterMinHeight => 170.0;

        private RightType _slaveRightType;
        /// <summary>
        ///  Gets or sets current master details slave right
        /// </summary>
        protected RightType SlaveRightType
        {
            get
            {
                return _slaveRightType;
            }
            set
            {
                if (_slaveRightType == value)
                {
                    return;
                }
                _slaveRightType = value;
                _ = Dispatcher.BeginInvoke(() => { UpdateSlaveRightType(); });
            }
        }

        /// <summary>
        /// Compares again at run time, so a queued update that no longer differs from the
        /// container's value does nothing.
        /// </summary>
        private void UpdateSlaveRightType()
        {
            if (_masterDetail.SlaveRightType != _slaveRightType)
            {
                _masterDetail.SlaveRightType = _slaveRightType;
            }
        }

        /// <summary>
        /// The form lays out its own docked panels and grid scrolling instead of a scrollable host.
        /// </summary>
        public override bool IsScrollableDefault => false;

        /// <summary>
        /// The constructor gives each instance its own empty collection. When items are present,
        /// Loaded builds the sidebar even outside Map mode. In Map mode their accessibility follows
        /// IsMainSheetActive.
        /// </summary>
        public static readonly DependencyProperty CustomizedSidebarItemsProperty =
            DependencyProperty.Register("CustomizedSidebarItems", typeof(ObservableCollection<SidebarItem>), typeof(UIEntityForm), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public ObservableCollection<SidebarItem> CustomizedSidebarItems
        {
            get { return (ObservableCollection<SidebarItem>)GetValue(CustomizedSidebarItemsProperty); }
            set { SetValue(CustomizedSidebarItemsProperty, value); }
        }

        /// <summary>
        /// When set, Loaded replaces the default navigator in the strip with this panel and inserts
        /// the video button after its first Navigator child. The setter's UpdateLayout runs only
        /// when the value goes through this wrapper, not when XAML or a binding sets the property
        /// directly.
        /// </summary>
        public static readonly DependencyProperty NavigatorPanelProperty =
            DependencyProperty.Register("NavigatorPanel", typeof(StackPanel), typeof(UIEntityForm), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// La liste d'éléments à ajouter à la navigator déjà existante de l'écran. Sa position dans la StackPanel : Index 1
        /// </summary>
        public StackPanel NavigatorPanel
        {
            get
            {
                return (StackPanel)GetValue(NavigatorPanelProperty);
            }
            set
            {
                SetValue(NavigatorPanelProperty, value);
                this.UpdateLayout();
            }
        }
        /// <summary>
        /// Created in the constructor with a height of 23. Its buttons are set by
        /// Master_Initialized and ApplyModificationConceptRight. Its DataContext follows Detail's
        /// DataContext, and it is linked to Master at the end of Loaded.
        /// </summary>
        public Navigator Navigator { get; set; }

        /// <summary>
        /// A descriptor callback watches this property. The grid itself is added to the panel only
        /// when it raises Initialized.
        /// </summary>
        public static readonly DependencyProperty MasterProperty =
            DependencyProperty.Register("Master", typeof(DisplayDataItemsControl), typeof(UIEntityForm), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Gets _masterDetail.Master grid
        /// </summary>
        public DisplayDataItemsControl Master
        {
            get
            {
                return (DisplayDataItemsControl)GetValue(MasterProperty);
            }
            set
            {
                SetValue(MasterProperty, value);
            }
        }

        /// <summary>
        /// A descriptor callback watches this property and places the element either as the slave
        /// or inside the master panel.
        /// </summary>
        public static readonly DependencyProperty DetailProperty =
            DependencyProperty.Register("Detail", typeof(FrameworkElement), typeof(UIEntityForm), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public FrameworkElement Detail
        {
            get
            {
                return (FrameworkElement)GetValue(DetailProperty);
            }
            set
            {
                SetValue(DetailProperty, value);
            }
        }

        /// <summary>
        /// Gets the elements added after the navigator.
        /// </summary>
        /// <value>The elements added after the navigator.</value>
        public List<UIElement> ElementsAfterNavigator { get; } = [];

        /// <summary>
        /// Gets or sets the groups of the contextual tab.
        /// </summary>
        public ObservableCollection<ToolBarGroupAction> ContextualGroups
        {
            // Returns the live group list of the single contextual tab, so adding to it changes
            // the ribbon.
            get
            {
                return _internalContextualTabGroupSource.Tabs[0].Groups;
            }
            // Assigning appends each given group after the existing ones. The two constructor
            // groups stay first, so the group indexes used elsewhere still hold.
            set
            {
                foreach (ToolBarGroupAction t in value)
                {
                    _internalContextualTabGroupSource.Tabs[0].Groups.Add(t);
                }
            }
        }

        protected bool IsFirstLoad
        {
            get
            {
                return _isFirstLoad;
            }
            set
            {
                _isFirstLoad = value;
            }
        }

        /// <summary>
        /// Resource id for the modal detail dialog's title when the current item is not being
        /// added. ShowImageModale may suffix it with the ImageTitleBinding value.
        /// </summary>
        public static readonly DependencyProperty TitleModificationIdProperty =
            DependencyProperty.Register("TitleModificationId", typeof(string), typeof(UIEntityForm), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// En mode modification, titre supplémentaire sous forme d'un ID de string de ressourcces
        /// </summary>
        public string TitleModificationId
        {
            get
            {
                return (string)GetValue(TitleModificationIdProperty);
            }
            set
            {
                SetValue(TitleModificationIdProperty, value);
            }
        }

        /// <summary>
        /// Resource id for the modal detail dialog's title when the current item is being added.
        /// </summary>
        public static readonly DependencyProperty TitleAddIdProperty =
            DependencyProperty.Register("TitleAddId", typeof(string), typeof(UIEntityForm), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// En mode ajout, titre supplémentaire sous forme d'un ID de string de ressourcces
        /// </summary>
        public string TitleAddId
        {
            get
            {
                return (string)GetValue(TitleAddIdProperty);
            }
            set
            {
                SetValue(TitleAddIdProperty, value);
            }
        }
        /// <summary>
        /// True for any of the three timeline periods. It selects the timeline view and the
        /// modal-on-append behavior.
        /// </summary>
        protected bool IsCurrentModeTimeLine => CurrentDisplayDataMode == PVDisplayDataModesAvailables.TimeLineOneWeek ||
                                                CurrentDisplayDataMode == PVDisplayDataModesAvailables.TimeLineTwoWeeks ||
                                                CurrentDisplayDataMode == PVDisplayDataModesAvailables.TimeLineOneMonth;

        /// <summary>
        /// Added to the master panel on the first switch to a timeline mode. Its width is taken
        /// from the panel's ActualWidth at that moment.
        /// </summary>
        public static readonly DependencyProperty UITimeLineControlProperty =
            DependencyProperty.Register("UITimeLineControl", typeof(UITimeLineControl), typeof(UIEntityForm), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Contrôle UITimeLineControl
        /// </summary>
        public UITimeLineControl UITimeLineControl
        {
            get
            {
                return (UITimeLineControl)GetValue(UITimeLineControlProperty);
            }
            set
            {
                SetValue(UITimeLineControlProperty, value);
            }
        }

        /// <summary>
        /// When set, Loaded passes it as the parameter of the settings button command.
        /// </summary>
        public Type ShowSettingOn { get; set; }
        /// <summary>
        /// The constructor sets Read. On first load MasterMoveOnCurrent selects the first row in
        /// Read (outside Map mode), and in Edit selects the last row or adds a new one.
        /// </summary>
        public OpenModeState OpenMode { get; set; }

        /// <summary>
        /// Captured once in the constructor from the current setting mode.
        /// </summary>
        public PVContextLevel OpenSettingMode { get; set; }

        /// <summary>
        /// Loaded records this event kind once, unless it is None.
        /// </summary>
        public static readonly DependencyProperty FormThirdEventKindProperty =
            DependencyProperty.Register("FormThirdEventKind", typeof(ThirdEventKind), typeof(UIEntityForm), new PropertyMetadata(ThirdEventKind.None));

        public ThirdEventKind FormThirdEventKind
        {
            get { return (ThirdEventKind)GetValue(FormThirdEventKindProperty); }
            set { SetValue(FormThirdEventKindProperty, value); }
        }

        public static readonly DependencyProperty DefaultFilterSettingsAddableControlProperty =
            DependencyProperty.Register("DefaultFilterSettingsAddableControl", typeof(FrameworkElement), typeof(UIEntityForm), new UIPropertyMetadata(null, DefaultFilterSettingsAddableControlPropertyChangedCallback));

        /// <summary>
        /// Extra filter criteria shown beside the default filter. Loaded gives it the form's
        /// DataContext.
        /// </summary>
        public FrameworkElement DefaultFilterSettingsAddableControl
        {
            get { return (FrameworkElement)GetValue(DefaultFilterSettingsAddableControlProperty); }
            set { SetValue(DefaultFilterSettingsAddableControlProperty, value); }
        }

        /// <summary>
        /// Only a non-null FrameworkElement is forwarded. Setting null leaves the previous control
        /// in the settings control.
        /// </summary>
        private static void DefaultFilterSettingsAddableControlPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIEntityForm form && e.NewValue is FrameworkElement addableControl)
            {
                form._defaultFilterSettingsControl.DefaultFilterSettingsAddableControl = addableControl;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this control already exists when
        /// the constructor wraps it in the toolbar action and when the callbacks write to it.
        /// </summary>
        private readonly DefaultFilterSettingsControl _defaultFilterSettingsControl = new DefaultFilterSettingsControl();

        public static readonly DependencyProperty FilterCompaniesOverrideRightTypeProperty =
            DependencyProperty.Register("FilterCompaniesOverrideRightType", typeof(Lanlavik.Rights.RightType), typeof(UIEntityForm), new UIPropertyMetadata(Lanlavik.Rights.RightType.Modification, FilterCompaniesOverrideRightTypePropertyChangedCallback));

        /// <summary>
        /// The default is Modification. The getter returns None when the function "CompanyMaster"
        /// is missing or has no right. The change callback forwards the raw set value, while
        /// InitBusinessFilterForm and Loaded read this getter.
        /// </summary>
        public Lanlavik.Rights.RightType FilterCompaniesOverrideRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("CompanyMaster") == null ||
                    FunctionManager.Instance.GetFunction("CompanyMaster").RightType == RightType.None)
                {
                    return RightType.None;
                }
                return (Lanlavik.Rights.RightType)GetValue(FilterCompaniesOverrideRightTypeProperty);
            }
            set { SetValue(FilterCompaniesOverrideRightTypeProperty, value); }
        }

        private static void FilterCompaniesOverrideRightTypePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIEntityForm form)
            {
                form._defaultFilterSettingsControl.CompaniesOverrideRightType = (Lanlavik.Rights.RightType)e.NewValue;
            }
        }

        public static readonly DependencyProperty FilterFarmsOverrideRightTypeProperty =
            DependencyProperty.Register("FilterFarmsOverrideRightType", typeof(Lanlavik.Rights.RightType), typeof(UIEntityForm), new UIPropertyMetadata(Lanlavik.Rights.RightType.Modification, FilterFarmsOverrideRightTypePropertyChangedCallback));

        /// <summary>
        /// Same rule as the companies right, applied to the function registered under "10229": a
        /// missing function or a None right reads as None.
        /// </summary>
        public Lanlavik.Rights.RightType FilterFarmsOverrideRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("10229") == null ||
                    FunctionManager.Instance.GetFunction("10229").RightType == RightType.None)
                {
                    return RightType.None;
                }
                return (Lanlavik.Rights.RightType)GetValue(FilterFarmsOverrideRightTypeProperty);
            }
            set { SetValue(FilterFarmsOverrideRightTypeProperty, value); }
        }

        private static void FilterFarmsOverrideRightTypePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIEntityForm form)
            {
                form._defaultFilterSettingsControl.FarmsOverrideRightType = (Lanlavik.Rights.RightType)e.NewValue;
            }
        }

        public static readonly DependencyProperty FilterFarmsGroupOverrideRightTypeProperty =
            DependencyProperty.Register("FilterFarmsGroupOverrideRightType", typeof(Lanlavik.Rights.RightType), typeof(UIEntityForm), new UIPropertyMetadata(Lanlavik.Rights.RightType.Modification, FilterFarmsGroupOverrideRightTypePropertyChangedCallback));

        /// <summary>
        /// Same rule, applied to the function registered under "127".
        /// </summary>
        public Lanlavik.Rights.RightType FilterFarmsGroupOverrideRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("127") == null ||
                    FunctionManager.Instance.GetFunction("127").RightType == Lanlavik.Rights.RightType.None)
                {
                    return Lanlavik.Rights.RightType.None;
                }
                return (Lanlavik.Rights.RightType)GetValue(FilterFarmsGroupOverrideRightTypeProperty);
            }
            set { SetValue(FilterFarmsGroupOverrideRightTypeProperty, value); }
        }

        private static void FilterFarmsGroupOverrideRightTypePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIEntityForm form)
            {
                form._defaultFilterSettingsControl.FarmsGroupOverrideRightType = (Lanlavik.Rights.RightType)e.NewValue;
            }
        }

        public static readonly DependencyProperty FilterHarvestYearOverrideRightTypeProperty =
            DependencyProperty.Register("FilterHarvestYearOverrideRightType", typeof(Lanlavik.Rights.RightType), typeof(UIEntityForm), new UIPropertyMetadata(Lanlavik.Rights.RightType.Modification, FilterHarvestYearOverrideRightTypePropertyChangedCallback));

        /// <summary>
        /// Unlike the other three, there is no function check here. The stored value is returned as
        /// is, and UpdateInputTitle shows the harvest year only when it is Modification.
        /// </summary>
        public Lanlavik.Rights.RightType FilterHarvestYearOverrideRightType
        {
            get { return (Lanlavik.Rights.RightType)GetValue(FilterHarvestYearOverrideRightTypeProperty); }
            set { SetValue(FilterHarvestYearOverrideRightTypeProperty, value); }
        }

        private static void FilterHarvestYearOverrideRightTypePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIEntityForm form)
            {
                form._defaultFilterSettingsControl.HarvestYearOverrideRightType = (Lanlavik.Rights.RightType)e.NewValue;
            }
        }

        private Lanlavik.PV.Core.Map.UIMapForm.UIMapControl _uIMapControl;
        private Lanlavik.PV.Core.Map.Sheet.SheetsControl _sheetsControl;
        private SidebarItem _mapToolsSidebarItem;
        /// <summary>
        /// ApplySidebarFormatState renames the single sidebar to one of these two names by mode, so
        /// its format state is stored and applied separately for Map and for Text.
        /// </summary>
        private const string MapSidebarControlName = "xMapSidebarControl";
        private const string TextSidebarControlName = "xTextSidebarControl";

        public static readonly DependencyProperty FarmsSelectionModeProperty =
            DependencyProperty.Register("FarmsSelectionMode", typeof(Lanlavik.Windows.Controls.LookupSelectionMode), typeof(UIEntityForm), new UIPropertyMetadata(Lanlavik.Windows.Controls.LookupSelectionMode.Multiple, FarmsSelectionModePropertyChangedCallback));

        /// <summary>
        /// The default is Multiple. Changes go to the settings control. The module's
        /// DefaultFilterModule receives the value only when InternalPVModule is assigned.
        /// </summary>
        public Lanlavik.Windows.Controls.LookupSelectionMode FarmsSelectionMode
        {
            get { return (Lanlavik.Windows.Controls.LookupSelectionMode)GetValue(FarmsSelectionModeProperty); }
            set { SetValue(FarmsSelectionModeProperty, value); }
        }

        private static void FarmsSelectionModePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIEntityForm form)
            {
                form._defaultFilterSettingsControl.FarmsSelectionMode = (Lanlavik.Windows.Controls.LookupSelectionMode)e.NewValue;
            }
        }

        /// <summary>
        /// Created once by InitializeMapSidebarControl, then inserted as the first child of the
        /// form's content and docked left of the split container.
        /// </summary>
        public SidebarControl SidebarControl { get; private set; }

        /// <summary>
        /// Switches to the map view. Without the Modification right on function "114", it sets the
        /// mode back to Text, which raises a new mode change. On the first call it creates the map,
        /// hooks the DataContext events, initializes the engine and sidebar, and builds the map
        /// filter form. On later calls it only resets the selection. Both paths then set sidebar
        /// accessibility and restore the saved slave visibility.
        /// </summary>
        private void DisplayModeMap()
        {
            Lanlavik.Rights.Function f = FunctionManager.Instance.GetFunction("114");
            if (f == null || f.RightType != RightType.Modification)
            {
                CurrentDisplayDataMode = DisplayDataModesAvailables.Text;
                return;
            }
            InternalPVModule.IsMapMode = true;
            if (_uIMapControl == null)
            {
                _uIMapControl = new Lanlavik.PV.Core.Map.UIMapForm.UIMapControl
                {
                    Name = "xMapForm"
                };
                (DataContext as INotifyPropertyChanged).PropertyChanged += DataContext_PropertyChanged;
                (DataContext as IMapModule).ShowMapFilter += UIEntityForm_ShowMapFilter;
                // Creating the map counts as the first load being done, so later ApplyFilterOnData
                // calls reload. _isFirstMapLoad marks the map's own first load for
                // ShowBusinessFilter.
                _isFirstLoad = false;
                _isFirstMapLoad = true;
                InternalPVModule.InitializeMap(_uIMapControl.Engine);
                // Queued at Background priority, so the initial positioning runs after pending
                // layout and loading work.
                _ = Dispatcher.BeginInvoke(() =>
                {
                    InternalPVModule.InitializeMapPosition(true);
                }, System.Windows.Threading.DispatcherPriority.Background);
                InitializeMapSidebarControl();
                (_masterDetail.Master as DockPanel).Children.Add(_uIMapControl);
                // With no current item, the deferred step clears the selection and toggles slave
                // management on then off. Unless the right type is None, this leaves it at
                // Consultation.
                if (this.InternalPVModule.CurrentItem is null)
                {
                    _ = this.Dispatcher.BeginInvoke(() =>
                    {
                        this.InternalPVModule.MoveCurrentTo(null);
                        this.MasterDetail_SlaveManagement(true);
                        this.MasterDetail_SlaveManagement(false);
                    }, System.Windows.Threading.DispatcherPriority.Loaded);
                }
                // Built once with the current sheet filter kinds, the map kind and the module's
                // map filter module. Later changes to the sheets are applied by
                // UpdateMapModeFilterFormTabs.
                _mapModeFilterForm = new MapModeFilterForm(this.InternalPVModule.SheetModule.GetSheetBusinessKindKindFilters(), this.InternalPVModule.MapKind, this.InternalPVModule.MapModeFilterModule);
            }
            else
            {
                InternalPVModule.InitSelection();
            }
            // Legend and sheet tabs are enabled only in Map mode. Custom tabs follow whether the
            // main sheet is active.
            SetMapSidebarItemsAccessibility();

            if (CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                SetCustomSidebarItemsAccessibility(InternalPVModule.IsMainSheetActive);
            }

            FunctionManager.SetOverrideVisibility(SidebarControl, Visibility.Visible);

            // Restores what DisplayDataModeChanging saved when Map mode was last left. On the
            // first visit this is Visible.
            _masterDetail.SlaveVisibility = _masterDetailSlaveVisibility;

            // Collapses the navigator strip and the grid and shows the map.
            UpdateMasterComponentsVisibity();
        }

        /// <summary>
        /// Does nothing before the sidebar exists. Otherwise it enables the legend and sheet tabs
        /// only while the display mode is Map.
        /// </summary>
        private void SetMapSidebarItemsAccessibility()
        {
            if (SidebarControl == null)
            {
                return;
            }
            var isAccessible = CurrentDisplayDataMode == DisplayDataModesAvailables.Map;
            SetSidebarItemAccessibility("xLegendItemSidebarItem", isAccessible);
            SetSidebarItemAccessibility("xSheetManagerSidebarItem", isAccessible);
        }

        /// <summary>
        /// After toggling the custom tabs, a current tab that became inaccessible is replaced by
        /// the first accessible tab, or by null if none is accessible.
        /// </summary>
        private void SetCustomSidebarItemsAccessibility(bool isAccessible)
        {
            if (SidebarControl == null || CustomizedSidebarItems == null)
            {
                return;
            }
            foreach (SidebarItem si in CustomizedSidebarItems)
            {
                SetSidebarItemAccessibility(si.Name, isAccessible);
            }
            if (SidebarControl.CurrentSidebarItem?.IsAccessible == false)
            {
                SidebarControl.CurrentSidebarItem = SidebarControl.SidebarItems.FirstOrDefault(si => si.IsAccessible);
            }
        }

        /// <summary>
        /// Finds the tab by Name. An unknown name is ignored.
        /// </summary>
        private void SetSidebarItemAccessibility(string name, bool isAccessible)
        {
            SidebarItem? sidebarItem = SidebarControl.SidebarItems.FirstOrDefault(si => si.Name == name);
            if (sidebarItem != null)
            {
                sidebarItem.IsAccessible = isAccessible;
            }
        }

        /// <summary>
        /// Raised by the map module to ask for a filter on a sheet kind. The dialog starts on that
        /// kind's tab and marks the tab in error when asked. OK applies the filter and clears the
        /// error marks only if the load succeeds. Any other result sets e.Cancel for the caller.
        /// </summary>
        private void UIEntityForm_ShowMapFilter(object sender, ShowMapFilterEventArgs e)
        {

            UpdateMapModeFilterFormTabs();
            _mapModeFilterForm.BusinessDefaultFilterSettingsModule.CurrentEntity = InternalPVModule.DefaultFilterModule.CurrentItem.UpdatingEntity;
            _mapModeFilterForm.SetCurrentTab(e.CurrentSheetBusinessKindKind);
            if (e.InError)
            {
                _mapModeFilterForm.InErrors.Add(e.CurrentSheetBusinessKindKind);

            }

            // The flag goes back to false before ApplyFilterOnData, otherwise the apply would
            // return early without loading.
            this._isBusinessFilterModalOpened = true;
            var result = this._mapModeFilterForm.ShowDialog();
            this._isBusinessFilterModalOpened = false;
            if (result == DialogResult.OK)
            {
                if (this.ApplyFilterOnData())
                {
                    this._mapModeFilterForm.InErrors.Clear();
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Builds the sidebar once. The legend, sheet and map tool tabs are added only when Map is
        /// an allowed mode, and the custom tabs follow them. The sidebar is docked left in the
        /// content, gets the format state for the current mode and binds F9 to showing the active
        /// sheet.
        /// </summary>
        private void InitializeMapSidebarControl()
        {
            if (SidebarControl == null)
            {
                SidebarControl = new SidebarControl();

                ResizeSidebarControl();

                if (InternalPVModule.IsMapMode)
                {
                    SidebarControl.Name = MapSidebarControlName;
                }
                else
                {
                    SidebarControl.Name = TextSidebarControlName;
                }
                if (AllowedDisplayDataModes != null && AllowedDisplayDataModes.Contains(DisplayDataModesAvailables.Map))
                {
                    SidebarItem legendItemSidebarItem = new SidebarItem
                    {
                        Content = new Map.SideBar.Legend.TabLegend(),
                        ResourceId = "IconeTheme",
                        Name = "xLegendItemSidebarItem",
                        Title = ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.Legend"),
                        ButtonLabel = ApplicationResources.Instance.GetString("Core.Map.SideBar.SideBar.Legend"),
                        IsAccessible = CurrentDisplayDataMode == DisplayDataModesAvailables.Map
                    };
                    SidebarControl.SidebarItems.Add(legendItemSidebarItem);

                    // Création du tabItem de contrôle des sheets
                    SidebarItem sheetTabItem = new SidebarItem
                    {
                        Title = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Layer"),
                        ResourceId = "IconeSheet", //la ressource est celle existante dans map pour la carte
                        Name = "xSheetManagerSidebarItem",
                        ButtonLabel = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Layer"),
                    };
                    // Sheet and tool tab accessibility come one way from the DataContext
                    // properties SheetsTabAccessible and ToolsTabAccessible, unlike the legend,
                    // which SetMapSidebarItemsAccessibility sets.
                    sheetTabItem.SetBinding(SidebarItem.IsAccessibleProperty, new Binding("SheetsTabAccessible") { Mode = BindingMode.OneWay, Source = DataContext });
                    if (_sheetsControl == null)
                    {
                        this._sheetsControl = new Map.Sheet.SheetsControl
                        {
                            DataContext = InternalPVModule.SheetModule
                        };
                    }
                    sheetTabItem.Content = _sheetsControl;
                    SidebarControl.SidebarItems.Add(sheetTabItem);

                    // Création du tabItem de contrôle des outils de la carte
                    _mapToolsSidebarItem = new SidebarItem
                    {
                        ResourceId = "IconeOutils", //la ressource est celle existante dans map pour la carte
                        Name = "xMapToolsSidebarItem",
                        Title = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.ToolCarto"),
                        ButtonLabel = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.ToolCarto"),
                    };
                    _mapToolsSidebarItem.SetBinding(SidebarItem.IsAccessibleProperty, new Binding("ToolsTabAccessible") { Mode = BindingMode.OneWay, Source = DataContext });
                    _mapToolsSidebarItem.Content = new Map.SideBar.MapToolsSidebarItem();
                    SidebarControl.SidebarItems.Add(_mapToolsSidebarItem);
                }

                foreach (SidebarItem customItem in CustomizedSidebarItems)
                {
                    SidebarControl.SidebarItems.Add(customItem);
                }

                // Starts on the first accessible tab. An empty sidebar keeps no current tab.
                if (SidebarControl.SidebarItems.Count > 0)
                {
                    SidebarControl.CurrentSidebarItem = SidebarControl.SidebarItems.FirstOrDefault(si => si.IsAccessible);
                }

                (Content as DockPanel).Children.Insert(0, SidebarControl);
                DockPanel.SetDock(SidebarControl, Dock.Left);
                SidebarControl.SetValue(UIFormatStateManager.FormatStateModeProperty, FormatStateMode.Clone);

                ApplySidebarFormatState();

                if (InternalPVModule.SheetModule != null)
                {
                    SidebarControl.InputBindings.Add(new InputBinding(InternalPVModule.SheetModule.DisplayActiveSheetCommand, new ExtendedKeyGesture(Key.F9)));
                }

                FunctionManager.SetOverrideVisibility(SidebarControl, Visibility.Visible);
            }
        }

        /// <summary>
        /// Chooses the sidebar name, display mode label and stored format by IsMapMode, then
        /// applies the format under that name. Nothing is applied when the module returns no format
        /// for the mode.
        /// </summary>
        private void ApplySidebarFormatState()
        {
            if (SidebarControl == null)
            {
                return;
            }
            string? sidebarControlName;
            SidebarControlFormatState? formatState;
            if (InternalPVModule.IsMapMode)
            {
                sidebarControlName = MapSidebarControlName;
                SidebarControl.DisplayDataMode = "Map";
                formatState = InternalPVModule.MapSidebarControlFormat();
            }
            else
            {
                sidebarControlName = TextSidebarControlName;
                SidebarControl.DisplayDataMode = "Text";
                formatState = InternalPVModule.TextSidebarControlFormat();
            }

            // ne fonctionne pas sinon
            SidebarControl.Name = sidebarControlName;
            if (formatState != null)
            {
                FormatStateManager.ApplyFormat(sidebarControlName, formatState);
            }
        }

        /// <summary>
        /// Hooked when the map is first created. A MapMode change adapts the sidebar. An
        /// IsMainSheetActive change shows the slave when the main sheet is active or the form is
        /// not in map mode, and toggles the custom tabs the same way.
        /// </summary>
        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MapMode")
            {
                MapModeChanged();
            }
            else if (e.PropertyName == "IsMainSheetActive")
            {
                if (InternalPVModule.IsMainSheetActive || !InternalPVModule.IsMapMode)
                {
                    _masterDetail.SlaveVisibility = Visibility.Visible;
                }
                else
                {
                    _masterDetail.SlaveVisibility = Visibility.Collapsed;
                }
                SetCustomSidebarItemsAccessibility(InternalPVModule.IsMainSheetActive);
            }
        }

        /// <summary>
        /// Runs only when the sidebar exists and the map mode really changed. Modification and
        /// Merge save the sidebar mode, current tab and slave visibility, then lock tab navigation
        /// and open the highlighted tools tab. Only Modification also hides the slave. Consultation
        /// unlocks navigation and restores the saved state once one has been saved.
        /// </summary>
        private void MapModeChanged()
        {
            if (SidebarControl == null)
            {
                return;
            }

            if (_previousMapMode == InternalPVModule.MapMode)
            {
                return;
            }
            _previousMapMode = InternalPVModule.MapMode;
            if (InternalPVModule.MapMode == MapMode.Consultation)
            {
                SidebarControl.IsTabNavigationEnabled = true;
                // Removes the highlight from the tab that is current on entry, which is the tools
                // tab set in an edit mode.
                SidebarControl.CurrentSidebarItem.IsHighlight = false;
                if (_previousSidebarItem != null)
                {
                    SidebarControl.CurrentSidebarItem = _previousSidebarItem;
                    SidebarControl.SidebarMode = _previousSideBarMode;
                    _masterDetail.SlaveVisibility = _previousSlaveVisibility;
                }
            }
            else if (InternalPVModule.MapMode == MapMode.Modification || InternalPVModule.MapMode == MapMode.Merge)
            {
                SidebarControl.IsTabNavigationEnabled = false;
                _previousSideBarMode = SidebarControl.SidebarMode;
                SidebarControl.SidebarMode = Common.SidebarControl.SidebarMode.Expand;
                _previousSidebarItem = SidebarControl.CurrentSidebarItem;
                SidebarControl.CurrentSidebarItem = _mapToolsSidebarItem;
                _mapToolsSidebarItem.IsHighlight = true;
                _previousSlaveVisibility = _masterDetail.SlaveVisibility;
                if (InternalPVModule.MapMode == MapMode.Modification)
                {
                    _masterDetail.SlaveVisibility = Visibility.Collapsed;
                }
            }
        }

        protected BusinessFilterForm BusinessFilterForm
        {
            get { return _businessFilterForm; }
            set { _businessFilterForm = value; }
        }

        public static readonly DependencyProperty BusinessFilterProperty =
            DependencyProperty.Register("BusinessFilter", typeof(ToolBarSplitButtonAction), typeof(UIEntityForm), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// When set before Loaded, Loaded names it, adds the apply and clear entries, places it in
        /// the default filter group and binds the two filter commands.
        /// </summary>
        public ToolBarToggleSplitButtonAction BusinessFilter
        {
            get { return (ToolBarToggleSplitButtonAction)GetValue(BusinessFilterProperty); }
            set { SetValue(BusinessFilterProperty, value); }
        }


        /// <summary>
        /// Module pilotant la carte si nécessaire
        /// </summary>
        public IPVModule InternalPVModule
        {
            get
            {
                return this._internalPVModule;
            }
            // Moves the PropertyChanged subscription from the old module to the new one and
            // follows its CurrentModule. FarmsSelectionMode is pushed to the default filter module
            // at this moment only.
            set
            {
                if (this._internalPVModule != null)
                {
                    this._internalPVModule.PropertyChanged -= this.InternalPVModule_PropertyChanged;
                    this.CurrentModule = null;
                }
                this._internalPVModule = value;
                if (this._internalPVModule != null)
                {
                    this._internalPVModule.PropertyChanged += this.InternalPVModule_PropertyChanged;
                    this.CurrentModule = this._internalPVModule.CurrentModule;
                    if (this._internalPVModule.DefaultFilterModule != null)
                    {
                        this._internalPVModule.DefaultFilterModule.SetFarmsSelectionMode(this.FarmsSelectionMode);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps CurrentModule equal to the module's CurrentModule, so the merge dialog handler
        /// follows the active sub-module.
        /// </summary>
        void InternalPVModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentModule")
            {
                this.CurrentModule = this.InternalPVModule.CurrentModule;
            }
        }

        /// <summary>
        /// The setter hooks ShowMergeDialog only when the module is an InputPlotModule, after
        /// unhooking it from the previous one. Setting the same instance does nothing.
        /// </summary>
        internal IMapModule CurrentModule
        {
            get
            {
                return this._currentModule;
            }
            private set
            {
                if (this._currentModule == value)
                    return;

                if (this._currentModule != null && this._currentModule is Lanlavik.PV.Core.Parcels.Plot.InputPlotModule)
                {
                    ((Lanlavik.PV.Core.Parcels.Plot.InputPlotModule)this._currentModule).ShowMergeDialog -= this.Plots_ShowMergeDialog;
                }

                this._currentModule = value;

                if (this._currentModule != null && this._currentModule is Lanlavik.PV.Core.Parcels.Plot.InputPlotModule)
                {
                    ((Lanlavik.PV.Core.Parcels.Plot.InputPlotModule)this._currentModule).ShowMergeDialog += this.Plots_ShowMergeDialog;
                }
            }
        }

        /// <summary>
        /// Hook for derived forms. Loaded binds it and CopyToCanExecute to the module's
        /// CopyToCommand when the copy button is shown.
        /// </summary>
        protected virtual void ShowCopyToCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        protected virtual void CopyToCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Read once in Loaded. It takes effect only when the form has the consultation or
        /// modification right.
        /// </summary>
        public bool IsCopyToButtonNeedToBeVisible { get; set; }

        /// <summary>
        /// Read once in Loaded. It adds a diagnosis control bound to the DataContext's diagnosis
        /// summary.
        /// </summary>
        public bool IsDiagnosisEnabled { get; set; }

        /// <summary>
        /// Actualisation des données
        /// </summary>
        public static readonly RoutedCommand ActualizeDataCommand = new RoutedCommand
                                                                    (
                                                                    "DataActualized",
                                                                    typeof(Lanlavik.PV.UIContracts.Menus.MainAction),
                                                                    new InputGestureCollection() { new KeyGesture(Key.F5) }
                                                                    );

        /// <summary>
        /// F5 and the module's NeedDataActualized both end in ActualizeData.
        /// </summary>
        private void ActualizeDataCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ActualizeData();
        }

        /// <summary>
        /// Commande suppression du filtre de sélection
        /// </summary>
        private DelegateCommand _clearBusinessFilterFormCommand;
        /// <summary>
        /// Created on first access and then reused. It clears the business filter.
        /// </summary>
        public DelegateCommand ClearBusinessFilterFormCommand
        {
            get
            {
                if (_clearBusinessFilterFormCommand == null)
                {
                    _clearBusinessFilterFormCommand = new DelegateCommand("ClearBusinessFilterFormCommandCommand", typeof(UIEntityForm), ClearBusinessFilterFormCommand_Execute);
                }

                return _clearBusinessFilterFormCommand;
            }
        }

        /// <summary>
        /// Creates the business filter form first only for a plot business filter module. Clearing
        /// happens only if the pending changes save, then both filter forms are cleared and the
        /// data reloads.
        /// </summary>
        private void ClearBusinessFilterFormCommand_Execute(object parameter)
        {
            if (BusinessFilterForm == null && InternalPVModule.BusinessFilterModule is Parcels.Plot.PlotBusinessFilterModule)
            {
                InitBusinessFilterForm();
            }

            if (InternalPVModule.Save(false))
            {
                if (BusinessFilterForm != null)
                {
                    BusinessFilterForm.ClearFilter();
                }
                if (_mapModeFilterForm != null)
                {
                    _mapModeFilterForm.ClearFilter();
                }
                ApplyFilterOnData();
            }
        }

        /// <summary>
        /// Commande Filtre de sélection
        /// </summary>
        private DelegateCommand _businessFilterFormCommand;
        public DelegateCommand BusinessFilterFormCommand
        {
            get
            {
                if (_businessFilterFormCommand == null)
                {
                    _businessFilterFormCommand = new DelegateCommand("BusinessFilterFormCommand", typeof(UIEntityForm), BusinessFilterFormCommand_Execute);
                }

                return _businessFilterFormCommand;
            }
        }

        /// <summary>
        /// Saves the current row key and pending edits before opening the dialog, and stops if the
        /// save fails. A deep copy of the default filter taken before the dialog lets a cancel roll
        /// back filter edits made inside it. OK reloads through ApplyFilterOnData after the open
        /// flag is cleared.
        /// </summary>
        private void BusinessFilterFormCommand_Execute(object parameter)
        {
            // test si besoin de sauvegarder
            var saveOk = true;
            InitBusinessFilterForm();
            if (InternalPVModule.CurrentItem != null)
            {
                var value = InternalPVModule.CurrentItem.KeyOfEntity;
                if (value != null)
                {
                    _currentKey = EntityKey.Create(value);
                }
                saveOk = InternalPVModule.Save(false);
            }

            if (!saveOk)
            {
                return;
            }
            UpdateMapModeFilterFormTabs();
            // In Map mode the dialog opens on the current map kind's tab with no tab marked in
            // error.
            if (CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                _mapModeFilterForm.InErrors.Clear();
            }
            GetCurrentBusinessFilterForm().DisplayTooManyDataMessage = false;

            if (CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                _mapModeFilterForm.SetCurrentTab(Map.UIMapForm.UIMapHelper.GetSheetBusinessKindKind(InternalPVModule.MapKind));
            }
            _isBusinessFilterModalOpened = true;
            DefaultFilterSettings? defaultFilter = null;
            if (InternalPVModule.DefaultFilterModule != null)
            {
                defaultFilter = CloneableManager.DeepCopy(InternalPVModule.DefaultFilterModule.CurrentItem.UpdatingEntity);
            }
            if (GetCurrentBusinessFilterForm().ShowDialog() == DialogResult.OK)
            {
                _isBusinessFilterModalOpened = false;
                ApplyFilterOnData();
            }
            else
            {
                // On cancel, the default filter is restored and announced only if it differs from
                // the snapshot. The edit is ended in every case.
                if (InternalPVModule.DefaultFilterModule != null)
                {
                    if (!InternalPVModule.DefaultFilterModule.CurrentItem.UpdatingEntity.Equals(defaultFilter))
                    {
                        if (InternalPVModule.BusinessFilterModule.DefaultFilterSettingsModule.CurrentItem.IsEditing)
                        {
                            InternalPVModule.BusinessFilterModule.DefaultFilterSettingsModule.CancelEdit();
                        }
                        InternalPVModule.DefaultFilter = defaultFilter;
                        InternalPVModule.DefaultFilterModule.OnDefaultFilterChanged(defaultFilter);
                    }

                    InternalPVModule.DefaultFilterModule.EndEdit();
                }
                _isBusinessFilterModalOpened = false;
            }
        }

        /// <summary>
        /// Map mode uses the map filter form built with the map control, and every other mode uses
        /// the business filter form.
        /// </summary>
        protected BusinessFilterForm GetCurrentBusinessFilterForm()
        {
            if (CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                return _mapModeFilterForm;
            }
            else
            {
                return BusinessFilterForm;
            }
        }

        /// <summary>
        /// Creates the form once. The four right overrides are copied at creation, so later changes
        /// to them do not reach an existing form.
        /// </summary>
        private void InitBusinessFilterForm()
        {
            if (BusinessFilterForm == null)
            {
                BusinessFilterForm = GetBusinessFilterForm();
                BusinessFilterForm.CompaniesOverrideRightType = FilterCompaniesOverrideRightType;
                BusinessFilterForm.FarmsOverrideRightType = FilterFarmsOverrideRightType;
                BusinessFilterForm.FarmsGroupOverrideRightType = FilterFarmsGroupOverrideRightType;
                BusinessFilterForm.HarvestYearOverrideRightType = FilterHarvestYearOverrideRightType;
            }
        }

        /// <summary>
        /// Rebuilds the map filter tabs and their rights from the current sheets, only in Map mode
        /// and once the map form exists.
        /// </summary>
        private void UpdateMapModeFilterFormTabs()
        {
            if (_mapModeFilterForm != null && CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                List<SheetBusinessKindKind> sheets = this.InternalPVModule.SheetModule.GetSheetBusinessKindKindFilters();
                _mapModeFilterForm.GenerateTabs(sheets);
                _mapModeFilterForm.UpdateRightType(sheets, InternalPVModule.MapKind);
            }
        }

        /// <summary>
        /// Opens after a failed load, with the message about too much data. Unlike the command path
        /// it does not save first, and a cancel restores the filter and always notifies the change.
        /// When the load still failed and this is the first load or the first map load, cancelling
        /// closes the form.
        /// </summary>
        private void ShowBusinessFilter()
        {
            InitBusinessFilterForm();
            GetCurrentBusinessFilterForm().DisplayTooManyDataMessage = true;

            if (CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                _mapModeFilterForm.InErrors.Add(Map.UIMapForm.UIMapHelper.GetSheetBusinessKindKind(InternalPVModule.MapKind));
            }
            UpdateMapModeFilterFormTabs();
            _isBusinessFilterModalOpened = true;
            var defaultFilter = CloneableManager.DeepCopy(InternalPVModule.DefaultFilterModule.CurrentItem.UpdatingEntity);
            if (GetCurrentBusinessFilterForm().ShowDialog() == DialogResult.OK)
            {
                _isBusinessFilterModalOpened = false;
                bool ok = ApplyFilterOnData();
                if (CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
                {
                    if (ok)
                    {
                        _mapModeFilterForm.InErrors.Clear();
                    }
                }
                if (_isFirstMapLoad)
                {
                    _isFirstMapLoad = false;
                }
            }
            else
            {
                if (InternalPVModule.BusinessFilterModule.DefaultFilterSettingsModule.CurrentItem.IsEditing)
                {

                    InternalPVModule.BusinessFilterModule.DefaultFilterSettingsModule.CurrentItem.CancelEdit();

                }
                if (!InternalPVModule.DefaultFilter.Equals(defaultFilter))
                {
                    InternalPVModule.DefaultFilter = defaultFilter;
                }
                InternalPVModule.DefaultFilterModule.OnDefaultFilterChanged(defaultFilter);
                InternalPVModule.DefaultFilterModule.EndEdit();
                _isBusinessFilterModalOpened = false;

                if (!_loadDataSucess)
                {
                    if (_isFirstLoad || _isFirstMapLoad)
                    {
                        this.Close();
                    }
                }
                if (_isFirstMapLoad)
                {
                    _isFirstMapLoad = false;
                }
            }
        }

        /// <summary>
        /// Keeps the key only when a current item with a non-null key exists. Otherwise the
        /// previous key stays.
        /// </summary>
        private void SaveCurrentKey()
        {
            if (this.InternalPVModule.CurrentItem != null)
            {
                object? value = this.InternalPVModule.CurrentItem.KeyOfEntity;
                if (value != null)
                {
                    _currentKey = EntityKey.Create(value);
                }
            }
        }

        #region private methods

        /// <summary>
        /// Selects a row after a load. It first looks up the item whose key equals _currentKey.
        /// After the first load, it moves to that item or to the first row. On the first load it
        /// picks by OpenMode instead. Finally the slave becomes editable only with a current item
        /// and a first row that is not the new-item placeholder.
        /// </summary>
        protected virtual void MasterMoveOnCurrent()
        {
            object? toBeCurrent = null;

            if (_currentKey != null && _currentItems.Count > 0)
            {
                // gets the new instance of previously selected formdata
                foreach (Lanlavik.Data.EditableAdapterBase item in _currentItems)
                {
                    if ((EntityKey.Create(item.KeyOfEntity)).Equals(_currentKey))
                    {
                        toBeCurrent = item;
                        break;
                    }
                }
            }

            if (!_isFirstLoad)
            {
                if (toBeCurrent != null)
                {
                    this.Master.Items.MoveCurrentTo(toBeCurrent);
                }
                else
                {
                    this.Master.Items.MoveCurrentToFirst();
                }
            }
            else
            {
                _isFirstLoad = false;

                if (OpenMode == OpenModeState.Read && CurrentDisplayDataMode != DisplayDataModesAvailables.Map)
                {
                    this.Master.Items.MoveCurrentToFirst();
                }
                else if (OpenMode == OpenModeState.Edit)
                {
                    // In Edit with the creation right in Text mode, a new item is added to the
                    // list. Otherwise the last row is selected.
                    if (_isCreation && _currentItems != null && CurrentDisplayDataMode.Id == "Text")
                    {
                        ((Lanlavik.Data.IListViewBase)_currentItems).Add();
                    }
                    else
                    {
                        this.Master.Items.MoveCurrentToLast();
                    }
                }
            }

            MasterDetail_SlaveManagement((InternalPVModule.CurrentItem != null) && (this.Master.Items.Count > 0) && (this.Master.Items[0] != System.Windows.Data.CollectionView.NewItemPlaceholder));
        }

        /// <summary>
        /// Loaded creates _businessFilterApply before calling this, so the apply entry can show
        /// whether the loaded data is business-filtered.
        /// </summary>
        private void FirstLoadData()
        {
            _loadDataSucess = LoadData();

            if (this.BusinessFilter != null)
            {
                _businessFilterApply.IsChecked = InternalPVModule.HasBusinessFilterApplied;
            }
        }

        /// <summary>
        /// Result of the last LoadData. When it is false, ApplyFilterOnData queues the business
        /// filter dialog.
        /// </summary>
        private bool _loadDataSucess = false;

        /// <summary>
        /// Returns true at once while a filter dialog is open. Otherwise it clears the totals and
        /// loads, except on the first load when that load already succeeded. Success updates the
        /// filter button, refreshes the map and restores the selection. Failure queues
        /// ShowBusinessFilter. The title and group totals are updated either way, and the load
        /// result is returned.
        /// </summary>
        private bool ApplyFilterOnData(IEnumerable<Lanlavik.PV.Common.Map.Config.Sheet.LookupSheet>? sheets = null, bool resetMapPosition = true, bool resetSelection = true)
        {
            if (_isBusinessFilterModalOpened)
            {
                return true;
            }
            InternalPVModule.ClearDataTotal();
            // Example: during Loaded, FirstLoadData succeeded and _isFirstLoad is still true, so
            // no second load runs. If that load had failed, a new load is tried.
            if (!_isFirstLoad || (!_loadDataSucess && _isFirstLoad))
            {
                try
                {
                    Lanlavik.Wait.EnableWaitStatus();
                    _loadDataSucess = LoadData();
                }
                finally
                {
                    Lanlavik.Wait.DisableWaitStatus();
                }
            }

            if (!_loadDataSucess)
            {
                // Queued at Background priority, so the dialog opens after the current call
                // returns and not inside it.
                _ = Dispatcher.BeginInvoke(() => { ShowBusinessFilter(); }, System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                if (this.BusinessFilter != null)
                {

                    this.BusinessFilter.LastSelectedAction = _businessFilterApply;
                    _ = Dispatcher.BeginInvoke(() => { this.BusinessFilter.IsChecked = InternalPVModule.HasBusinessFilterApplied; }, System.Windows.Threading.DispatcherPriority.Background);

                }

                if (_uIMapControl != null)
                {
                    InternalPVModule.RefreshMap(sheets);
                    if (resetMapPosition)
                    {
                        // The map is repositioned later, except after a department change, and
                        // _changedFilters then goes back to None.
                        _ = Dispatcher.BeginInvoke(() =>
                        {
                            if (_changedFilters != ChangedFilters.Departments)
                            {
                                InternalPVModule.InitializeMapPosition(false);
                            }
                            _changedFilters = ChangedFilters.None;
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                if (this.Master != null & resetSelection)
                {
                    MasterMoveOnCurrent();
                }

                if (_uIMapControl != null & resetSelection)
                {
                    InternalPVModule.InitSelection();
                }
            }
            UpdateInputTitle(_oldHarvestYearId);

            InternalPVModule.InitGroupDataTotals();
            return _loadDataSucess;
        }

        /// <summary>
        /// Derived forms may return their own form. It is called once, from InitBusinessFilterForm.
        /// </summary>
        protected virtual Lanlavik.PV.Core.BusinessFilter.BusinessFilterForm GetBusinessFilterForm()
        {
            return new Lanlavik.PV.Core.BusinessFilter.BusinessFilterForm(InternalPVModule.BusinessFilterModule);
        }
        //Affiche les périodes de 1 mois ou 2 semaines
        private void DisplayModeTimeLine()
        {
            // The Contains check adds the control and hooks its double-click events only once,
            // however often the timeline mode is chosen.
            if (!(_masterDetail.Master as DockPanel).Children.Contains(UITimeLineControl))
            {
                (_masterDetail.Master as DockPanel).Children.Add(UITimeLineControl);
                UITimeLineControl.Width = (_masterDetail.Master as DockPanel).ActualWidth;
                UITimeLineControl.TimeLineItemDoubleClick += UITimeLineControl_TimeLineItemDoubleClick;
                UITimeLineControl.AddingItemDoubleClick += UITimeLineControl_AddingItemDoubleClick;
            }
        }

        /// <summary>
        /// The slave's expanded state is read before the append and set again afterwards at Loaded
        /// priority, so adding through the timeline does not change it.
        /// </summary>
        private void UITimeLineControl_AddingItemDoubleClick(object sender, UITimeLineControl.AddingItemDoubleClickEventArgs e)
        {
            var isSlaveExpanded = _masterDetail.IsSlaveExpanded;

            _ = Dispatcher.BeginInvoke(() =>
            {
                InternalPVModule.AppendNavigator = true;
                UIModuleManager.AppendCommand.Execute(Master.ItemsSource);
                _masterDetail.IsSlaveExpanded = isSlaveExpanded;
            }, System.Windows.Threading.DispatcherPriority.Loaded);
        }
        private void UITimeLineControl_TimeLineItemDoubleClick(object sender, UITimeLineControl.TimeLineItemDoubleClickEventArgs e)
        {
            this.ShowImageModale();
        }

        #endregion

        #region "Constructor de UIEntityForm"
        /// <summary>
        ///UIEntityForm constructor
        /// </summary>
        public UIEntityForm()
        {
            // Builds the contextual tab with the display mode group first and the default filter
            // group second. It then builds the master panel with the navigator strip on top, the
            // split container and the property watchers. Master, Detail and the module are set
            // later and are handled by the callbacks and by Loaded.
            ParamChanged += UIEntityForm_ParamChanged;

            OpenSettingMode = PVContextManager.CurrentSettingMode;
            Closed += UIEntityForm_Closed;
            Loaded += UIEntityForm_Loaded;

            // Each right change re-runs ApplyModificationConceptRight. Closed removes the handler.
            FunctionManager.Instance.FunctionChange += new Lanlavik.Windows.Rights.RoutedRightTypeEventHandler(Instance_FunctionChange);

            _internalContextualTabGroupSource = new ToolBarContextualTabGroupAction();
            ToolBarTabAction tab = new ToolBarTabAction();
            tab.Name = "ToolBarContextualTabAction";
            tab.Uid = "ToolBarContextualTabAction";
            // Add DisplayDataMode action group
            ToolBarDisplayDataModeAction displayGroup = new ToolBarDisplayDataModeAction();
            displayGroup.Header = ApplicationResources.Instance.GetString("Common.Common.Display");
            displayGroup.Icon = Progiciel.Windows.Application.Current.FindResource("IconeTableau");

            tab.Groups.Add(displayGroup);
            _internalContextualTabGroupSource.Tabs.Add(tab);

            _defaultFilterToolBarControl = new ToolBarUIControlAction();

            _defaultFilterToolBarControl.Control = _defaultFilterSettingsControl; // le data-context est fixé dans le load 

            // Ajoute le filtre par défaut dans un group
            ToolBarGroupAction defaultFilterToolBarGroupAction = new ToolBarGroupAction();
            _defaultFilterToolBarControl.Name = "xDefaultFilter";

            defaultFilterToolBarGroupAction.Controls.Add(_defaultFilterToolBarControl);
            defaultFilterToolBarGroupAction.Header = ApplicationResources.Instance.GetString("Common.Common.Filter");
            defaultFilterToolBarGroupAction.Icon = Progiciel.Windows.Application.Current.FindResource("IconeFiltre");
            tab.Groups.Add(defaultFilterToolBarGroupAction);

            DisplayDataModeChanging += UIEntityForm_DisplayDataModeChanging;

            DockPanel dp = new DockPanel();
            dp.Name = "masterPanel";

            _masterDetail = new DisplayDataControl
            {
                DisplayDataLayout = DisplayDataControl.DisplayDataLayoutType.Vertical,
                Name = "ContainerEntityForm",
                IsSlaveExpanded = true,
                IsSlaveTooltipVisible = false,
            };
            // Starts the field equal to the container's value, so SlaveRightType's change check
            // compares against what is really shown.
            _slaveRightType = _masterDetail.SlaveRightType;

            // The panel's last child fills it. Children added later (arrow, grid, map, timeline)
            // all dock inside this panel.
            dp.LastChildFill = true;

            _containerNavigatorMargin = new Thickness(0, 0, 0, 4);
            _containerNavigator = new StackPanel
            {
                Name = "xContainerNavigator"
            };

            Navigator = new Navigator
            {
                Height = 23,
                Margin = _containerNavigatorMargin,
                Uid = "xNavigator_1"
            };

            _containerNavigator.Orientation = Orientation.Horizontal;
            _containerNavigator.Children.Add(Navigator);

            dp.Children.Add(_containerNavigator);
            DockPanel.SetDock(_containerNavigator, Dock.Top);

            _masterDetail.Master = dp;
            // MasterMinHeight is virtual and called from this base constructor, so an override
            // runs before the derived constructor body and must not rely on fields that body sets.
            _masterDetail.Master.MinHeight = this.MasterMinHeight;

            DockPanel container = new DockPanel();
            container.Children.Add(_masterDetail);
            // The container is a DockPanel so that InitializeMapSidebarControl can insert the
            // sidebar in front of the split container.
            Content = container;

            // Value-changed handlers are attached per instance and removed in Closed.
            var prop = DependencyPropertyDescriptor.FromProperty(MasterProperty, typeof(UIEntityForm));
            if (prop != null)
            {
                prop.AddValueChanged(this, MasterPropertyChanged);
            }
            var prop2 = DependencyPropertyDescriptor.FromProperty(DetailProperty, typeof(UIEntityForm));
            if (prop2 != null)
            {
                prop2.AddValueChanged(this, DetailPropertyChanged);
            }

            // Default open mode. A derived form or caller may set Edit before Loaded.
            OpenMode = OpenModeState.Read;

            // Aide en ligne
            HelpProvider.SetHelpString(this, GetType().Name);

            // The dependency property's default is null, so each form gets its own collection here
            // and no list is shared between instances.
            this.CustomizedSidebarItems = new ObservableCollection<SidebarItem>();

            // Watches the application control's ribbon visibility to enable or disable the default
            // filter toolbar.
            var prop_RibbonVisibility = DependencyPropertyDescriptor.FromProperty(Lanlavik.Progiciel.Windows.Controls.ApplicationControl.RibbonVisibilityProperty, typeof(UIEntityForm));
            if (prop_RibbonVisibility != null)
            {
                prop_RibbonVisibility.AddValueChanged(Progiciel.Windows.Application.Current.ApplicationControl, RibbonVisibiltyChanged);
            }
        }

        private IMapModule _currentModule = null;
        private IPVModule _internalPVModule;

        /// <summary>
        /// Shows the copy-to dialog with a deep copy of the filter, so the dialog's edits leave the
        /// caller's filter untouched. The caller reads back IsValidate.
        /// </summary>
        private void UIMapControl_ShowCopyToModale(object sender, Lanlavik.PV.Core.Map.UIMapForm.CopyToEventArgs e)
        {
            Map.SideBar.Copy.CopyToForm copyToForm = new Map.SideBar.Copy.CopyToForm(e.CopyToParameters, CloneableManager.DeepCopy(e.DefaultFilterSettings), e.MapEngine);

            e.IsValidate = copyToForm.ShowDialog() == DialogResult.OK;
        }

        #endregion

        /// <summary>
        /// When the Master function gives no right, the grid is not shown and Detail goes into the
        /// master panel instead of the slave area. The check uses the function attached to Master
        /// at the moment Detail is set.
        /// </summary>
        private void DetailPropertyChanged(object o, EventArgs e)
        {
            bool displayMaster;

            var f = FunctionManager.GetFunction(Master);
            if (!string.IsNullOrEmpty(f))
            {
                displayMaster = !Common.Right.FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, f);
            }
            else
            {
                displayMaster = true;
            }

            if (displayMaster)
            {
                _masterDetail.Slave = Detail;
            }
            else
            {
                (_masterDetail.Master as DockPanel).Children.Add(Detail);
            }

            // Keeps the navigator's DataContext equal to the detail's, so navigation acts on the
            // same record.
            Detail.DataContextChanged += Detail_DataContextChanged;
        }

        /// <summary>
        /// The grid is placed only when it has initialized. Its view mode is bound to the nearest
        /// UIForm ancestor's CurrentDisplayDataMode.
        /// </summary>
        private void MasterPropertyChanged(object o, EventArgs e)
        {
            Master.Initialized += Master_Initialized;

            Master.CanUserResizeRows = false;

            Binding b = new Binding("CurrentDisplayDataMode");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(UIForm), 1);
            Master.SetBinding(ExtendedDataGrid.ViewModeProperty, b);
        }

        /// <summary>
        /// A parameter change may change the harvest year, so the title is recomputed.
        /// </summary>
        private void UIEntityForm_ParamChanged(object sender, ParamChangeEventArgs e)
        {
            UpdateInputTitle(_oldHarvestYearId);
        }

        /// <summary>
        /// Closes both filter dialogs and empties the navigator strip. It then detaches every
        /// handler and descriptor watcher added by the constructor and Loaded, and clears the
        /// bindings. Last, it saves the sheet defaults, closes the module's map side and disposes
        /// the map control.
        /// </summary>
        private void UIEntityForm_Closed(object sender, EventArgs e)
        {
            if (_businessFilterForm != null)
            {
                _businessFilterForm.Close();
            }
            if (_mapModeFilterForm != null)
            {
                _mapModeFilterForm.Close();
            }
            if (_containerNavigator != null)
            {
                _containerNavigator.Children.Clear();
            }

            // Removing a newly built delegate works because delegates are equal when they have the
            // same target and method.
            FunctionManager.Instance.FunctionChange -= new Lanlavik.Windows.Rights.RoutedRightTypeEventHandler(Instance_FunctionChange);

            var masterDescriptor = DependencyPropertyDescriptor.FromProperty(MasterProperty, typeof(UIEntityForm));
            if (masterDescriptor != null)
            {
                masterDescriptor.RemoveValueChanged(this, MasterPropertyChanged);
            }
            var detailDescriptor = DependencyPropertyDescriptor.FromProperty(DetailProperty, typeof(UIEntityForm));
            if (detailDescriptor != null)
            {
                detailDescriptor.RemoveValueChanged(this, DetailPropertyChanged);
            }
            var displayDataModeDescriptor = DependencyPropertyDescriptor.FromProperty(CurrentDisplayDataModeProperty, typeof(UIEntityForm));
            if (displayDataModeDescriptor != null)
            {
                displayDataModeDescriptor.RemoveValueChanged(this, CurrentDisplayDataModeChanged);
            }
            var ribbonVisibilityDescriptor = DependencyPropertyDescriptor.FromProperty(Lanlavik.Progiciel.Windows.Controls.ApplicationControl.RibbonVisibilityProperty, typeof(UIEntityForm));
            if (ribbonVisibilityDescriptor != null)
            {
                ribbonVisibilityDescriptor.RemoveValueChanged(Progiciel.Windows.Application.Current.ApplicationControl, RibbonVisibiltyChanged);
            }

            BindingOperations.ClearAllBindings(Master);
            BindingOperations.ClearAllBindings(_masterDetail);
            BindingOperations.ClearAllBindings(this);

            if (InternalPVModule.IsModeMapAllowed)
            {
                if (InternalPVModule.SheetModule != null)
                {
                    InternalPVModule.SheetModule.Manager.SaveExecutedDefault(this);
                }
                InternalPVModule.Closed();
                InternalPVModule.NeedDataRefreshed -= InternalPVModule_NeedDataRefreshed;
            }

            if (_uIMapControl != null)
            {
                InternalPVModule.SetMapEngine(null);
                _uIMapControl.Dispose();
            }

            InternalPVModule.NeedDataActualized -= InternalPVModule_NeedDataActualized;

            if (_businessFilterApply != null)
            {
                _businessFilterApply.IsCheckedChanged -= BusinessFilterApply_IsCheckedChanged;
            }
        }

        /// <summary>
        /// Before a default filter changes, the changed filters and the current row key are kept.
        /// The change is cancelled when the pending edits fail to save.
        /// </summary>
        private void DefaultFilterSettingsModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            _changedFilters = e.ChangedFilters;
            SaveCurrentKey();
            e.Cancel = !InternalPVModule.Save(false);
        }

        /// <summary>
        /// Stops any active map tool, then reloads without moving the map when only departments
        /// changed. A failed load cancels the filter edit and a successful one validates it. Both
        /// module and item edits begin again, so the next change is tracked.
        /// </summary>
        private void DefaultFilterModule_AfterFilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            bool resetMapPosition = _changedFilters != ChangedFilters.Departments;

            if ((InternalPVModule.MapEngine != null) && (InternalPVModule.CurrentModule != null))
            {
                InternalPVModule.CurrentModule.CancelTool(false);
            }

            if (!ApplyFilterOnData(null, resetMapPosition))
            {
                InternalPVModule.DefaultFilterModule.CancelEdit();
            }
            else
            {
                InternalPVModule.DefaultFilterModule.Validate(CultureInfo.InvariantCulture);
            }

            InternalPVModule.DefaultFilterModule.BeginEdit();
            InternalPVModule.DefaultFilterModule.CurrentItem.BeginEdit();
        }

        /// <summary>
        /// Persists the default filter after each change, subject to the rules in
        /// SaveDefaultFilterSettings.
        /// </summary>
        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            SaveDefaultFilterSettings(InternalPVModule.DefaultFilterModule.CurrentItem.UpdatingEntity);
        }

        /// <summary>
        /// Nothing is saved in the administrator setting mode, or when the filter entity does not
        /// ask for settings to be always updated. Otherwise it saves at user level for farms,
        /// departments and harvest year, and passes the result to the module's check.
        /// </summary>
        protected void SaveDefaultFilterSettings(DefaultFilterSettings filter)
        {
            if (PVContextManager.CurrentSettingMode == PVContextLevel.Administrator)
            {
                return;
            }

            if (InternalPVModule.DefaultFilterModule.CurrentEntity.IsSettingsAlwaysUpdated)
            {
                BusinessResult result = new BusinessResult();
                SettingsManager.SaveDefaultFilterSettings(filter, PVContextLevel.User, ChangedFilters.Farms | ChangedFilters.Departments | ChangedFilters.HarvestYear, result);
                InternalPVModule.CheckBusinessResult(result);
            }
        }

        /// <summary>
        /// Ends any pending item edit, replaces the module's filter and rebuilds its caches. During
        /// the first load the filter is only stored and the first load applies it.
        /// </summary>
        protected void OverrideDefaultFilterSettings(DefaultFilterSettings filter, IEnumerable<Lanlavik.PV.Common.Map.Config.Sheet.LookupSheet> sheets, bool resetMapPosition, bool resetSelection)
        {
            if (InternalPVModule.DefaultFilterModule.CurrentItem.IsEditing)
            {
                InternalPVModule.DefaultFilterModule.CurrentItem.EndEdit();
            }

            InternalPVModule.DefaultFilter = filter;
            InternalPVModule.DefaultFilterModule.InitCaches(InternalPVModule.DefaultFilterModule.CurrentEntity);

            if (!_isFirstLoad)
            {
                ApplyFilterOnData(sheets, resetMapPosition, resetSelection);
            }
        }

        /// <summary>Replaces the default filter with the given one, keeping the map's position and selection.</summary>
        protected void OverrideDefaultFilterSettings(DefaultFilterSettings filter)
        {
            OverrideDefaultFilterSettings(filter, null, false, false);
        }

        /// <summary>
        /// Replaces the default filter: wholly, or with a partial override only the farms, farm groups and companies of the
        /// given filter on the screen's current one; the harvest year is the given filter's with overrideSeason, else the
        /// screen's.
        /// </summary>
        protected void OverrideDefaultFilterSettings(DefaultFilterSettings filter, bool overrideSeason, bool partialOverride)
        {
            DefaultFilterSettings current = GetCurrentFilter();
            DefaultFilterSettings result = new DefaultFilterSettings();
            // When the screen has no current filter, the given filter is copied whole, harvest
            // year included, whatever the two flags say. Example: current filter is year A with
            // farms {1}, given filter is year B with farms {2}, partial without overrideSeason:
            // result is farms {2} with year A.
            result.Copy(partialOverride && current != null ? current : filter);
            if (partialOverride && current != null)
            {
                result.FarmIds = filter.FarmIds;
                result.FarmGroupIds = filter.FarmGroupIds;
                result.CompanyIds = filter.CompanyIds;
            }
            if (current != null)
            {
                result.HarvestYearId = overrideSeason ? filter.HarvestYearId : current.HarvestYearId;
            }
            OverrideDefaultFilterSettings(result, null, false, false);
        }

        /// <summary>
        /// Returns null when the module has no default filter module, otherwise the filter entity
        /// being edited.
        /// </summary>
        public DefaultFilterSettings GetCurrentFilter()
        {
            if (InternalPVModule.DefaultFilterModule != null)
            {
                return InternalPVModule.DefaultFilterModule.CurrentItem.UpdatingEntity;
            }
            return null;
        }

        /// <summary>
        /// Double-clicking a row image opens the modal detail.
        /// </summary>
        private void TextImage_ImageClick(object sender, EventArgs e)
        {
            ShowImageModale();
        }

        /// <summary>
        /// Called by InternalPVModule_ShowModale just before the modal is shown. ShowImageModale
        /// called directly does not run it.
        /// </summary>
        protected virtual void BeforeShowModale()
        {
        }

        protected virtual void AfterShowModale()
        {
        }

        /// <summary>
        /// Shows the detail in a modal window, using a new instance of the detail type that shares
        /// Detail's DataContext and resource context. The inline slave is collapsed meanwhile and
        /// re-expanded afterwards. Adding and merging open the dialog with forced validation of the
        /// active form turned off. The finally block unhooks the modal element from the shared data
        /// in every case.
        /// </summary>
        protected void ShowImageModale()
        {
            FrameworkElement detailModale = GetDetailImageModale();
            try
            {
                bool isSlaveExpanded = _masterDetail.IsSlaveExpanded;
                if (isSlaveExpanded)
                {
                    _masterDetail.IsSlaveExpanded = false;
                }

                detailModale.DataContext = Detail.DataContext;
                detailModale.SetValue(LocalizedResourceManager.ResourceContextProperty, Detail.GetValue(LocalizedResourceManager.ResourceContextProperty));

                string title = Title;
                if (InternalPVModule.CurrentItem.IsAdding)
                {
                    if (TitleAddId != null)
                    {
                        title = ApplicationResources.Instance.GetString(TitleAddId);
                    }
                }
                else if (TitleModificationId != null)
                {
                    title = ApplicationResources.Instance.GetString(TitleModificationId);
                    if (Master.ImageTitleBinding != null)
                    {
                        // Builds the title suffix by walking the binding path by reflection.
                        // Example: path "A.B" reads CurrentItem.A.B. A null along the path stops
                        // the walk and leaves an empty suffix after " : ".
                        string[] propertyNames = Master.ImageTitleBinding.Path.Path.Split(new char[] { '.' });
                        object value = InternalPVModule.CurrentItem;
                        foreach (string propertyName in propertyNames)
                        {
                            value = value?.GetType().GetProperty(propertyName).GetValue(value, null);
                        }
                        title = title + " : " + value?.ToString();
                    }
                }

                string function = (string)GetValue(FunctionManager.FunctionProperty);
                UIModalForm modalForm = new UIModalForm(InternalModule, detailModale, title);
                if (!string.IsNullOrEmpty(function))
                {
                    modalForm.SetValue(FunctionManager.FunctionProperty, function);
                }
                // A read-only item opens the modal with the Consultation right, whatever the
                // function's right.
                if (InternalPVModule.CurrentItem.IsReadOnly)
                {
                    modalForm.SetValue(FunctionManager.OverrideRightTypeProperty, RightType.Consultation);
                }

                if (InternalPVModule.CurrentItem.IsAdding || InternalPVModule.IsMerging)
                {
                    InternalPVModule.AppendNavigator = false;
                    SetValue(ValidationScopeManager.CanForceValidationActiveFormProperty, false);
                    modalForm.ShowDialog(false);
                    SetValue(ValidationScopeManager.CanForceValidationActiveFormProperty, true);
                }
                else
                {
                    modalForm.ShowDialog(true);
                }

                _masterDetail.IsSlaveExpanded = isSlaveExpanded;
            }
            catch
            {
                // On failure, append mode is switched off before rethrowing, so a later collection
                // change does not reopen the modal.
                InternalPVModule.AppendNavigator = false;
                throw;
            }
            finally
            {
                detailModale.ClearValue(FrameworkElement.DataContextProperty);
                detailModale.ClearValue(LocalizedResourceManager.ResourceContextProperty);
            }
        }

        /// <summary>
        /// Derived forms may supply a specific element. The default needs the detail type to have a
        /// public parameterless constructor.
        /// </summary>
        protected virtual FrameworkElement GetDetailImageModale()
        {
            return Activator.CreateInstance(Detail.GetType()) as FrameworkElement;
        }

        /// <summary>
        /// A click on the adding placeholder opens the modal only when the module is appending
        /// through the navigator. It is deferred to Loaded priority so that the new item exists
        /// first.
        /// </summary>
        private void TextImage_AddingItemClick(object sender, EventArgs e)
        {
            if (InternalPVModule.AppendNavigator)
            {
                _ = Dispatcher.BeginInvoke(() =>
                {
                    ShowImageModale();
                }, System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Gives names to the form, its format state id, the grid and its columns when they have
        /// none, because format states are stored by name. Example: a form type "Foo" becomes
        /// "xFoo", its grid "xFooMaster", and the first unnamed column "xColumn0".
        /// </summary>
        private void SettingsLoad()
        {
            if (Name.Length == 0)
            {
                Name = "x" + GetType().Name;
            }

            if (GetValue(UIFormatStateManager.IdProperty).ToString().Length == 0)
            {
                SetValue(UIFormatStateManager.IdProperty, Name);
            }

            if (Master != null)
            {
                if (Master.Name.Length == 0)
                {
                    Master.Name = Name + "Master";
                }

                for (int i = 0; i < Master.Columns.Count; i++)
                {
                    IDisplayDataColumn column = (IDisplayDataColumn)Master.Columns[i];
                    if (column.Name.Length == 0)
                    {
                        column.Name = "xColumn" + i.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public string NavigatorFunction { get; set; }

        /// <summary>
        /// Takes the function from NavigatorFunction, then Master, then Navigator, then the form.
        /// Consultation hides the navigator actions and NavigatorPanel. Modification keeps only the
        /// move buttons and drops NavigatorPanel. Both forbid adding or deleting grid rows. When no
        /// function resolves, the three right flags keep their earlier values. Undo is always
        /// added.
        /// </summary>
        private void ApplyModificationConceptRight()
        {
            string function = string.Empty;
            if (!string.IsNullOrEmpty(NavigatorFunction))
            {
                function = NavigatorFunction;
            }
            if (string.IsNullOrEmpty(function) && Master != null)
            {
                function = (string)Master.GetValue(FunctionManager.FunctionProperty);
            }
            if (string.IsNullOrEmpty(function) && Navigator != null)
            {
                function = (string)Navigator.GetValue(FunctionManager.FunctionProperty);
            }
            if (string.IsNullOrEmpty(function))
            {
                function = (string)GetValue(FunctionManager.FunctionProperty);
            }

            if (!string.IsNullOrEmpty(function))
            {
                _isModification = Common.Right.FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, function);
                _isConsultation = Common.Right.FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, function);
                _isCreation = Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, function);
            }

            if (_isModification || _isConsultation)
            {
                if (Navigator != null)
                {
                    if (_isConsultation)
                    {
                        Navigator.SetValue(FunctionManager.OverrideRightTypeProperty, RightType.None);
                        if (NavigatorPanel != null)
                        {
                            NavigatorPanel.SetValue(FunctionManager.OverrideRightTypeProperty, RightType.None);
                            NavigatorPanel.SetValue(FunctionManager.DefaultVisibilityWithRightTypeNoneProperty, Visibility.Collapsed);
                        }
                    }
                    else
                    {
                        Navigator.Buttons = NavigatorButtons.MoveFirst
                                            | NavigatorButtons.MoveBack
                                            | NavigatorButtons.MoveForward;
                        if (NavigatorPanel != null)
                        {
                            // Loaded runs this before adding NavigatorPanel to the strip, so a
                            // panel cleared here never appears.
                            NavigatorPanel = null;
                        }
                    }
                }

                if (Master != null)
                {
                    Master.CanUserAddRows = false;
                    Master.CanUserDeleteRows = false;
                }
            }

            if (Navigator != null)
            {
                Navigator.Buttons |= NavigatorButtons.Undo;
            }
        }

        private void Instance_FunctionChange(object sender, RightTypeEventArgs e)
        {
            ApplyModificationConceptRight();
        }

        /// <summary>
        /// Exists only when the grid is displayed. Loaded binds it to the module when the
        /// DataContext supports up/down moves.
        /// </summary>
        private UpAndDownArrowControl _upAndDownArrow;
        /// <summary>
        /// Fin de l'initialisation du datagrid Master.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Master_Initialized(object sender, EventArgs e)
        {
            DockPanel dockMaster = _masterDetail.Master as DockPanel;

            bool displayMaster;

            var f = FunctionManager.GetFunction(Master);
            if (!string.IsNullOrEmpty(f))
            {
                displayMaster = !Common.Right.FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, f);
            }
            else
            {
                displayMaster = true;
            }

            if (displayMaster)
            {
                _upAndDownArrow = new UpAndDownArrowControl();
                dockMaster.Children.Add(_upAndDownArrow);
                DockPanel.SetDock(_upAndDownArrow, Dock.Right);
                // Hidden until Loaded finds an up/down module and the Modification right on the
                // grid's function.
                FunctionManager.SetOverrideVisibility(_upAndDownArrow, Visibility.Collapsed);

                //quand j'appuie sur TAB sur les boutons de la navigator le curseur se place sur la première cellule, au lieu de se déplacer cellule après cellule
                Master.EnterLikeTab = true;

                // actions sur le datagrid
                Master.CanUserGroupColumns = true;
                Master.AutoExpandGroups = true;

                // Modifier la taille du tooltip de survol du data-context des lignes de la grille
                Master.ToolTipInformationColumnWidth = 200;
                Master.ToolTipLabelColumnWidth = 130;

                dockMaster.Children.Add(Master);

                // modif d'apparence de la navigator
                Navigator.Buttons = NavigatorButtons.Refresh
                                                     | NavigatorButtons.Clear
                                                     | NavigatorButtons.MoveFirst
                                                     | NavigatorButtons.MoveBack
                                                     | NavigatorButtons.MoveForward;

                // gère l'affichage en mode text image image/miniature
                Master.ImageDoubleClick += TextImage_ImageClick;
                Master.AddingItemClick += TextImage_AddingItemClick;

                SettingsLoad();
                SetValue(UIFormatStateManager.FormatStateModeProperty, FormatStateMode.Clone);
                _masterDetail.SetValue(UIFormatStateManager.FormatStateModeProperty, FormatStateMode.Clone);
                Master.SetValue(UIFormatStateManager.FormatStateModeProperty, FormatStateMode.Clone);
            }
            else
            {
                // Navigation only, because the grid is absent and the detail fills the panel.
                Navigator.Buttons = NavigatorButtons.MoveBack | NavigatorButtons.MoveForward;

                this.ContextualGroups[0].SetValue(FunctionManager.OverrideRightTypeProperty, RightType.None);

                SetValue(UIFormatStateManager.FormatStateModeProperty, FormatStateMode.Icone);
                _masterDetail.SetValue(UIFormatStateManager.FormatStateModeProperty, FormatStateMode.Icone);
                Master.SetValue(UIFormatStateManager.FormatStateModeProperty, FormatStateMode.Icone);
            }

            if (Navigator != null)
            {
                Navigator.Buttons |= NavigatorButtons.Undo;
            }
        }
        /// <summary>
        /// Acts only when the harvest year right is Modification and the harvest year is found. On
        /// the first such call the year is only recorded. From then on, the recorded year text is
        /// replaced in the title when present, otherwise the new year is appended after a space.
        /// The contextual tab header always follows the title.
        /// </summary>
        private void UpdateInputTitle(string oldHarvestYear)
        {
            // Concept Droit Module recolte 
            if (FilterHarvestYearOverrideRightType == RightType.Modification)
            {
                // Mise à jour du titre du contrôle pour afficher l'année récolte sélectionnée
                var har = (((Lanlavik.ComponentModel.IObjectProvider)InternalModule).InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                    .GetEntity(InternalPVModule.DefaultFilterModule.CurrentItem.HarvestYearId));

                if (har is not null && _oldHarvestYearId is not null)
                {
                    if (!string.IsNullOrEmpty(oldHarvestYear) && Title.Contains(oldHarvestYear))
                    {
                        Title = Title.Replace(oldHarvestYear, har.YearId.ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        Title += " " + har.YearId.ToString();
                    }

                }

                if (har is not null)
                {
                    _oldHarvestYearId = har.YearId.ToString(CultureInfo.InvariantCulture);
                }
            }
            _internalContextualTabGroupSource.Tabs[0].Header = Title;
        }

        /// <summary>
        /// DataContextChanged on detail, to refresh navigator DataContext
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Detail_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            Navigator.DataContext = e.NewValue;
        }

        /// <summary>
        /// The slave is editable when at most one item is selected. A removal re-evaluates it only
        /// when it leaves one selection, or none in Map mode. Example: removing one of two selected
        /// rows leaves one and enables editing, while removing one of three changes nothing. Every
        /// event is re-evaluated when there is no current item.
        /// </summary>
        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int selectedItemsCount = ((IListView)_currentItems).SelectedItems.Count;
            if (e.Action != NotifyCollectionChangedAction.Remove || (e.Action == NotifyCollectionChangedAction.Remove && selectedItemsCount == 1) || (e.Action == NotifyCollectionChangedAction.Remove && CurrentDisplayDataMode == DisplayDataModesAvailables.Map && selectedItemsCount == 0) || (InternalPVModule.CurrentItem == null))
            {
                MasterDetail_SlaveManagement(selectedItemsCount <= 1);
            }
        }

        /// <summary>
        /// In a timeline mode with append on, a new item opens the modal once loading is done.
        /// Otherwise the slave is editable only while the list has items.
        /// </summary>
        private void UIEntityForm_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (InternalPVModule.AppendNavigator && IsCurrentModeTimeLine)
            {
                _ = Dispatcher.BeginInvoke(() =>
                {
                    ShowImageModale();
                }, System.Windows.Threading.DispatcherPriority.Loaded);
            }
            else
            {
                if (_currentItems != null)
                {
                    MasterDetail_SlaveManagement(_currentItems.Count > 0);
                }
            }
        }

        /// <summary>
        /// Mode being left, kept so that CurrentDisplayDataModeChanged can tell a return from Map.
        /// </summary>
        private Lanlavik.Windows.Input.DisplayDataMode? _previousDisplayDataMode;
        /// <summary>
        /// Appelle avant le passage d'un mode d'affichage à un autre
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIEntityForm_DisplayDataModeChanging(object sender, Lanlavik.ValueChangingCancelEventArgs e)
        {
            // Permet d'avoir le temps d'ouverture map en mode attribut dans Kibana
            if(_changedModeStopWatch && e.OldValue != DependencyProperty.UnsetValue)
            {
                _stopWatch = Stopwatch.StartNew();
            }
            

            e.Cancel = !InternalPVModule.Save(false);

            if (!e.Cancel && InternalPVModule.MapMode == MapMode.Modification)
            {
                //On ne peut pas changer de mode pendant la modification de la carte
                Lanlavik.Data.BusinessResult br = new Lanlavik.Data.BusinessResult();
                br.Violations.Add(Lanlavik.Data.BusinessErrorKinds.Empty, Lanlavik.Data.BusinessViolationLevel.Error, "Core.Map.UIMapForm.Message.ValidateToolCarto");
                base.InternalModule.ThrowBusinessResult(br);
                e.Cancel = true;
            }

            if (!e.Cancel)
            {
                if (CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
                {
                    _masterDetailSlaveVisibility = _masterDetail.SlaveVisibility;
                }

                _previousDisplayDataMode = CurrentDisplayDataMode;
                InternalPVModule.AppendNavigator = false;
            }


            if (CurrentDisplayDataMode != null)
            {
                var formatState = (DisplayDataControlFormatState)FormatStateManager.GetFormatState((_masterDetail.Name));
                formatState.Name = CurrentDisplayDataMode.Id;

                if (InternalPVModule.DetailFormatStateByMode.ContainsKey(CurrentDisplayDataMode.Id))
                {
                    InternalPVModule.DetailFormatStateByMode[CurrentDisplayDataMode.Id] = formatState;
                }
                else
                {
                    InternalPVModule.DetailFormatStateByMode.Add(CurrentDisplayDataMode.Id, formatState);
                }
            }
        }

        /// <summary>
        /// Runs once (it unhooks itself) and finishes setup once the module is the DataContext. It
        /// wires the module and filter events, builds the business filter entries, loads data, and
        /// then completes the ribbon, the navigator strip, the sidebar, the commands and the
        /// optional controls. The order matters: _businessFilterApply exists before FirstLoadData,
        /// and the rights are applied before NavigatorPanel joins the strip.
        /// </summary>
        private void UIEntityForm_Loaded(object sender, RoutedEventArgs e)
        {
            // add third event is form is shown
            if (FormThirdEventKind != ThirdEventKind.None)
            {
                ThirdEventManager.AddThirdEvent(FormThirdEventKind);
            }

            // The up/down arrows are set up only for a module that supports them. Otherwise the
            // grid's width is bound to the panel width.
            if (DataContext is IUpAndDownArrowModule)
            {
                _upAndDownArrow.Initialize(Master, InternalModule as IUpAndDownArrowModule);
                string f = (string)Master.GetValue(FunctionManager.FunctionProperty);
                if (FunctionManager.Instance.GetFunction(f) != null && FunctionManager.Instance.GetFunction(f).RightType == RightType.Modification)
                {
                    FunctionManager.SetOverrideVisibility(_upAndDownArrow, Visibility.Visible);
                }
            }
            else
            {
                Binding bindingWidth = new Binding("ActualWidth");
                bindingWidth.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DockPanel), 1);
                Master.SetBinding(WidthProperty, bindingWidth);
            }

            _defaultFilterToolBarControl.Control.DataContext = InternalPVModule.DefaultFilterModule;

            InternalPVModule.ShowModale += InternalPVModule_ShowModale;

            // A filter change then runs in three steps: FilterChanging saves or cancels,
            // FilterChangedExecuted reloads, and FilterChanged persists.
            if (InternalPVModule.DefaultFilterModule != null)
            {
                Lanlavik.Windows.Data.UIModuleManager manager = InternalPVModule.DefaultFilterModule.Manager;
                manager.RegisterUserInterface(_defaultFilterToolBarControl.Control);
                InternalPVModule.DefaultFilterModule.FilterChanging += DefaultFilterSettingsModule_FilterChanging;
                InternalPVModule.DefaultFilterModule.FilterChangedExecuted += DefaultFilterModule_AfterFilterChanged;
                InternalPVModule.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
            }

            if (this.BusinessFilter != null)
            {
                this.BusinessFilter.Name = "xBusinessFilter";
                this.BusinessFilter.Header = ApplicationResources.Instance.GetString("Common.Common.BusinessFilter");
                this.BusinessFilter.Icon = Progiciel.Windows.Application.Current.FindResource("IconeFiltre");


                _businessFilterApply = new ToolBarMenuItemAction();
                this._businessFilterApply.Name = "xBusinessFilterApply";
                this._businessFilterApply.Header = ApplicationResources.Instance.GetString("Common.Common.Filter");
                this._businessFilterApply.Icon = Progiciel.Windows.Application.Current.FindResource("IconeFiltre");
                this._businessFilterApply.SetValue(CheckGroupManager.GroupNameProperty, "BusinessFilterApply");
                this.BusinessFilter.Controls.Add(_businessFilterApply);

                ToolBarMenuItemAction businessFilterClear = new ToolBarMenuItemAction();
                businessFilterClear.Name = "xBusinessFilterClear";
                businessFilterClear.Header = ApplicationResources.Instance.GetString("Common.Common.ClearFilter");
                businessFilterClear.Icon = Progiciel.Windows.Application.Current.FindResource("IconeAnnulerFiltre");
                this.BusinessFilter.Controls.Add(businessFilterClear);

                this.ContextualGroups[_businessFilterToolBarGroupIndex].Controls.Add(this.BusinessFilter);

                this.BusinessFilter.Command = this.BusinessFilterFormCommand;
                _businessFilterApply.Command = this.BusinessFilterFormCommand;
                businessFilterClear.Command = this.ClearBusinessFilterFormCommand;
                _businessFilterApply.IsCheckedChanged += this.BusinessFilterApply_IsCheckedChanged;
            }

            // Two-way, so the module's IsSlaveExpanded and the container's expanded state stay in
            // step.
            _masterDetail.SetBinding(DisplayDataControl.IsSlaveExpandedProperty, new Binding("IsSlaveExpanded") { Mode = BindingMode.TwoWay, Source = DataContext });

            InternalPVModule.NeedDataRefreshed += InternalPVModule_NeedDataRefreshed;
            // The module starts with the form's current mode, which is Text unless a derived form
            // overrides it.
            InternalPVModule.CurrentDisplayDataMode = CurrentDisplayDataMode;

            this.FirstLoadData();

            // Runs at Loaded priority after the first load. A failed load opens the business
            // filter dialog. Otherwise the initial row is chosen, when the grid is visible or in
            // timeline mode, and the title shows the harvest year.
            _ = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(() =>
                {
                    if (_loadDataSucess == false)
                    {
                        this.ShowBusinessFilter();
                    }
                    else
                    {
                        if (((Visibility)this.Master.GetValue(FunctionManager.OverrideVisibilityProperty) == Visibility.Visible && this.Master != null)
                            || IsCurrentModeTimeLine == true)
                        {
                            this.MasterMoveOnCurrent();
                        }
                        UpdateInputTitle(_oldHarvestYearId);
                    }
                }, System.Windows.Threading.DispatcherPriority.Loaded);

            _internalContextualTabGroupSource.Tabs[0].Header = this.Title;

            // CurrentItems and its SelectedItems are read by reflection, so the module must expose
            // both. The lists must raise collection change events.
            _currentItems = (ICollection)InternalModule.GetType().GetProperty("CurrentItems").GetValue(InternalModule, null);
            (_currentItems.GetType().GetProperty("SelectedItems").GetValue(_currentItems, null) as INotifyCollectionChanged).CollectionChanged += SelectedItems_CollectionChanged;
            (_currentItems as INotifyCollectionChanged).CollectionChanged += UIEntityForm_CollectionChanged;
            // When none of the four filter rights applies, the default filter control is hidden.
            // The group then shows only the business filter button, or is hidden when there is
            // none.
            if (((FilterFarmsOverrideRightType == Lanlavik.Rights.RightType.None) && (FilterFarmsGroupOverrideRightType == Lanlavik.Rights.RightType.None) && (FilterCompaniesOverrideRightType == Lanlavik.Rights.RightType.None)) && (this.FilterHarvestYearOverrideRightType == RightType.None))
            {
                FunctionManager.SetOverrideVisibility(this.ContextualGroups[_businessFilterToolBarGroupIndex].Controls[0], Visibility.Collapsed);
                if (this.BusinessFilter != null)
                {
                    FunctionManager.SetOverrideVisibility(this.ContextualGroups[_businessFilterToolBarGroupIndex].Controls[1], Visibility.Visible);
                }
                else
                {
                    FunctionManager.SetOverrideVisibility(this.ContextualGroups[_businessFilterToolBarGroupIndex], Visibility.Collapsed);
                }
            }

            // Paramétrage de l'apparence
            ToolBarGroupAction parametersGroupAction = new ToolBarGroupAction();
            parametersGroupAction.Header = ApplicationResources.Instance.GetString("Common.Common.Parameter");
            parametersGroupAction.Icon = Progiciel.Windows.Application.Current.FindResource("IconeParametrageGeneral");

            ToolBarButtonAction button = new ToolBarButtonAction();
            button.Header = ApplicationResources.Instance.GetString("Common.Common.Setting");
            button.Icon = Progiciel.Windows.Application.Current.FindResource("IconeParametrageGeneral");

            button.Command = ApplicationControl.ShowSettingsCommand;
            if (ShowSettingOn != null)
            {
                button.CommandParameter = ShowSettingOn;
            }

            parametersGroupAction.Controls.Add(button);

            ContextualGroups.Add(parametersGroupAction);

            ContextualTabGroupSource = _internalContextualTabGroupSource;


            // The effective tab group is rebuilt from the source just set, so it includes every
            // group added above.
            EffectiveContextualTabGroup = CreateContextualTabGroupSource();

            this.UpdateContextMenuBinding();

            // defines actions set.
            ApplyModificationConceptRight();

            // Smaller bottom margin when the button sits directly in the strip rather than inside
            // a NavigatorPanel.
            if (_videoButton == null && PVContextManager.IsVideosLoaded)
            {
                _videoButton = new HelpVideosControl();
                _videoButton.Width = 54;
                _videoButton.Height = 20;

                if (NavigatorPanel == null)
                {
                    _videoButton.Margin = new Thickness(0, 0, 0, 6);
                }
            }

            // The default navigator is removed and the custom panel takes its place. i counts
            // children up to the first Navigator, so the video button goes right after it.
            // Example: children [A, Navigator, B] give i = 2, and the button lands between
            // Navigator and B. Without a Navigator child, or without videos, no button is
            // inserted.
            if (NavigatorPanel != null)
            {
                _containerNavigator.Children.Clear();
                int i = 0;
                foreach (UIElement child in NavigatorPanel.Children)
                {
                    i++;
                    if (child is Navigator)
                    {
                        if (!PVContextManager.IsVideosLoaded)
                        {
                            break;
                        }
                        NavigatorPanel.Children.Insert(i, _videoButton);
                        break;
                    }
                }
                _containerNavigator.Children.Add(NavigatorPanel);
            }
            else if (PVContextManager.IsVideosLoaded)
            {
                _containerNavigator.Children.Add(_videoButton);
            }

            InitializeSearchControl();

            // With custom tabs the sidebar is built now, even outside Map mode.
            if (CustomizedSidebarItems != null && CustomizedSidebarItems.Count > 0)
            {
                InitializeMapSidebarControl();
            }
            // Watched only from here on, so a mode set before Loaded does not run
            // CurrentDisplayDataModeChanged.
            var prop = DependencyPropertyDescriptor.FromProperty(CurrentDisplayDataModeProperty, typeof(UIEntityForm));
            if (prop != null)
            {
                prop.AddValueChanged(this, CurrentDisplayDataModeChanged);
            }

            // Gère le cas où il y a des critèrs spécifiques non présents dans le filtre par défaut
            if (_defaultFilterSettingsControl.DefaultFilterSettingsAddableControl != null)
            {
                _defaultFilterSettingsControl.DefaultFilterSettingsAddableControl.DataContext = DataContext;
            }

            // Syncs the default filter toolbar with the ribbon's current visibility, since only
            // later changes raise the watcher.
            RibbonVisibiltyChanged(sender, e);

            Loaded -= UIEntityForm_Loaded;

            InternalPVModule.NeedDataActualized += InternalPVModule_NeedDataActualized;

            // F5 refreshes the data, within the limits of ActualizeDataCommandCanExecute.
            CommandBindings.Add(new CommandBinding(ActualizeDataCommand, ActualizeDataCommandExecuted, ActualizeDataCommandCanExecute));

            if (_isConsultation || _isModification)
            {
                // Bouton copier, disponible en consultation ou en modification
                if (this.IsCopyToButtonNeedToBeVisible)
                {
                    this.CommandBindings.Add(new CommandBinding(InternalPVModule.CopyToCommand, ShowCopyToCommandExecuted, CopyToCanExecute));
                    var copyToButton = new ExtendedButton
                                           {
                                               Width = 20,
                                               Height = 20,
                                               Margin = _containerNavigatorMargin,
                                               Type = ExtendedButtonType.Custom,
                                               Icon = Lanlavik.Windows.Themes.ThemeHelper.FindResource("IconeCopierParcelleVers") as DrawingImage,
                                               Command = InternalPVModule.CopyToCommand,
                                               ToolTip = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CopySelectTo")
                        };

                    this._containerNavigator.Children.Add(copyToButton);
                }
            }

            if (IsDiagnosisEnabled)
            {
                // Contrôle de diagnostic
                var diagnosisControl = new Parcels.DiagnosisControl
                {
                    Margin = _containerNavigatorMargin
                };

                // These bindings have no Source, so they resolve against the inherited
                // DataContext's diagnosis summary. Visibility falls back to Collapsed when the
                // path does not resolve.
                diagnosisControl.SetBinding(Core.Parcels.DiagnosisControl.CloseCommandProperty, new Binding(nameof(Core.Parcels.DiagnosticViewModel.CloseCurrentDiagnosisCommand)));

                diagnosisControl.SetBinding(Core.Parcels.DiagnosisControl.IconResourceIdProperty, new Binding(nameof(Core.Parcels.DiagnosticViewModel.DiagSummary) + "." + nameof(Core.Parcels.PlotDiagnosticSummary.IconResourceId)));

                diagnosisControl.SetBinding(Core.Parcels.DiagnosisControl.CategoryProperty, new Binding(nameof(Core.Parcels.DiagnosticViewModel.DiagSummary) + "." + nameof(Core.Parcels.PlotDiagnosticSummary.Category)));

                diagnosisControl.SetBinding(Core.Parcels.DiagnosisControl.MessageProperty, new Binding(nameof(Core.Parcels.DiagnosticViewModel.DiagSummary) + "." + nameof(Core.Parcels.PlotDiagnosticSummary.Message)));

                diagnosisControl.SetBinding(FunctionManager.OverrideVisibilityProperty, new Binding(nameof(Core.Parcels.DiagnosticViewModel.DiagSummary) + "." + nameof(Core.Parcels.PlotDiagnosticSummary.Visibility)) { FallbackValue = Visibility.Collapsed });

                this._containerNavigator.Children.Add(diagnosisControl);
            }

            // Portail : contrôles additionnels
            if (ElementsAfterNavigator.Count > 0)
            {
                foreach (UIElement item in ElementsAfterNavigator)
                {
                    this._containerNavigator.Children.Add(item);
                }
            }
            if (InternalPVModule.IsModeMapAllowed)
            {
                InternalPVModule.ShowCopyToModale += UIMapControl_ShowCopyToModale;
            }

            // Linked last, after every control of the strip exists.
            Navigator.LinkedDataGrid = Master;
        }

        /// <summary>
        /// Gets/sets if a search control must be added in the container navigator
        /// </summary>
        public bool IsSearchControlEnabled { get; set; }

        /// <summary>
        /// Gets/sets the names of the columns to search in
        /// </summary>
        public List<string> SearchColumnNames { get; set; }

        public static readonly DependencyProperty SearchControlVisibilityProperty =
            DependencyProperty.Register("SearchControlVisibility", typeof(System.Windows.Visibility), typeof(UIEntityForm), new PropertyMetadata(System.Windows.Visibility.Visible));

        public System.Windows.Visibility SearchControlVisibility
        {
            get { return (System.Windows.Visibility)GetValue(SearchControlVisibilityProperty); }
            set { SetValue(SearchControlVisibilityProperty, value); }
        }


        /// <summary>
        /// Adds a 300-wide contains-search over the given column names of the grid, without
        /// incremental search. SearchColumnNames must be set when the search is enabled.
        /// </summary>
        private void InitializeSearchControl()
        {
            if (!IsSearchControlEnabled)
                return;

            Lanlavik.Windows.Controls.SearchControl searchControl = new Lanlavik.Windows.Controls.SearchControl
            {
                Width = 300,
                Height = 20,
                Margin = new Thickness(0, -2, 0, 0),
                Orientation = Lanlavik.Data.Query.SearchOrientation.Custom,
                SearchOperator = Lanlavik.Windows.Controls.SearchOperatorType.Contains,
                DisplayMessageWhenEndSearchReached = false,
                WithIncrementalSearch = false,
                MaxLength = 35,
                DisableInternalMargin = true
            };

            foreach (string columnName in SearchColumnNames)
            {
                searchControl.ColumnDescriptions.Add(new Lanlavik.Windows.Controls.QueryColumnDescription() { ColumnName = columnName });
            }

            searchControl.SetBinding(FunctionManager.OverrideVisibilityProperty, new Binding("SearchControlVisibility") { FallbackValue = Visibility.Visible, Source = this });

            searchControl.AttachedDataGrid = Master;

            this._containerNavigator.Children.Add(searchControl);

            // Concept Droit
            if (_isConsultation)
            {
                // In consultation the search keeps the Modification right, so it stays usable on a
                // read-only screen.
                FunctionManager.SetInheritParentsRights(searchControl, false);
                FunctionManager.SetOverrideRightType(searchControl, RightType.Modification);
            }
        }

        /// <summary>
        /// Refresh is allowed in table view, and in map view only in Consultation with the main
        /// sheet active.
        /// </summary>
        private void ActualizeDataCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (InternalPVModule.IsMapMode == false // vue tableau = on peut actualiser
                || (InternalPVModule.MapMode == MapMode.Consultation && InternalPVModule.IsMainSheetActive))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void InternalPVModule_NeedDataActualized(object sender, Lanlavik.Windows.Data.ExecutedEventArgs e)
        {
            ActualizeData();
        }

        /// <summary>
        /// The before and after hooks surround the modal. Map mode lets the map control show the
        /// sender module's modal, while other modes show the detail modal.
        /// </summary>
        private void InternalPVModule_ShowModale(object sender, ShowModaleEventArgs e)
        {
            this.BeforeShowModale();

            if (this.InternalPVModule.IsMapMode)
            {
                _uIMapControl.ShowModale((IMapModule)sender, e);
            }
            else
            {
                this.ShowImageModale();
            }

            this.AfterShowModale();
        }

        /// <summary>
        /// The default filter toolbar is disabled while the ribbon is collapsed and enabled
        /// otherwise.
        /// </summary>
        private void RibbonVisibiltyChanged(object sender, EventArgs e)
        {
            if (Lanlavik.Progiciel.Windows.Application.Current.ApplicationControl.RibbonVisibility == Visibility.Collapsed)
                _defaultFilterToolBarControl.IsEnabled = false;
            else
                _defaultFilterToolBarControl.IsEnabled = true;
        }

        /// <summary>
        /// A user toggle that disagrees with the module is reverted, so the check always mirrors
        /// whether a business filter is applied.
        /// </summary>
        private void BusinessFilterApply_IsCheckedChanged(object sender, ValueChangedEventArgs e)
        {
            if ((bool)e.NewValue != this.InternalPVModule.HasBusinessFilterApplied)
            {
                this._businessFilterApply.IsChecked = InternalPVModule.HasBusinessFilterApplied;
            }
        }

        /// <summary>
        /// The module asks for a refresh with its own filter, sheet and reset options.
        /// </summary>
        private void InternalPVModule_NeedDataRefreshed(object sender, NeedDataRefreshedEventArgs e)
        {
            this.RefreshData(e);
        }

        /// <summary>
        /// Shows the parts that match the mode. The strip is hidden only in Map, the grid is shown
        /// in Text and image modes, the map in Map, and the timeline in timeline modes. The checks
        /// skip overrides that would not change anything.
        /// </summary>
        private void UpdateMasterComponentsVisibity()
        {
            if (_containerNavigator != null)
            {
                if (CurrentDisplayDataMode != DisplayDataModesAvailables.Map)
                {
                    if (_containerNavigator.Visibility != Visibility.Visible)
                        FunctionManager.SetOverrideVisibility(_containerNavigator, Visibility.Visible);
                }
                else
                {
                    if (_containerNavigator.Visibility != Visibility.Collapsed)
                        FunctionManager.SetOverrideVisibility(_containerNavigator, Visibility.Collapsed);
                }
            }

            if (Master != null)
            {
                if (CurrentDisplayDataMode == DisplayDataModesAvailables.Text || CurrentDisplayDataMode == DisplayDataModesAvailables.ImageWithLargeSize || CurrentDisplayDataMode == DisplayDataModesAvailables.ImageWithNormalSize || CurrentDisplayDataMode == DisplayDataModesAvailables.ImageWithSmallSize)
                {
                    if ((Visibility)Master.GetValue(FunctionManager.OverrideVisibilityProperty) != Visibility.Visible)
                        FunctionManager.SetOverrideVisibility(Master, Visibility.Visible);
                }
                else
                {
                    FunctionManager.SetOverrideVisibility(Master, Visibility.Collapsed);
                }
            }

            if (_uIMapControl != null)
            {
                FunctionManager.SetOverrideVisibility(_uIMapControl, CurrentDisplayDataMode == DisplayDataModesAvailables.Map ? Visibility.Visible : Visibility.Collapsed);
            }

            if (UITimeLineControl != null)
            {
                FunctionManager.SetOverrideVisibility(UITimeLineControl, IsCurrentModeTimeLine ? Visibility.Visible : Visibility.Collapsed);
            }

        }

        /// <summary>
        /// Méthode appelée après un changement de CurrentDisplayDataMode pour gérer le cas du mode image
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void CurrentDisplayDataModeChanged(object o, EventArgs e)
        {
            if (this.CurrentDisplayDataMode == DisplayDataModesAvailables.Text)
            {
                this.InternalPVModule.IsMapMode = false;

                // si on l'a changée en map mode, il faut la ramener
                if (_masterDetail.Slave != null)
                {
                    if (_masterDetail.SlaveVisibility != Visibility.Visible)
                    {
                        _masterDetail.SlaveVisibility = Visibility.Visible;
                    }
                    this.UpdateMasterComponentsVisibity();
                }
            }

            if (this.CurrentDisplayDataMode == DisplayDataModesAvailables.ImageWithLargeSize || this.CurrentDisplayDataMode == DisplayDataModesAvailables.ImageWithNormalSize || this.CurrentDisplayDataMode == DisplayDataModesAvailables.ImageWithSmallSize)
            {
                if (_firstTimeDisplayImageMode)
                {
                    // Only the path's first segment is used. Example: "Photo" reads ImageId from
                    // the item itself, and "A.B" reads it from item.A. Ids are kept once each
                    // before the batch load.
                    string[] items = Master.ImagePathBinding.Path.Path.Split(new char[] { '.' });
                    ICollection<Guid> imageIds = new List<Guid>();
                    foreach (Lanlavik.Data.EditableAdapterBase item in _currentItems)
                    {
                        object value;
                        if (items.Length == 1)
                        {
                            value = item;
                        }
                        else
                        {
                            value = item.GetType().GetProperty(items[0]).GetValue(item, null);
                        }

                        Guid imageId = (Guid)value.GetType().GetProperty("ImageId").GetValue(value, null);

                        if (!imageIds.Contains(imageId))
                        {
                            imageIds.Add(imageId);
                        }
                    }

                    BusinessResult res;
                    ((IObjectProvider)this.InternalModule).InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).LoadImages(imageIds, out res);
                    // Load violations are reported through the module. The flag is cleared anyway,
                    // so no second batch is tried.
                    if (res.HasViolations())
                    {
                        this.InternalModule.ThrowBusinessResult(res);
                    }
                    _firstTimeDisplayImageMode = false;
                }

                _masterDetail.SlaveVisibility = Visibility.Visible;
                this.UpdateMasterComponentsVisibity();
            }

            if (this.CurrentDisplayDataMode == DisplayDataModesAvailables.Map)
            {
                this.DisplayModeMap();
            }
            else
            {
                this.InternalPVModule.IsMapMode = false;
                if (SidebarControl != null)
                {
                    if (CustomizedSidebarItems == null || CustomizedSidebarItems.Count == 0)
                    {
                        FunctionManager.SetOverrideVisibility(SidebarControl, Visibility.Collapsed);
                    }
                    else
                    {
                        SetMapSidebarItemsAccessibility();
                        SetCustomSidebarItemsAccessibility(true);
                    }
                }
            }

            //affiche la periode adequate si une est sélectionnée
            if (IsCurrentModeTimeLine)
            {
                DisplayModeTimeLine();
                _masterDetail.SlaveVisibility = Visibility.Visible;
                this.UpdateMasterComponentsVisibity();
            }

            // Leaving Map with no current item selects the first row, so the detail shows a record
            // again.
            if (_previousDisplayDataMode != null && _previousDisplayDataMode == DisplayDataModesAvailables.Map && this.InternalPVModule.CurrentItem == null)
            {
                if (this.Master != null && this.Master.Items != null)
                {
                    this.Master.Items.MoveCurrentToFirst();
                }
            }

            // The saved state is renamed to the container's name and its expanded flag is applied,
            // reversing the renaming done in DisplayDataModeChanging.
            if (InternalPVModule.DetailFormatStateByMode != null && InternalPVModule.DetailFormatStateByMode.ContainsKey(CurrentDisplayDataMode.Id))
            {
                InternalPVModule.DetailFormatStateByMode[CurrentDisplayDataMode.Id].Name = _masterDetail.Name;
                _masterDetail.IsSlaveExpanded = InternalPVModule.DetailFormatStateByMode[CurrentDisplayDataMode.Id].IsSlaveExpanded;
            }
            this.TrackDisplayDataMode();
            this.ApplySidebarFormatState();
            this.ResizeSidebarControl();
        }

        /// <summary>
        /// Applies the positive width overrides, then clamps the sidebar width between them.
        /// Example: a minimum of 250 and a width of 200 give width 250 when expanded. When
        /// collapsed, the 250 goes into SavedWidth instead, so the sidebar opens at 250.
        /// </summary>
        private void ResizeSidebarControl()
        {
            if (this.SidebarControl != null)
            {
                if (_minWidthSideControl > 0)
                {
                    this.SidebarControl.DefaultMinWidth = _minWidthSideControl;
                }
                if (this.MaximizedWidthSideControl > 0)
                {
                    this.SidebarControl.DefaultMaximizeWidth = this.MaximizedWidthSideControl;
                }

                // Si la taille actuelle est inférieure à la largeur minimum de la sidebar alors on l'élargit afin de la faire correspondre à la largeur minimum
                if (this.SidebarControl.Width < this.SidebarControl.DefaultMinWidth)
                {
                    if (this.SidebarControl.SidebarMode == SidebarMode.Expand)
                    {
                        this.SidebarControl.Width = this.SidebarControl.DefaultMinWidth;
                    }
                    else
                    {
                        this.SidebarControl.SavedWidth = this.SidebarControl.DefaultMinWidth;
                    }

                }
                else if (this.SidebarControl.Width > this.SidebarControl.DefaultMaximizeWidth)
                {
                    if (this.SidebarControl.SidebarMode == SidebarMode.Expand)
                    {
                        this.SidebarControl.Width = this.SidebarControl.DefaultMaximizeWidth;
                    }
                    else
                    {
                        this.SidebarControl.SavedWidth = this.SidebarControl.DefaultMaximizeWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the event "&lt;form type name&gt;.CurrentDisplayDataMode" with the new mode id as
        /// the "Value" property.
        /// </summary>
        private void TrackDisplayDataMode()
        {
            string eventName = string.Format(CultureInfo.InvariantCulture, "{0}.CurrentDisplayDataMode", GetType().Name);
            TraceEventParameters eventParams = new TraceEventParameters();
            eventParams.SetProperty("Value", this.CurrentDisplayDataMode.Id);
            Lanlavik.Diagnostics.Trace.TrackEvent(eventName, eventParams);
        }

        /// <summary>
        /// A None right stays None. Otherwise the slave gets Modification when enabled and
        /// Consultation when not.
        /// </summary>
        private void MasterDetail_SlaveManagement(bool slaveEnabled)
        {
            if (SlaveRightType != RightType.None)
            {
                SlaveRightType = slaveEnabled ? RightType.Modification : RightType.Consultation;
            }
        }

        /// <summary>
        /// Derived forms load their data here and return false when it fails. A false result opens
        /// the business filter dialog.
        /// </summary>
        protected virtual bool LoadData()
        {
            return true;
        }

        /// <summary>
        /// Refreshes the active sheet only. SheetModule and its active sheet must exist.
        /// </summary>
        public void RefreshMapAfterImport()
        {
            InternalPVModule.SheetModule.ActiveSheet.Refresh();
        }

        /// <summary>
        /// Derived forms drop their cached data here. ActualizeData calls it before reloading.
        /// </summary>
        protected virtual void ClearCache()
        { }

        public virtual void RefreshData()
        {
            ApplyFilterOnData();
        }

        /// <summary>
        /// A new filter, or the module flag, replaces the default filter and reloads, using the
        /// current filter when none is given. Otherwise only the map sheets are refreshed and
        /// repositioned as asked.
        /// </summary>
        public void RefreshData(NeedDataRefreshedEventArgs e)
        {
            if (e.DefaultFilter != null || e.Module)
            {
                OverrideDefaultFilterSettings(e.DefaultFilter != null ? e.DefaultFilter : this.GetCurrentFilter(), e.Sheets, e.ResetMapPosition, e.ResetSelection);
            }
            else
            {
                if (_uIMapControl != null)
                {
                    InternalPVModule.RefreshMap(e.Sheets);
                    if (e.ResetMapPosition)
                    {
                        _ = Dispatcher.BeginInvoke(() =>
                        {
                            InternalPVModule.InitializeMapPosition(false);
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
        }

        public bool Save()
        {
            return InternalPVModule.Save(false);
        }

        /// <summary>
        /// Reloads only after the pending changes save. It keeps the current row key, drops caches,
        /// stops any map tool and unloads every map sheet, then reloads without moving the map.
        /// </summary>
        private void ActualizeData()
        {
            if (InternalModule.Manager.SaveExecutedDefault(this))
            {
                SaveCurrentKey();

                ClearCache();

                if ((this.InternalPVModule.MapEngine != null) && (this.InternalPVModule.CurrentModule != null))
                {
                    this.InternalPVModule.CurrentModule.CancelTool(false);
                }

                ClearMapData();

                ApplyFilterOnData(null, false);
            }
        }

        /// <summary>
        /// Unloads each sheet listed by the map's sheet tool, so the next refresh loads them again.
        /// </summary>
        private void ClearMapData()
        {
            if (_uIMapControl != null)
            {
                foreach (Guid sheetId in _uIMapControl.MapControl.ToolManager.Sheet.GetSheetsIds())
                {
                    InternalPVModule.PVMapEngine.UnloadSheet(sheetId);
                }
            }
        }

        /// <summary>
        /// Shows only the plot information of the new plot, with the action and intra-plot tabs
        /// hidden. Forced validation of the active form is off while the dialog is open. The result
        /// goes back through the event arguments, and the dialog is disposed afterwards.
        /// </summary>
        private void Plots_ShowMergeDialog(object sender, MergePlotDialogEventArgs e)
        {
            //Il faut afficher juste l'onglet des informations parcelles
            Parcels.Plot.InputPlotDetailControl detailControl = new Parcels.Plot.InputPlotDetailControl();
            string title = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.NewPlotTitle");
            using (Common.UIModalForm frm = new Lanlavik.PV.Common.UIModalForm(this.CurrentModule, detailControl, title))
            {
                FunctionManager.SetOverrideVisibility(detailControl.xActionExtendedTabItem, Visibility.Collapsed);
                FunctionManager.SetOverrideVisibility(detailControl.xIntraPlotTabItem, Visibility.Collapsed);
                SetValue(ValidationScopeManager.CanForceValidationActiveFormProperty, false);
                DialogResult result = frm.ShowDialog(false);
                SetValue(ValidationScopeManager.CanForceValidationActiveFormProperty, true);
                e.DialogResult = result;
            }
        }

        /// <summary>
        /// Does nothing when no timing is running. Otherwise it reports the elapsed seconds under
        /// the given metric name and clears the timer, so each switch is reported once.
        /// </summary>
        protected void StopStopwatch(string traceMetricName, TraceMetricParameters? tep = null)
        {
            if (_stopWatch == null) return;
            _stopWatch.Stop();
            Lanlavik.Diagnostics.Trace.TrackMetric(traceMetricName, _stopWatch.Elapsed.TotalSeconds, tep);
            _stopWatch = null;
        }
    }

}
