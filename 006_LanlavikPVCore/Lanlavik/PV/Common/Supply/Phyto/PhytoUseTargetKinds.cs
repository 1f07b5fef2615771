namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>What a use of a phyto product is against: a target of the lists.</summary>
    public enum PhytoUseTargetKinds
    {
        Target = 1,
        Global = 2,
        Default = 3,
        AllTargets = 4
    }
}
