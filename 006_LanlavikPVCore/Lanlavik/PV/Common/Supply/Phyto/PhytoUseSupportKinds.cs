namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>What a use of a phyto product applies to: a crop support of the lookups, or another support.</summary>
    public enum PhytoUseSupportKinds
    {
        LookupPhytoUseSupportCrop = 1,
        LookupPhytoUseSupportOther = 2,
        Crop = LookupPhytoUseSupportCrop,
        Global = 3,
        Plant = LookupPhytoUseSupportCrop,
        SupportProductDefaultDose = 4,
        Treatment = 5,
        Generic = 6,
        AnyCrops = 7,
        AllCrops = 8,
        Undefined = 9,
        NonSpecified = Undefined,
        /// <summary>A use with no support (the generated actions' supplies); number chosen.</summary>
        NoSupport = 10,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Other = 11
    }
}
