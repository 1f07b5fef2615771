namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Category of a crop-protection advice tool (PV_System.OADPhytoKind.OADPhytoCategoryId).</summary>
    public enum OADPhytoCategory
    {
        None = 0,
        Mileos,
        OADPhyto,
        OADPrevilis,
        Phyto,
        Unknown,
        // The grouped plot input's names (008 src/Parcels): numbers past the last.
        notprescribed = 6
    }
}
