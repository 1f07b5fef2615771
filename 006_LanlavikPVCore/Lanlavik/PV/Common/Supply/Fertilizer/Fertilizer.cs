using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>A fertilizer: a supply with its component sets (per harvest year), its risk, toxicity and field-notebook data.</summary>
    public class Fertilizer : Supply
    {
        public FertilizerDescription Description { get; set; } = new FertilizerDescription();

        public List<FertilizerComponentDataSet> ComponentDataSets { get; set; } = new List<FertilizerComponentDataSet>();

        public RiskAndSafetyPhrasesDescription RiskAndSafetyPhrasesDescription { get; set; }

        public ToxicityDescription ToxicityDescription { get; set; }

        public FertilizerCuadernoInfo CuadernoInfo { get; set; } = new FertilizerCuadernoInfo();
    }
}
