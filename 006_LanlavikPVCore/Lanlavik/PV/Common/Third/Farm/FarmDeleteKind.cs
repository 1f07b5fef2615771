namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>How farms are deleted: the standard delete, with their linked concepts, by a synchronisation, keeping the
    /// supplies (only the supplies are deleted otherwise), by id only (SupId: the linked data are left to the caller), when
    /// a farm closes, or without checking what refers to them. The first commit gives no numbers: they are chosen.</summary>
    public enum FarmDeleteKind
    {
        Standard = 0,
        WithConcepts = 1,
        Sync = 2,
        SuppliesDelete = 3,
        SupId = 4,
        ClosureFarm = 5,
        WithoutReference = 6
    }
}
