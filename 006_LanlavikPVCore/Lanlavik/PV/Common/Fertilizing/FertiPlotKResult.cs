/*
 * Holds the K figures of one fertilizing plot on top of FertiPlotResult. These are contents,
 * offsets, requirement, the minimum, maximum and total dose, and one EMC value per soil-content
 * band. All are nullable, so a figure that was never filled stays null.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the K element on a fertilizing plot.</summary>
    public class FertiPlotKResult : FertiPlotResult
    {

        public decimal? CropMajorFertiContent { get; set; }

        public decimal? EMC { get; set; }

        public decimal? PreviousResiduesOffset { get; set; }

        public decimal? MinTotalDose { get; set; }

        public decimal? MaxTotalDose { get; set; }

        public decimal? TotalDose { get; set; }

        public decimal? PreviousPostponement { get; set; }

        public bool? IsCropNeedsKindFixed { get; set; }

        public decimal? CropSkipThresoldContent { get; set; }

        public decimal? ReinforcementTreshContent { get; set; }

        public decimal? MainOffset { get; set; }

        public decimal? CropRequirement { get; set; }

        public decimal? YearsWithoutK2OIntake { get; set; }

        /// <summary>
        /// The ...EMC members hold one value per soil-content band, named for their bounds from
        /// LessThanReinfTresh... up to Greater3xImpass..., plus NullEMC. They are stored
        /// independently of EMC itself.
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
