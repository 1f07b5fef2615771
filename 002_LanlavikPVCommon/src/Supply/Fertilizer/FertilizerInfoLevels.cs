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
        ComponentsLight = 1024,
        // The names the fertilizer DALs and services give the blocks; the numbers past ComponentsLight are chosen here.
        BasicInfo = SupplyDescription,
        FertilizerInfo = SupplyDescription,
        General = SupplyDescription,
        Supplies = SupplyDescription,
        FarmGroup = FarmGroupId,
        BurryingInfo = 2048,
        FertiFertilizerInfo = 4096,
        UnicityCheck = 8192,
        Create = 16384,
        Global = 32768,
        // The import's names: the description, the components' data sets and the ferti fertilizer are the blocks above;
        // the chemical referent of a prescription, the associated phosphorus types, the Farmstar codes, the source
        // and the translated name take the next bits.
        Description = SupplyDescription,
        ComponentDataSets = Components,
        FertiFertilizer = FertiFertilizerInfo,
        PrescriptionChemicalReferent = 65536,
        AssociatedPhosphorusTypes = 131072,
        FarmstarCodes = 262144,
        Source = 524288,
        TranslatedName = 1048576,
        AllFertilizerInfos = SupplyDescription | ToxicityDescription | RiskAndSafetyPhrasesDescription | Components | FarmGroupId | Additional | Characteristics | TrackingDocumentAccountingData | Cost,
        // The fertilizer screen's names: every block (All, AllStandardInfo, Full), the description (Default, Identification),
        // the toxicity, the risk and safety phrases, the components (ContentDescription) and the costs (GastosDescription,
        // the Spanish notebook's); the application description and the calibration data take the next bits.
        All = AllFertilizerInfos,
        AllStandardInfo = AllFertilizerInfos,
        ApplicationDescription = 2097152,
        BaseCalibrationInformationLevel = 4194304,
        ContentDescription = Components,
        Default = SupplyDescription,
        Full = AllFertilizerInfos,
        GastosDescription = Cost,
        Identification = SupplyDescription,
        RiskAndSafetyPhrases = RiskAndSafetyPhrasesDescription,
        Toxicity = ToxicityDescription
    }
}
