namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>
    /// How farms are deleted: as a user deletes them, with the data of their concepts, their supplies only, as the
    /// synchronisation deletes them, by their ids only, when a farm closes, or without checking what refers to them. The
    /// first commit names the kinds and gives no numbers: they are chosen.
    /// </summary>
    public enum FarmDeleteKind
    {
        Standard = 0,
        WithConcepts = 1,
        SuppliesDelete = 2,
        Sync = 3,
        SupId = 4,
        ClosureFarm = 5,
        WithoutReference = 6
    }
}
