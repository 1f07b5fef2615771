namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Whether an operation shows the drench volume of its actions (DisplayDrenchVolume): the 0/1 flag of the operation the operation view sets.</summary>
    public enum EnumDisplayDrenchVolume : short
    {
        Inactive = 0,
        Active = 1
    }
}
