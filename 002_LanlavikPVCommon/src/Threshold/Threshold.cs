namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>A threshold: the maximum value allowed for a concept.</summary>
    public class Threshold
    {
        public System.Guid Id { get; set; }

        public ThresholdParameters ThresholdParameters { get; set; } = new ThresholdParameters();

        public int Value { get; set; }

        /// <summary>How many blocks of Value rows may be loaded (the limit is Value times BlockValue).</summary>
        public int BlockValue { get; set; }
    }
}
