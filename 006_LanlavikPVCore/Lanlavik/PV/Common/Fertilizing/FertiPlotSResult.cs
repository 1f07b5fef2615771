/*
 * Holds the S figures of one fertilizing plot on top of FertiPlotResult, all nullable. These are
 * requirement, postponement, theoretical and total dose, and EMC values by soil-content band.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the S element on a fertilizing plot.</summary>
    public class FertiPlotSResult : FertiPlotResult
    {

        public decimal? CropRequirement { get; set; }

        public decimal? PreviousPostponement { get; set; }

        public decimal? TheoricDoseBeforeIntake { get; set; }

        public decimal? TotalDose { get; set; }

        /// <summary>
        /// These bands carry the same names as those in FertiPlotKResult but are separate
        /// properties with no shared type.
        /// </summary>
        public decimal? LessThanReinfTreshContentEMC { get; set; }

        public decimal? BetwReinfAndImpassMinus10EMC { get; set; }

        public decimal? BetwImpassMinus10AndImpassEMC { get; set; }

        public decimal? BetwImpassAndImpassAnd10EMC { get; set; }

        public decimal? BetwImpassAnd10And2xImpassEMC { get; set; }

        public decimal? Betw2xImpassAnd3xImpassEMC { get; set; }

        public decimal? GreaterMaxSoilContentEMC { get; set; }

        public decimal? Greater3xImpassEMC { get; set; }

        public decimal? NullEMC { get; set; }
    }
}
