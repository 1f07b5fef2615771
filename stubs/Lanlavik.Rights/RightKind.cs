// Stand-in for the maker's framework enum Lanlavik.Rights.RightKind.
using System;

namespace Lanlavik.Rights
{
    /// <summary>
    /// Kinds of right: the checks asked through FunctionManagerHelper.HasRight (NoRight, Consultation,
    /// LogicalDeletion, AddFromReferential, Creation, All) and the kind flags a function carries
    /// (see RightKinds). The names the code uses for the same checks are aliases of them.
    /// </summary>
    [Flags]
    public enum RightKind
    {
        NoRight = 0,
        Consultation = 1,
        LogicalDeletion = 2,
        AddFromReferential = 4,
        Creation = 8,
        Unknown = 16,
        /// <summary>Kind flag of the functions whose right is read reversed (see GetReverseFunctionRightType).</summary>
        Reversal = 32,
        All = Consultation | LogicalDeletion | AddFromReferential | Creation,

        /// <summary>No right (a role's right value that grants nothing).</summary>
        NONE = NoRight,

        // Aliases for "has the function at all" (read access is enough).
        Display = Consultation,
        VisualisationConsultation = Consultation,
        ReadOnly = Consultation,
        DETAIL = Consultation,
        SelectCOUNT = Consultation,
        Functional = Consultation,
        Iso19131 = Consultation,
        MenuDeskRight = Consultation,
        UserNativeRight = Consultation,
        identity = Consultation,
        Access = Consultation,
        Enable = Consultation,

        // Aliases for "may modify or delete".
        Suppression = LogicalDeletion,
        CreateUPDATE = LogicalDeletion,
        action = LogicalDeletion,
        Modification = LogicalDeletion,

        // Aliases for "may create" (DataEntry: entering data).
        DataEntry = Creation,
        Write = Creation,
        Edition = Creation,
        Management = Creation,
        CreateINSERT = Creation,

        // The map tool bars' names of the rights on the objects of others (the function's consultation, and its creation,
        // which includes updating).
        ConsultationOthers = Consultation,
        UpdateAndCreateOthers = Creation,
        Array = 256,
        Reverse = 64,

        // Levels of access a role holds on a right (RoleRight.RightValue / MaxValue), compared by order.
        NoAccess = NoRight,
        ReadOnlyAccess = 1 << 24,
        ReadAccess = 1 << 25,
        ReadWriteAccess = 1 << 26,
        ManageAccess = 1 << 27,
        /// <summary>Administering a function: every right on it.</summary>
        Administration = All,
        Read = Consultation,
        // A right granted or not as a whole (the parent rights of a role): granted is the lowest access, and a right with
        // no value is one not granted.
        Allowed = ReadOnlyAccess,
        Denied = NoAccess,
        Undefined = NoRight,
        Right_Create = 128,
        /// <summary>The spreading unit module's name of the creation right it checks on the sheet rights 170 and 171.</summary>
        Classic = Creation,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Invoicing = 268435456,
        // The map and plot screens' names: exporting, importing and allocating the objects of a function (the next free
        // bits), editing (modifying) them.
        Export = 512,
        Exporting = Export,
        Import = 1024,
        Allocate = 2048,
        Editing = Modification,
        /// <summary>The printing zone view's name of the right on the zone-change action (as <see cref="action"/>).</summary>
        Action = action,
        /// <summary>The rights screen's check box value of a role right: unchecked grants nothing, checked grants the right as a
        /// whole (see <see cref="Allowed"/>).</summary>
        None = NoRight,
        ClientExecute = Allowed,
        // The right kind lookup's kinds of right a role may be given, from the master dealer's down to the worker's, and the
        // levels of the entities it offers them for (the next free bits).
        MasterDealerRight = 1 << 12,
        DealerRight = 1 << 13,
        TechnicianRight = 1 << 14,
        WorkerRight = 1 << 15,
        MasterDealer = 1 << 16,
        Dealer = 1 << 17,
        PVSUser = 1 << 18,
        EngraftAdminUser = 1 << 19,
        Partner = 1 << 20,
        PartnerManager = 1 << 21,
        Technician = 1 << 22,
        Worker = 1 << 23
    }
}
