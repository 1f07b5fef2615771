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
        AddBusinessObject = 17,
        AddedThirdKind = 18,
        AfterExecute = 19,
        ExternalThirdInsert = 20,
        ExternalThirdList = 21,
        Fitting = 22,
        ForBeginAddItem = 23,
        ForEndAddItem = 24,
        ForEndEditItem = 25,
        LoadedObject = 26,
        LockedThirdKind = 27,
        NoCompanyDeactivated = 28,
        NotLoadedObject = 29,
        Nothing = 30,
        OpenAdd = 31,
        OpenFooter = 32,
        Permissions = 33,
        ShowWindow = 34,
        Test = 35,
        ThirdKind = 36
    }
}
