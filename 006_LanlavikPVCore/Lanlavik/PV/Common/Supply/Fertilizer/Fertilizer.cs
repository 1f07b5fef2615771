using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>A fertilizer: a supply with its component sets (per harvest year), its risk, toxicity and field-notebook data.</summary>
    public class Fertilizer : Supply
    {
        public FertilizerDescription Description { get; set; } = new FertilizerDescription();

        public ToxicityDescription ToxicityDescription { get; set; }

        public FertilizerComponentDataSetCollection ComponentDataSets { get; set; } = new FertilizerComponentDataSetCollection();

        /// <summary>Id of the fertilizer in the recognition referential; null when it is not recognized.</summary>
        public Guid? RecognitionId { get; set; }

        public RiskAndSafetyPhrasesDescription RiskAndSafetyPhrasesDescription { get; set; }

        public FertilizerCuadernoInfo CuadernoInfo { get; set; } = new FertilizerCuadernoInfo();
    }
}
