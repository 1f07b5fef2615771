using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>An organic fertilizer supplied on a fertilizing plot in the previous campaigns, with its doses per campaign.</summary>
    public class PreviousInputFertilizer
    {
        public Guid FertilizerId { get; set; }

        /// <summary>Id of the previous input line (PV.PreviousInputFertilizer).</summary>
        public Guid PreviousInputFertilizerId { get; set; }

        /// <summary>Doses of the fertilizer in the previous years (N-1 to N-5).</summary>
        public decimal? PreviousDose { get; set; }

        public decimal? PenultimateDose { get; set; }

        public decimal? AntePenultimateDose { get; set; }

        public decimal? Minus3Dose { get; set; }

        public decimal? Minus4Dose { get; set; }

        public decimal? Minus5Dose { get; set; }

        public short? PreviousDoseInjected { get; set; }

        public DateTime? PreviousIntakeDate { get; set; }

        public int? PreviousOrganicSupplyNumber { get; set; }

        public int? PenultimateOrganicSupplyNumber { get; set; }

        public int? AntePenultimateOrganicSupplyNumber { get; set; }

        public Guid? BRETOrganicIntakeFreqId { get; set; }

        public Guid? GBRETOrganicIntakeFreqId { get; set; }

        public int? GBRETGCOrganicIntakeFreq { get; set; }

        public Guid? NumberOfYearsOfOrgaIntakesId { get; set; }

        /// <summary>The order of the fertilizer among the previous inputs.</summary>
        public int FertilizerOrder { get; set; }
    }
}
