namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Whether an operation shows its harvests (IsHarvestVisible): the 0/1 flag of the operation the operation view sets.</summary>
    public enum EnumIsHarvestVisible : short
    {
        Inactive = 0,
        Active = 1
    }
}
