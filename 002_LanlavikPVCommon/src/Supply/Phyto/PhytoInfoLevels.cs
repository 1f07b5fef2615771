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
        History = 512,
        // The names the phyto DALs give the blocks; the numbers past History are chosen here.
        General = Description,
        PhytoDescription = Description,
        Composition = Compositions,
        PhytoComposition = Compositions,
        PhytoUse = Uses,
        Supplies = Supply,
        Safenesses = Toxicity,
        PhytoPhrases = RiskPhrase | SafetyPhrase,
        RiskAndSafetyPhrases = RiskPhrase | SafetyPhrase,
        Common = 1024,
        DosageUnit = 2048,
        Permissions = 4096,
        Quotations = 8192,
        ReferentialComplement = 16384,
        RgiGroups = 32768,
        SyncPhytoReto = 65536,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Article = 131072,
        Default = 262144,
        EPhy = 524288,
        Label = 1048576,
        Codes = 2097152,
        PhytoUsages = 4194304,
        PhytoWarnings = 8388608,
        SupplyDescription = 16777216,
        /// <summary>The load tests' name of the phyto list's load: the descriptions the list shows.</summary>
        PhytoList = Description
    }
}
