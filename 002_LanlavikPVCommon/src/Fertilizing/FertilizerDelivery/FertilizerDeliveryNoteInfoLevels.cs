namespace Lanlavik.PV.Common.Fertilizing.FertilizerDelivery
{
    /// <summary>Parts of a fertilizer delivery note read besides its row.</summary>
    [System.Flags] public enum FertilizerDeliveryNoteInfoLevels
    {
        None = 0,
        Light = 1,
        IncludeSpreadings = 2,
        WithUpdatedOnlyCoreLinkedData = 4,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Label_User_Supplier_Diffusion = 8
    }
}
