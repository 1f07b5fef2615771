namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>What a threshold is set on.</summary>
    public class ThresholdParameters
    {
        public int ThresholdConceptId { get; set; }

        /// <summary>The configuration type (deployment) the threshold is set for.</summary>
        public int ConfigurationTypeId { get; set; }
    }
}
