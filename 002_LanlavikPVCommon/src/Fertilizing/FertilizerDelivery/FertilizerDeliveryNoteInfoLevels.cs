namespace Lanlavik.PV.Common.Fertilizing.FertilizerDelivery
{
    /// <summary>Parts of a fertilizer delivery note read besides its row.</summary>
    [System.Flags] public enum FertilizerDeliveryNoteInfoLevels
    {
        None = 0,
        Light = 1,
        IncludeSpreadings = 2,
        WithUpdatedOnlyCoreLinkedData = 4
    }
}
