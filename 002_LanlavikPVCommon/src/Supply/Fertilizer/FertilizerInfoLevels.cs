namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Parts of a fertilizer read besides its row.</summary>
    [System.Flags] public enum FertilizerInfoLevels
    {
        None = 0,
        SupplyDescription = 1,
        ToxicityDescription = 2,
        RiskAndSafetyPhrasesDescription = 4,
        Components = 8,
        FarmGroupId = 16,
        Light = 32,
        Additional = 64,
        Characteristics = 128,
        TrackingDocumentAccountingData = 256,
        Cost = 512,
        ComponentsLight = 1024
    }
}
