using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// The kind flags set on a function (FunctionPV.RightKind). The low bits are those of RightKind
    /// (Consultation, AddFromReferential...), the others tell where the function comes from.
    /// A RightKinds value (a parameter naming the kind of rights a call works on) carries one RightKind.
    /// </summary>
    public readonly struct RightKinds
    {
        public RightKinds(RightKind value)
        {
            Value = value;
        }

        public RightKind Value { get; }

        public static implicit operator RightKind(RightKinds rightKinds) => rightKinds.Value;

        public static implicit operator RightKinds(RightKind rightKind) => new RightKinds(rightKind);

        /// <summary>A kind as stored (RightsKindId).</summary>
        public static explicit operator RightKinds(int rightsKindId) => new RightKinds((RightKind)rightsKindId);

        /// <summary>A kind as a number (the rights view tests its flags on the numbers).</summary>
        public static explicit operator int(RightKinds rightKinds) => (int)rightKinds.Value;

        public const RightKind Display = RightKind.Consultation;
        /// <summary>Seeing a function (the initialisation gives the roles the visibility of the functions): its consultation.</summary>
        public const RightKind Visibility = RightKind.Consultation;
        public const RightKind identity = RightKind.Consultation;
        public const RightKind Write = RightKind.Consultation | RightKind.Creation;
        public const RightKind Edition = RightKind.Consultation | RightKind.Creation | (RightKind)(1 << 8);
        public const RightKind DETAIL = RightKind.Consultation | (RightKind)(1 << 9);

        public const RightKind Countersigning = (RightKind)(1 << 10);
        public const RightKind SecondaryCountersigning = (RightKind)(1 << 11);
        public const RightKind QuaternaryCountersigning = (RightKind)(1 << 12);
        public const RightKind QuintaryCountersigning = (RightKind)(1 << 13);

        public const RightKind Internet = (RightKind)(1 << 14);
        public const RightKind ParameterApplicationSecurity = (RightKind)(1 << 15);
        public const RightKind With = (RightKind)(1 << 16);
        public const RightKind Computed = (RightKind)(1 << 17);
        public const RightKind ComputeRightNative = (RightKind)(1 << 18);
        public const RightKind Function = (RightKind)(1 << 19);
        public const RightKind Functional = (RightKind)(1 << 20);
        public const RightKind Printing = (RightKind)(1 << 21);
        public const RightKind ActionOnPrinting = (RightKind)(1 << 22);
        public const RightKind Headings = (RightKind)(1 << 23);

        // Kinds of the child rows of a right: access levels, headings of the user guide process and context values.
        public const RightKind AddFromReferential = RightKind.AddFromReferential;
        public const RightKind ReadOnlyAccess = RightKind.ReadOnlyAccess;
        public const RightKind ReadWriteAccess = RightKind.ReadWriteAccess;
        public const RightKind ManageAccess = RightKind.ManageAccess;
        public const RightKind Aggregation = (RightKind)(1 << 28);
        public const RightKind HeadingUserGuideProcess = (RightKind)(1 << 29);
        public const RightKind ContextValue = (RightKind)(1 << 30);

        /// <summary>Every kind: no filter on the kind of the rights loaded.</summary>
        public const RightKind AllRights = (RightKind)~0;
        public const RightKind All = AllRights;

        /// <summary>The rights that are parents of others in the rights graph (granted as a whole).</summary>
        public const RightKind ParentRight = (RightKind)(1 << 31);

        /// <summary>The variable rights under a right: its context values.</summary>
        public const RightKind Variable = ContextValue;

        // The levels of the entities the right kind lookup offers kinds of right for.
        public const RightKind MasterDealer = RightKind.MasterDealer;
        public const RightKind Dealer = RightKind.Dealer;
        public const RightKind PVSUser = RightKind.PVSUser;
        public const RightKind EngraftAdminUser = RightKind.EngraftAdminUser;
        public const RightKind Partner = RightKind.Partner;
        public const RightKind PartnerManager = RightKind.PartnerManager;
        public const RightKind Technician = RightKind.Technician;
        public const RightKind Worker = RightKind.Worker;

        // The kinds of the rights on a concept (access, deletion, edition), whose role values the rights view lets edit.
        // The struct holds no free bit: they share bits 12 to 15 with the countersigning, Internet and application security
        // kinds (a right of those kinds shows its role values editable in the rights view).
        public const RightKind Concept = (RightKind)(1 << 12);
        public const RightKind ConceptAccess = (RightKind)(1 << 13);
        public const RightKind ConceptDelete = (RightKind)(1 << 14);
        public const RightKind ConceptEdit = (RightKind)(1 << 15);
    }
}
