namespace Lanlavik.PV.Common.RSH
{
    /// <summary>Errors of the diagnosis made before an RSH request (RshHelper.FixDiagnosisError).</summary>
    public static class RshDiagnosis
    {
        public const int RegionLocationError = 1;
        public const int CropError = 2;
        public const int DifferentCropsError = 3;
        public const int DifferentNFertiMethodsError = 4;
        public const int AdviceCloseError = 5;
    }
}
