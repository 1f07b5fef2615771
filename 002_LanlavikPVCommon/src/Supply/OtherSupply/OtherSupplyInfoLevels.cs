namespace Lanlavik.PV.Common.Supply.OtherSupply
{
    /// <summary>Parts of an other supply read besides its row.</summary>
    [System.Flags] public enum OtherSupplyInfoLevels
    {
        None = 0,
        Information = 1,
        Toxicity = 2,
        RiskPhrases = 4,
        SafetyPhrases = 8,
        SupplyDescription = 16,
        Specific = 32,
        History = 64,
        HistoryView = 128,
        Description = Information,
        Nothing = None,
        FarmGroup = 256,
        /// <summary>The import's check of an other supply: its own description and name (no farm group check).</summary>
        SupplyDescription_Own_Name = SupplyDescription,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        All = 512,
        Id = 1024,
        Identity = 2048,
        OtherSupplyKind = 4096,
        RiskAndSafety = 8192,
        RiskAndSafetyPhrasesDescriptionOfRisk = 16384,
        RiskAndSafetyPhrasesDescriptionOfSafety = 32768,
        Supply = 65536,
        ToxicityDescription = 131072
    }
}
