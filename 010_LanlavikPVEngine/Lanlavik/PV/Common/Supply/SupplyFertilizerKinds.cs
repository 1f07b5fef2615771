namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Kind of a fertilizer supply; its data value is the FertilizerType list id the queries take
    /// (DataAccessDalService.GetSupplyFertilizerKindId). The ids are not in the first commit: the numbers are chosen here.
    /// </summary>
    public enum SupplyFertilizerKinds
    {
        Undefined = 0,
        Min = 1,
        Organic = 2,
        C = 3,
        M = 4
    }
}
