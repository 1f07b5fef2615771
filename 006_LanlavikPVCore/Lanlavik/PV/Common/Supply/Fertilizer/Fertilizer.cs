using System;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>A fertilizer of the farm's lists: the supply and its component data sets.</summary>
    public class Fertilizer : Supply
    {
        public FertilizerDescription Description { get; set; } = new FertilizerDescription();

        public ToxicityDescription ToxicityDescription { get; set; }

        public FertilizerComponentDataSetCollection ComponentDataSets { get; set; } = new FertilizerComponentDataSetCollection();

        /// <summary>Id of the fertilizer in the recognition referential; null when it is not recognized.</summary>
        public Guid? RecognitionId { get; set; }
    }
}
