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
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AfterInitialization = 11,
        Begin = 12,
        Cleared = 13,
        CurrentItemChanged = 14,
        Declaration = 15,
        DropDownButton = 16,
        EditInitialized = 17,
        EditRow = 18,
        EditableLookupLoaded = 19,
        FillCombo = 20,
        InitialLoading = Startup,
        Initialize = Init,
        InitializeModuleLookup = 21,
        List = 22,
        LoadData = Load,
        Lookup = 23,
        NewFilter = 24,
        Search = 25,
        SetValueCalled = 26,
        Show = 27,
        SmartLoad = 28,
        TextChanged = 29
    }
}
