/*
 * Holds the MG figures of one fertilizing plot beyond FertiPlotResult. Every figure is nullable,
 * so one that was never filled stays null.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the MG element on a fertilizing plot.</summary>
    public class FertiPlotMGResult : FertiPlotResult
    {

        public decimal? CropMajorFertiContent { get; set; }

        public decimal? CropRequirement { get; set; }

        public decimal? EMC { get; set; }

        public decimal? MainOffset { get; set; }

        public decimal? MaxTotalDose { get; set; }

        public decimal? MinTotalDose { get; set; }

        public decimal? PreviousPostponement { get; set; }

        public decimal? PreviousResiduesOffset { get; set; }

        /// <summary>
        /// Reinforcement and skip thresholds come in numbered pairs, 1 and 2, stored as separate
        /// properties rather than as the bands used by the K and S results.
        /// </summary>
        public decimal? ReinforcementTreshContentReq1 { get; set; }

        public decimal? ReinforcementTreshContentReq2 { get; set; }

        public decimal? SkipThresholdRequirement1 { get; set; }

        public decimal? SkipThresholdRequirement2 { get; set; }

        public decimal? TheoricDoseBeforeIntake { get; set; }

        public decimal? TotalDose { get; set; }
    }
}
