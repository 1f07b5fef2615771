namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// How a farm effluent is produced (PV_System.FertilizerProductionKind; a null column is Undefined). The first
    /// commit names Undefined, Solid01 and Solid02 and gives no numbers: they are chosen.
    /// </summary>
    public enum FertilizerProductionKind
    {
        Undefined = 0,
        Solid01 = 1,
        Solid02 = 2
    }
}
