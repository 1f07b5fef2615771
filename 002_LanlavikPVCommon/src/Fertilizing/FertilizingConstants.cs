namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Codes the ferti screen compares list data with: the meadow farming modes (FertiListData of kind
    /// MeadowFarmingMode) that are pastured, the pasture and the grazing. Each code is its own name, as the other meadow
    /// farming mode codes (<see cref="MeadowFarmingModeCode"/>).
    /// </summary>
    public static class FertilizingConstants
    {
        public const string PASTURE = "PASTURE";

        public const string PACAGE = "PACAGE";
    }
}
