namespace Lanlavik.PV.Common.RSH
{
    /// <summary>A message of the RSH computation about a plot.</summary>
    public class CynebexQualityRshOutputPlotDetails
    {
        public string Message { get; set; }
    }
}
