/*
 * Groups five sets of crop economics for the plot synthesis. No property has an initialiser, so
 * each one holds its type's default until the code that builds the synthesis assigns it.
 */
namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The economics of the crops of the plot synthesis.</summary>
    public class CropEconomic
    {
        public CropEconomicItemCollection CropEconomicItems { get; set; }

        public CropEconomicItemCollection CropCostBalancings { get; set; }

        public CropYieldEvolutionCollection CropYieldEvolutions { get; set; }

        public CropTFIBase CropTFIs { get; set; }

        public EconomicItemSumCollection EconomicItemSums { get; set; }
    }
}
