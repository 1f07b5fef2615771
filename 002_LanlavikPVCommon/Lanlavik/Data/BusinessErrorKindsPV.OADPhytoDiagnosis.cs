/*
 * Numeric codes of the decision-tool diagnosis findings, 37001 to 37004: farm-data and plot-data
 * errors, plot-data warnings and other warnings.
 */
namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Findings of the decision-tool (OAD) diagnoses (part 010, Diagnosis/OAD).</summary>
        public static class OADPhytoDiagnosis
        {
            public const int FarmDataError = 37001;

            public const int PlotDataError = 37002;

            public const int PlotDataWarning = 37003;

            public const int OtherWarning = 37004;
        }
    }
}
