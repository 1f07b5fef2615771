namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>Parts of an average livestock read besides its row.</summary>
    [System.Flags] public enum AverageLivestockInfoLevel
    {
        None = 0,
        CommonRefs = 1,
        Fertilizers = 2,
        FortnightMeadowPresences = 4,
        Distribution = 8,
        Quantity = 16,
        /// <summary>The import's name of the livestock's basic information: its common references.</summary>
        BasicInfo = CommonRefs,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Complete = 32,
        Details = 64,
        ElementOffline = 128,
        Full = 256
    }
}
