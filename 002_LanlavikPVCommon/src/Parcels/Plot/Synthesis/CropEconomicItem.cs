using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>A crop of the plot synthesis: its surfaces, realized yield and economic totals over the harvest year.</summary>
    public class CropEconomicItem
    {
        public Guid CropId { get; set; }

        public string CropName { get; set; }

        public int CropColor { get; set; }

        public decimal CurrentHarvestYearMainSurface { get; set; }

        public decimal CurrentHarvestYearSecondarySurface { get; set; }

        /// <summary>The main and secondary surfaces together.</summary>
        public decimal CurrentHarvestYearQuantity { get; set; }

        /// <summary>The realized yield, weighted by surface over the crop's plots.</summary>
        public decimal CurrentHarvestYearRealizedYield { get; set; }

        public Guid HarvestUnitId { get; set; }

        public string HarvestUnitSymbol { get; set; }

        public decimal CurrentHarvestYearEconomicItemEquipment { get; set; }

        public decimal CurrentHarvestYearEconomicItemFarmLabor { get; set; }

        public decimal CurrentHarvestYearEconomicItemFertilizer { get; set; }

        public decimal CurrentHarvestYearEconomicItemFuelLubricant { get; set; }

        public decimal CurrentHarvestYearEconomicItemMargin { get; set; }

        public decimal CurrentHarvestYearEconomicItemOperation { get; set; }

        public decimal CurrentHarvestYearEconomicItemOtherCost { get; set; }

        public decimal CurrentHarvestYearEconomicItemOtherSupply { get; set; }

        public decimal CurrentHarvestYearEconomicItemPhyto { get; set; }

        public decimal CurrentHarvestYearEconomicItemSeedPlant { get; set; }

        /// <summary>The crop's margin the harvest year before, which the synthesis sums beside the current one.</summary>
        public decimal PreviousHarvestYearEconomicItemMargin { get; set; }

        /// <summary>The crop's main and secondary surfaces together the harvest year before (set by the synthesis screen).</summary>
        public decimal PreviousHarvestYearQuantity { get; set; }

        /// <summary>The crop's realized yield the harvest year before (set by the synthesis screen).</summary>
        public decimal PreviousHarvestYearRealizedYield { get; set; }
    }
}
