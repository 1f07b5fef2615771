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
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Description_Supplier = 512
    }
}
