namespace Lanlavik.PV.Common.Diagnosis
{
    /// <summary>The diagnosis of one specification of a plot: its code, whether the service knows it, and the page of
    /// the diagnosis (null when none was made).</summary>
    public class SpecificationDiagnosisManagerResultUrl
    {
        public string SpecificationCode { get; set; }

        public bool IsSpecificationCodeKnown { get; set; }

        public string Url { get; set; }
    }
}
