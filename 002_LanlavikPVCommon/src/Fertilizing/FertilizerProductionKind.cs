namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>How a herd's farm fertilizer is produced (its fertilizer production kind id; Undefined: none given).</summary>
    public enum FertilizerProductionKind
    {
        Undefined = 0,
        Solid01 = 1,
        Solid02 = 2
    }
}
