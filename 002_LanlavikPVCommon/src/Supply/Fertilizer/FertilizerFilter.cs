namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Filter of the fertilizers.</summary>
    public class FertilizerFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public FertilizerInfoLevels FertilizerInfoLevels { get; set; }

        public FertilizerFilterSettings FertilizerFilterSettings { get; set; }

        public SupplyDataKinds FertilizerDataKinds { get; set; }

        /// <summary>Only the fertilizers used in an action.</summary>
        public bool OnlyLoadUsed { get; set; }
    }
}
