namespace Lanlavik.PV.Common.RSH
{
    /// <summary>The status code the RSH answer carries (201 when the computation was made).</summary>
    public class CynebexQualityRshOutputCode
    {
        public int Code { get; set; }
    }
}
