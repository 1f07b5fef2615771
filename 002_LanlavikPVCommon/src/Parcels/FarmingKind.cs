namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>Kind of farming of a farm (PV_System.FarmingKind); the number is the id of the row.</summary>
    public enum FarmingKind
    {
        Unspecified = 0
    }
}
