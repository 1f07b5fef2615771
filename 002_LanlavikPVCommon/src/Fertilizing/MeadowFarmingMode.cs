using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// One farming mode of a meadow plot (grazing, mowing, hay...): the use coefficient it is applied with and its share
    /// of the objective yield, as a rate (%) and as a yield. A plot has up to three, addressed by their order.
    /// </summary>
    public class MeadowFarmingMode
    {
        public Guid MeadowFarmingModeId { get; set; }

        /// <summary>The farming mode's use coefficient (a FertiListData of kind MeadowFarmingModeAppCoeffUse).</summary>
        public Guid? MeadowFarmingModeAppCoeffUseId { get; set; }

        /// <summary>Share of the plot's objective yield taken by this mode, in %.</summary>
        public decimal? MeadowFarmingModeYieldRate { get; set; }

        /// <summary>Yield taken by this mode.</summary>
        public decimal? MeadowFarmingModeYield { get; set; }

        /// <summary>Livestock units and days of presence of the grazing mode.</summary>
        public decimal? LivestockUnit { get; set; }

        public decimal? MeadowDaysFarmingMode { get; set; }
    }
}
