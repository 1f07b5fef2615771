namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Whether an operation shows the quantities of its fertilizers (IsFertilizerQuantityVisible): the 0/1 flag of the operation the operation view sets.</summary>
    public enum EnumIsFertilizerQuantityVisible : short
    {
        Inactive = 0,
        Active = 1
    }
}
