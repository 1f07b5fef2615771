/*
 * Groups the numeric codes of fertilizing-diagnosis warnings in the 36000 range, one code per
 * check. The other diagnosis groups use their own thousands (34000, 35000, 37000, 38000).
 */
namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Warnings of the fertilizing diagnoses (part 010, Diagnosis/Fertilizing).</summary>
        public static class FertiDiagnosis
        {
            /// <summary>
            /// Codes run consecutively from 36001 to 36009.
            /// </summary>
            public const int IntakeDoseWarning = 36001;

            public const int IntakeDoseWarningWithCorrectedDose = 36002;

            public const int FertiCeilingWarning = 36003;

            public const int EfficiencyCoefficientWarning = 36004;

            public const int SpreadingDaysWarning = 36005;

            public const int CatchCropIntakesDateWarning = 36006;

            public const int HarvestingDateWarning = 36007;

            public const int SowingDateWarning = 36008;

            public const int CropWarning = 36009;
        }
    }
}
