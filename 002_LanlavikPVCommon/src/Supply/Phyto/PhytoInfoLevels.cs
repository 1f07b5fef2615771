namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Parts of a phyto read besides its row.</summary>
    [System.Flags] public enum PhytoInfoLevels
    {
        None = 0,
        Description = 1,
        Uses = 2,
        Compositions = 4,
        Toxicity = 8,
        RiskPhrase = 16,
        SafetyPhrase = 32,
        Supply = 64,
        All = Description | Uses | Compositions | Toxicity | RiskPhrase | SafetyPhrase | Supply,
        Names = 128,
        Specific = 256,
        History = 512
    }
}
