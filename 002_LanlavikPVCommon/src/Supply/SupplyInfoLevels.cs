namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Parts of a supply read besides its row.</summary>
    [System.Flags] public enum SupplyInfoLevels
    {
        None = 0,
        Description = 1,
        Toxicity = 2,
        RiskPhrase = 4,
        SafetyPhrase = 8,
        Base = 16,
        // The names the supply DALs give the blocks; the numbers past Base are chosen here.
        Descriptions = Description,
        SupplyDescription = Description,
        InfoMainEntity = Base,
        Nothing = None,
        RiskPhrases = RiskPhrase,
        RiskPhrasesDescription = RiskPhrase,
        SafetyPhrases = SafetyPhrase,
        SafetyPhrasesDescription = SafetyPhrase,
        RiskAndSafetyPhrases = RiskPhrase | SafetyPhrase,
        RiskAndSafetyPhrasesDescription = RiskPhrase | SafetyPhrase,
        Safenesses = Toxicity,
        ToxicityDescription = Toxicity,
        MinMax = 32,
        Permissions = 64,
        ReferentialComplement = 128,
        RgiGroup = 256,
        SupplyQuotation = 512,
        Unit = 1024
    }
}
