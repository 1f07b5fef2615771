namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Result of the P element on a fertilizing plot, with what the P2O5 advice rests on: the crop's requirement
    /// (1 undemanding, 2 moderately, 3 very demanding), the years without P2O5 intake, and the band of the soil's
    /// exchangeable content (EMC) against the reinforcement and impasse thresholds (the one band set).
    /// </summary>
    public class FertiPlotPResult : FertiPlotResult
    {
        public decimal? CropRequirement { get; set; }

        public decimal? YearsWithoutP2O5Intake { get; set; }

        public decimal? LessThanReinfTreshContentEMC { get; set; }

        public decimal? BetwReinfAndImpassMinus10EMC { get; set; }

        public decimal? BetwImpassMinus10AndImpassEMC { get; set; }

        public decimal? BetwImpassAndImpassAnd10EMC { get; set; }

        public decimal? BetwImpassAnd10And2xImpassEMC { get; set; }

        public decimal? Betw2xImpassAnd3xImpassEMC { get; set; }

        public decimal? GreaterMaxSoilContentEMC { get; set; }

        public decimal? Greater3xImpassEMC { get; set; }

        public decimal? NullEMC { get; set; }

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

        public decimal? IrrigationIntakes { get; set; }
    }
}
