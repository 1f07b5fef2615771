namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Whether an operation shows the thousand-grain weight and density of its seeds (DisplayPMG): the 0/1 flag of the operation the operation view sets.</summary>
    public enum EnumDisplayPMG : short
    {
        Inactive = 0,
        Active = 1
    }
}
