namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>What a threshold is set on.</summary>
    public class ThresholdParameters
    {
        public int ThresholdConceptId { get; set; }
    }
}
