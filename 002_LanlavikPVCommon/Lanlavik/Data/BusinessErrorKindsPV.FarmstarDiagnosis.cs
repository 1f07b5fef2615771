namespace Lanlavik.Data
{
    public static partial class BusinessErrorKindsPV
    {
        /// <summary>Findings of the Farmstar diagnosis (part 010, Diagnosis/OAD).</summary>
        public static class FarmstarDiagnosis
        {
            public const int FertiPlotDataError = 37101;
        }
    }
}
