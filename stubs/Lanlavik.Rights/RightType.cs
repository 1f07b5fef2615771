// Stand-in for the maker's framework enum Lanlavik.Rights.RightType: the level of right a user holds on a function.
// Three levels and the countersigning state; the other names are the ones the code uses for the same levels
// (Consultation is Read; Creation, Modification and Action are Write, told apart by FunctionPV.Modification).
namespace Lanlavik.Rights
{
    public enum RightType
    {
        /// <summary>No right.</summary>
        None = 0,
        /// <summary>Read only.</summary>
        Read = 1,
        /// <summary>Read and write.</summary>
        Write = 2,
        /// <summary>Right held through a countersigning of a linked concept.</summary>
        Countersigning = 3,

        DenyAll = None,
        NoAccess = None,
        ReadAccess = Read,
        WriteAccess = Write,
        none = None,

        Consultation = Read,
        R = Read,

        Creation = Write,
        Modification = Write,
        modification = Write,
        Action = Write,
        AllowAll = Write,
        Full = Write,
        FullAccess = Write,
        CreateUpdate = Write,
        Create = Write,
        CreationModificationDeletion = Write,
        RW = Write,
        Right = Write,
        Specific = Write,
        Hidden = None,
        ReadOnly = Read,
        Enabled = Write,
        Granted = Write,
        Yes = Write,
        Normal = Write,
        Function = 4,
        RightCacheInformation = 5,
        /// <summary>Right to the list of results only.</summary>
        ResultList = 6,
        Disabled = 32,
        /// <summary>Right to manage (administer) a function.</summary>
        Manage = 7,
        Deny = None,
        Domain = 8,
        Professional = 9,
        Denied = None,
        NoRight = None,
        NotDisplayble = None,
        NotAccessible = None,
        Modify = Write,
        AllowedAndEditable = Write,
        /// <summary>Data entered by hand (a field the user fills).</summary>
        Field = 10,
        /// <summary>Data the software recalculates (not entered).</summary>
        Recalculate = 11,
        /// <summary>Right reserved to the Lanlavik (publisher) domain: its back-office imports are category 1 (BORule).</summary>
        Lanlavik = 12,
        NONE = None,
        /// <summary>Full right on a function: activating and configuring it (write).</summary>
        ActivationAndConfiguration = Write,
        /// <summary>The right of administering a function (SettingsService: a user who administers the domain settings
        /// function saves the domain settings only at the domain level).</summary>
        DANGEROUS = Manage,
        Reading = Read,
        Visibility = Read,
        Writing = Write,
        Nothing = None,
        Unauthorized = None,
        RightActivationWithWrite = Write,
        // Names the map screens give the same levels: hidden or refused (None), shown read only (Read), usable (Write);
        // a tool button is Assigned (usable) or Unassigned, an add button Override or Overridable when it may add.
        Invisible = None,
        Hide = None,
        MasterHidden = None,
        Mask = None,
        Unassigned = None,
        View = Read,
        Readonly = Read,
        Show = Read,
        ReadWrite = Write,
        Edit = Write,
        // The map screens' names: a field editable (Control, Free).
        Control = Write,
        Free = Write,
        Update = Write,
        SelectInsert = Write,
        SelectInsertDelete = Write,
        ViewModifyDelete = Write,
        ViewAndCreation = Write,
        Assigned = Write,
        Override = Write,
        Overridable = Write,
        // Names of the smartphone settings: no right (NO, and NoRight above); the function granted by the licence (usable); any level of right
        // (compared as at least Read).
        NO = None,
        Licence = Write,
        LevelOfRight = Read,
        // A search button of the specification screens: usable (Write) or not (None).
        Use = Write,
        // The islet and cadastral plot services' names of no right.
        Forbidden = None,
        DeniedAccess = None,
        AccessDenied = None,
        // The import's names: no right, a right left undefined (none held), and the navigation-only right (the user may
        // reach the function's screens but neither read nor write its data: a level of its own, below Read, number chosen).
        NoRights = None,
        Undefined = None,
        Navigation = -1,
        // A button of the map module shown (Write) or not (None).
        Authorized = Write,
        NotAuthorized = None,
        // The plot merge's name of no right.
        Null = None,
        // The ferti, action, plot PAC, cadastral plot and farm screens' names of the same levels: not given (Unavailable,
        // NotAvailable, H for hidden, Forbid, NotAllowed, NotAuthorize, DenyAction, HiddenPermanent), shown read only
        // (Visible, Browse, Consult, OverridedReadable, Blocked, Locked, DisplayOnly, READ_ONLY, ReadOnlyAccess, L),
        // usable (E, Required, Mandatory, IsReadWrite, All, Writable, Allow, Modifiable, WriteOverride, WriteOrExecute,
        // ModificationOrCreation, Enable, ReadWriteRight, ReadAndWrite, WriteAndCreate, FullControl, EnabledWrite,
        // Edition, Authorize); Disable is Disabled.
        Unavailable = None,
        NotAvailable = None,
        H = None,
        Forbid = None,
        NotAllowed = None,
        NotAuthorize = None,
        DenyAction = None,
        HiddenPermanent = None,
        Visible = Read,
        Browse = Read,
        Consult = Read,
        OverridedReadable = Read,
        Blocked = Read,
        Locked = Read,
        DisplayOnly = Read,
        READ_ONLY = Read,
        ReadOnlyAccess = Read,
        L = Read,
        E = Write,
        Required = Write,
        Mandatory = Write,
        IsReadWrite = Write,
        All = Write,
        Writable = Write,
        Allow = Write,
        Modifiable = Write,
        WriteOverride = Write,
        WriteOrExecute = Write,
        ModificationOrCreation = Write,
        Enable = Write,
        ReadWriteRight = Write,
        ReadAndWrite = Write,
        WriteAndCreate = Write,
        FullControl = Write,
        EnabledWrite = Write,
        Edition = Write,
        Authorize = Write,
        /// <summary>A right not known (shown by its name); number chosen past the others.</summary>
        Unknown = 33,
        /// <summary>A function only the system uses (the user holds no right on it; an absent function counts as
        /// one); number chosen past the others.</summary>
        System = 34,
        // The plot, islet and cadastral plot screens' names: a field or button usable (Editable, Creatable, Activable,
        // Allowed, Enabled_Request, True, WRITE, input), shown read only (Enabled_Read_Only, READ); Null is None.
        Editable = Write,
        Creatable = Write,
        Activable = Write,
        Allowed = Write,
        Enabled_Request = Write,
        True = Write,
        WRITE = Write,
        input = Write,
        Enabled_Read_Only = Read,
        READ = Read,
        // The List, Third, Analysis, Equipment, Right and Harvest screens' names: a field or button usable (LocalWrite,
        // Acces, Access, AllowAction, READ_WRITE, AddRead, Basic, CreateUpdateDelete, CreationAccess, WriteEnabled,
        // ViewAndChange, Local: the referential written locally; ManageWithoutOverrideRestriction: a password field
        // still empty, edited freely), shown read only (NoWrite, Lecture, DisabledWrite, Exist, GRANTED_READONLY,
        // ReadEnabled, ReadOnlyRight, ViewAccess), not given (No, LockedAndHiden, UnAuthorized, NotConcerned: a function
        // the user is not concerned by).
        LocalWrite = Write,
        Acces = Write,
        Access = Write,
        AllowAction = Write,
        READ_WRITE = Write,
        AddRead = Write,
        Basic = Write,
        CreateUpdateDelete = Write,
        CreationAccess = Write,
        WriteEnabled = Write,
        ViewAndChange = Write,
        Local = Write,
        ManageWithoutOverrideRestriction = Write,
        NoWrite = Read,
        Lecture = Read,
        DisabledWrite = Read,
        Exist = Read,
        GRANTED_READONLY = Read,
        ReadEnabled = Read,
        ReadOnlyRight = Read,
        ViewAccess = Read,
        No = None,
        LockedAndHiden = None,
        UnAuthorized = None,
        NotConcerned = None
    }
}
