namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>What a use of a phyto product is against: a target of the lists.</summary>
    public enum PhytoUseTargetKinds
    {
        Target = 1,
        Global = 2,
        Default = 3,
        AllTargets = 4,
        // The target kinds the phyto use loads name; numbers chosen.
        None = 0,
        NonSpecified = 5,
        ExceptionalUse = 6,
        Target_50WP = 7,
        /// <summary>The weeds, the kind of the import's default target; number chosen.</summary>
        Weed = 8,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Bystander = 9,
        NationalTarget = 10,
        PNU = 11,
        UserCode = 12
    }
}
