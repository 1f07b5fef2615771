namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>A threshold: the maximum value allowed for a concept.</summary>
    public class Threshold
    {
        public ThresholdParameters ThresholdParameters { get; set; } = new ThresholdParameters();

        public int Value { get; set; }
    }
}
