/*
 * Numeric codes of the PAC declaration findings, 38001 to 38007, covering errors and warnings on
 * plot and islet data and geometry. Plot geometry has only an error code, while islet geometry has
 * both an error and a warning.
 */
namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Findings of the PAC declaration diagnoses (part 010, Diagnosis/PAC).</summary>
        public static class PACDiagnosis
        {
            public const int PlotDataError = 38001;

            public const int PlotDataWarning = 38002;

            public const int PlotGeometryError = 38003;

            public const int IsletDataError = 38004;

            public const int IsletDataWarning = 38005;

            public const int IsletGeometryError = 38006;

            public const int IsletGeometryWarning = 38007;
        }
    }
}
