/*
 * Holds the N figures of one fertilizing plot on top of FertiPlotResult. These are needs, soil
 * supplies, mineralisation, remains, intakes and crop effects, plus the theoretical dose before
 * intake. All figures are nullable decimals except NeedsKindCode, which is a string.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Result of the N element on a fertilizing plot.</summary>
    public class FertiPlotNResult : FertiPlotResult
    {
        /// <summary>
        /// IsInclusiveDoseModified is the one non-nullable member here, so it reads false until set
        /// while the others start null.
        /// </summary>
        public bool IsInclusiveDoseModified { get; set; }

        public decimal? AppCoeffUse { get; set; }

        public decimal? AutumnNIntakeAfterNBalanceStartContent { get; set; }

        public decimal? CropNeeds { get; set; }

        public decimal? FrostRivenPulseCropAssociated { get; set; }

        public decimal? HumusMineralisation { get; set; }

        public decimal? IrrigationIntakes { get; set; }

        public decimal? MeadowDestrEffect { get; set; }

        public decimal? MeadowInclusiveDoseBeforeIntake { get; set; }

        /// <summary>
        /// MeadowInclusiveDoseCoeff is stored beside MeadowInclusiveDoseBeforeIntake, and neither
        /// is computed from the other in this class.
        /// </summary>
        public decimal? MeadowInclusiveDoseCoeff { get; set; }

        public decimal? MeadowNExported { get; set; }

        public decimal? NBalanceStartNAbsorbed { get; set; }

        public decimal? NeedsCoeff { get; set; }

        public string NeedsKindCode { get; set; }

        public decimal? PastureIntake { get; set; }

        public decimal? PrevOrgMatterIntakeEffect { get; set; }

        public decimal? PreviousMineralisation { get; set; }

        public decimal? PulseCropEffect { get; set; }

        public decimal? RemainsAfterHarvest { get; set; }

        public decimal? RemainsAfterWinter { get; set; }

        public decimal? SoilSupplies { get; set; }

        public decimal? TheoricDoseBeforeIntake { get; set; }

        public decimal? UndersownCropEffectContent { get; set; }
    }
}
