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
        // The sources the phyto use loads name: the referential's crops, phytos and targets, and the user's; numbers chosen.
        Phyto = FromPhyto,
        Crop = 5,
        Target = 6,
        UserCrops = 7,
        UserSupplies = 8,
        UserTargets = 9
    }
}
