namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>An interval of a numeric legend (PV.NumericLegendInterval) and the aspect of the values in it; a missing bound leaves it open.</summary>
    public class NumericLegendInterval
    {
        public Aspect Aspect { get; set; }

        public decimal? Min { get; set; }

        public decimal? Max { get; set; }
    }
}
