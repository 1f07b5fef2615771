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
        // The names the Parcels screens of the client give (008 src/Parcels): numbers past the last.
        AfterAdd = 17,
        BeforeAdd = 18,
        BeforeDeleteWithPossibleAbort = 19,
        Cascade = 20,
        Creation = 21,
        Detail = 22,
        EndAction = 23,
        Exploitation = 24,
        Master = 25,
        Read = 26,
        Workplace = 27,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        AccessRights = 58,
        AddCropNotifier = 59,
        AddEntity = 60,
        All = 61,
        BeforeAddNotified = 62,
        Category = 63,
        CheckAccess = 64,
        Consultation = 65,
        DisableEntity = 66,
        DisplayMethod = 67,
        EmergencyCreate = 28,
        EmergencySync = 29,
        ExecuteMethod = 30,
        Execution = 31,
        ExternalPartner = 32,
        Filter = 33,
        GetAuthorizations = 34,
        GotoEntity = 35,
        HighlightReferentialRow = 36,
        Household = 37,
        InitializeData = 38,
        InitializeLookup = 39,
        Initializing = 40,
        ItemAdded = 41,
        ListOfEntities = 42,
        Main = 43,
        MainAfter = 44,
        Management = 45,
        Manager = 46,
        New = 47,
        OnlyAdd = 48,
        RefreshData = 49,
        Release = 50,
        Repository = 51,
        ThirdFarm = 52,
        Undefined = 53,
        Unknown = 54,
        ValidateNotifier = 55,
        View = 56,
        VisibilityNotifier = 57,
        AddBusinessObject = 68,
        AddedThirdKind = 69,
        AfterExecute = 70,
        ExternalThirdInsert = 71,
        ExternalThirdList = 72,
        Fitting = 73,
        ForBeginAddItem = 74,
        ForEndAddItem = 75,
        ForEndEditItem = 76,
        LoadedObject = 77,
        LockedThirdKind = 78,
        NoCompanyDeactivated = 79,
        NotLoadedObject = 80,
        Nothing = 81,
        OpenAdd = 82,
        OpenFooter = 83,
        Permissions = 84,
        ShowWindow = 85,
        Test = 86,
        ThirdKind = 87,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AddCancel = 88,
        AddNamingModalForm = 89,
        AddNewButtonEnabled = 90,
        AddNewButtonProperties = 91,
        Adding = Add,
        AfterCallbackNotified = 92,
        AfterCreation = 93,
        AfterNew = 94,
        Ancestor = 95,
        AnimalCategoryAdded = EntityAdded,
        BeforeCallbackNotified = 96,
        BeforeCreation = 97,
        CanAddEditDeleteForLookup = 98,
        CanCommand = 99,
        CanSave = 100,
        CancelAdd = 101,
        Check = 102,
        Commands = 103,
        CreatedLocal = 104,
        CreatedServer = 105,
        Details = 106,
        Display = 107,
        Edition = 108,
        Enable = 109,
        Entity = 110,
        Functionality = 111,
        FunctionalityWithEntity = 112,
        GetCompanyID = 113,
        Global = 114,
        GrandChildren = 115,
        ImportantInformation = 116,
        Initialize = 117,
        InputGridView = 118,
        IsCreation = 119,
        IsNotifier = 120,
        IsNotifierAndUpdater = 121,
        LEVEL_2 = 122,
        LEVEL_3 = 123,
        LEVEL_4 = 124,
        Level1 = 125,
        Level2 = 126,
        Level3 = 127,
        LookupGridView = 128,
        NewEntityAdded = EntityAdded,
        NoCancel = 129,
        NotifierCallback = 130,
        Notify = 131,
        OnCancel = 132,
        OnOpen = 133,
        OnValidate = Confirm,
        OnlyAdding = Add,
        OnlyFromAdding = 134,
        OnlyOverrideRight = 135,
        Parent = 136,
        Preparation = 137,
        Red = 138,
        Right = 139,
        SaveSuccess = 140,
        SearchZone = 141,
        Specific = 142,
        SpecificTreatment = 143,
        Step1 = 144,
        Step2 = 145,
        Step3 = 146,
        Success = 147,
        ThreeItems = 148,
        UpdateUIState = 149,
        Valid = Confirm,
        Visibility = 150,
        Write = 151,
        // The spreading unit module's names of the steps of the external third lookup's footer it listens to: may the
        // add command run, the context of the new third (its farm group), the third saved (its id).
        AddButtonState = CanCommand,
        FarmGroupId = Commands,
        AddedEntityId = Save,
        // The grouped spreading unit input's names of the same steps.
        RightRequest = CanCommand,
        FooterInitialized = Commands,
        NotifyEntityAdded = Save,
        AddCommandCanExecute = 152,
        AddCommandExecuting = 153,
        Company = 154,
        Edit = 155,
        ExternalThird = 156,
        FooterAccess = 157,
        List = 158,
        Third = 159,
        // The settings screens' names (the harvest year and botanical species footers): an entity updated, deleted, added;
        // the footer's buttons enabled, or not (numbers chosen past the others).
        Update = 160,
        Delete = 161,
        AddedEntity = 162,
        ButtonEnabled = 163,
        ButtonSinEnabled = 164,
        // The harvest year lookup's footer: an entity updated, or deleted (numbers chosen past the others).
        // The map screens' names: the level of a sheet business kind's creation (which the sheet input leaves aside), a
        // footer in error (the copy blocks its execution); numbers chosen past the others.
        CreationLevel = 165,
        Error = 166,
        // The farm screen's names: the external third footer's steps (the new third's context, the third saved: the
        // external third lookup's Commands and Save), the farm labor footer's (the new labor's defaults asked, the labor
        // added: the third lookup's Entity and Specific), and the opening of its dialog asked apart (the number past the
        // others).
        OpenInput = Commands,
        EntityAddedFromOpen = Save,
        ConfigureDialog = Entity,
        FinishDialog = Specific,
        OpenDialog = 167,
    }
}
