namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Where the uses of a phyto are read from.</summary>
    public enum PhytoUseSource
    {
        PhytoUse = 0,
        Public = 1,
        National = 2,
        FromPhyto = 3,
        Synchronization = 4,
        Crop = 5,
        Global = 6,
        FromTarget = 7,
        FromSupply = 8,
        FromPhytoUse = 9,
        FromCrop = 10,
        // The sources the phyto use loads name: the referential's crops, phytos and targets, and the user's; numbers chosen.
        Phyto = FromPhyto,
        Target = 11,
        UserCrops = 12,
        UserSupplies = 13,
        UserTargets = 14,
        /// <summary>The uses an import brings from outside; number chosen.</summary>
        External = 15
    }
}
