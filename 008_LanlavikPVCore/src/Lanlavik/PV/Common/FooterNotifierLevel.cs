namespace Lanlavik.PV.Common
{
    /// <summary>
    /// What a lookup's footer asks of the module through a FooterNotifierEventArgs.
    /// </summary>
    public enum FooterNotifierLevel
    {
        None = 0,
        /// <summary>May the footer's command run?</summary>
        CanExecute = 1,
        /// <summary>Run the footer's command.</summary>
        Execute = 2,
        /// <summary>May an entity be added?</summary>
        CanAdd = 3,
        /// <summary>Add an entity.</summary>
        Add = 4,
        /// <summary>An entity was added.</summary>
        Added = 5,
        /// <summary>The added entity is known (AddedEntityId).</summary>
        EntityAdded = 6,
        /// <summary>Select an entity.</summary>
        SelectEntity = 7,
        /// <summary>Is the add command shown?</summary>
        AddCommandVisibility = 8,
        /// <summary>May the user reach the add command?</summary>
        AddCommandAccess = 9,
        /// <summary>The entity is added with its parent.</summary>
        WithParent = 10,
        /// <summary>The entity is added without a parent.</summary>
        WithoutParent = 11,
        /// <summary>Save.</summary>
        Save = 12,

        // The map configuration's lookups and the screens listening to them (numbers chosen past the others; the names
        // each side gives to one step stand for one value).
        /// <summary>May the lookup's footer add? (a listener's CanExecute false withdraws the add right).</summary>
        Remove = 13,
        /// <summary>May the lookup's add command run? (the sheet lookup asks; the map configuration answers Confirm).</summary>
        InternalValidation = 14,
        /// <summary>An entity is about to be added from the lookup (a listener may set CancelAdd).</summary>
        InternalNotifier = 15,
        /// <summary>The lookup's add dialog is opening.</summary>
        Refresh = 16,
        /// <summary>The sheet screen's name of <see cref="Remove"/> (the data source lookup's question).</summary>
        QuerySubFunction = Remove,
        /// <summary>The sheet screen's name of <see cref="Add"/> (the data source lookup's added source, AddedEntityId).</summary>
        ModificationLevel = Add,
        /// <summary>The map configuration's name of <see cref="InternalValidation"/>.</summary>
        Confirm = InternalValidation,
        /// <summary>The map configuration's name of <see cref="InternalNotifier"/> (which it lets through).</summary>
        FooterChanging = InternalNotifier,
        /// <summary>The sheet category lookup's name of <see cref="InternalNotifier"/>.</summary>
        LevelNew = InternalNotifier,
        /// <summary>The sheet lookup's name of <see cref="EntityAdded"/>.</summary>
        EntityCreated = EntityAdded,
        /// <summary>The sheet category lookup's name of <see cref="EntityAdded"/>.</summary>
        Saved = EntityAdded,
        /// <summary>The map configuration's name of <see cref="EntityAdded"/>.</summary>
        OtherEntityChanged = EntityAdded,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AddCancel = 17,
        AddNamingModalForm = 18,
        AddNewButtonEnabled = 19,
        AddNewButtonProperties = 20,
        Adding = Add,
        AfterCallbackNotified = 21,
        AfterCreation = 22,
        AfterNew = 23,
        Ancestor = 24,
        AnimalCategoryAdded = EntityAdded,
        BeforeCallbackNotified = 25,
        BeforeCreation = 26,
        CanAddEditDeleteForLookup = 27,
        CanCommand = 28,
        CanSave = 29,
        CancelAdd = 30,
        Check = 31,
        Commands = 32,
        CreatedLocal = 33,
        CreatedServer = 34,
        Details = 35,
        Display = 36,
        Edition = 37,
        Enable = 38,
        Entity = 39,
        Functionality = 40,
        FunctionalityWithEntity = 41,
        GetCompanyID = 42,
        Global = 43,
        GrandChildren = 44,
        ImportantInformation = 45,
        Initialize = 46,
        InputGridView = 47,
        IsCreation = 48,
        IsNotifier = 49,
        IsNotifierAndUpdater = 50,
        ItemAdded = Added,
        LEVEL_2 = 51,
        LEVEL_3 = 52,
        LEVEL_4 = 53,
        Level1 = 54,
        Level2 = 55,
        Level3 = 56,
        LookupGridView = 57,
        New = 58,
        NewEntityAdded = EntityAdded,
        NoCancel = 59,
        NotifierCallback = 60,
        Notify = 61,
        OnCancel = 62,
        OnOpen = 63,
        OnValidate = Confirm,
        OnlyAdding = Add,
        OnlyFromAdding = 64,
        OnlyOverrideRight = 65,
        Parent = 66,
        Preparation = 67,
        Red = 68,
        Right = 69,
        SaveSuccess = 70,
        SearchZone = 71,
        Specific = 72,
        SpecificTreatment = 73,
        Step1 = 74,
        Step2 = 75,
        Step3 = 76,
        Success = 77,
        ThreeItems = 78,
        UpdateUIState = 79,
        Valid = Confirm,
        Visibility = 80,
        Write = 81
    }
}
