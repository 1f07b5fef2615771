// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.InitializeTrigger: why a lookup is being initialized
// (its parameters set by its Initialize handlers).
namespace Lanlavik.Windows.Controls
{
    public enum InitializeTrigger
    {
        /// <summary>The lookup is opened or asked by the code.</summary>
        Custom = 0,
        /// <summary>The module of the lookup starts.</summary>
        Startup = 1,
        Init = Startup,
        /// <summary>The lookup loads its entities.</summary>
        Load = 2,
        /// <summary>The lookup control was loaded in its view.</summary>
        Loaded = 3,
        /// <summary>The view the lookup belongs to changed.</summary>
        View = 4,
        /// <summary>The current item of the view changed.</summary>
        Current = 5,
        /// <summary>A property of the view changed.</summary>
        PropertyChanged = 6,
        /// <summary>The lookup control got the focus.</summary>
        GotFocus = 7,
        /// <summary>The view enters editing.</summary>
        EditingEntering = 8,
        /// <summary>The lookup module is activated for the first time.</summary>
        FirstActivation = 9,
        /// <summary>A module was opened from the lookup.</summary>
        AfterOpenOneUIModule = 10,
        // The names the Parcels screens of the client give (008 src/Parcels): numbers past the last.
        ActiveOnceAtStartup = 11,
        Autocomplete = 12,
        Initialized = 13,
        Insert = 14,
        OnEditing = 15,
        Show = 16,
        UserClick = 17,
        // The supply, fertilizing and economic screens' names: the lookup loading (Loading), the module starting (Launch, ColdStart, Initialization), the control shown (Show, LoadVisualContext), editing entered (BeginEdit), the current item chosen (Select), asked by the code or a button (the others).
        BeginEdit = EditingEntering,
        // The default filter settings module's name of the lookup control being set up in its view.
        ControlInitializing = Loaded,
        ButtonClick = Custom,
        ColdStart = Startup,
        DataClear = 18,
        Externally = Custom,
        Force = Custom,
        FormatModelRestored = 19,
        Formatting = 20,
        Initialization = Startup,
        Launch = Startup,
        LoadVisualContext = Loaded,
        Loading = Load,
        LookUp = Custom,
        Lookup = Custom,
        Select = Current,
        TriggerDropDownOpened = Custom,
        UserInterface = Custom,
        DisplayList = 21,
        FromSelectedKeys = 22,
        Opening = 23,
        Reference = 24,
        SelectedItemChanged = 25,
        StaticLookupItemsSource = 26,
        ValueDirectlySet = 27,
        // The map screens' names: the list of the lookup opened (DropDown, Open), the module starting (ModuleEntering,
        // Initial), a click (Click), a filter's lookup behind another (FilterBehind), a new item the user creates.
        DropDown = TriggerDropDownOpened,
        Open = Opening,
        ModuleEntering = Startup,
        Initial = Startup,
        Click = UserClick,
        FilterBehind = Custom,
        NewItemCreationByUser = 28,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AfterInitialization = 30,
        Begin = 31,
        Cleared = 32,
        CurrentItemChanged = 33,
        Declaration = 34,
        DropDownButton = 35,
        EditInitialized = 36,
        EditRow = 37,
        EditableLookupLoaded = 38,
        FillCombo = 39,
        InitialLoading = Startup,
        Initialize = Init,
        InitializeModuleLookup = 40,
        List = 41,
        LoadData = Load,
        NewFilter = 42,
        Search = 43,
        SetValueCalled = 44,
        SmartLoad = 45,
        TextChanged = 29,
        // The settings screens' names: the lookup module activated, the lookup's content filtered (numbers chosen past
        // the others).
        Activate = 46,
        FilterContent = 47,
        // The map screens' name of a lookup loaded as its items are needed (the number past the others).
        LoadOnDemand = 48,
        // The farm screens' names: no trigger of its own (the lookup asked by the code) and the lookup control loaded in
        // its view.
        None = Custom,
        ControlLoad = Loaded,
        /// <summary>The settings screens' name of the lookup module starting.</summary>
        Instantiate = Startup,
        /// <summary>The workers' screen's name of the lookup's entity shown for editing (the number past the others).</summary>
        ShowEditEntity = 49
    }
}
