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
        Base = 16
    }
}
