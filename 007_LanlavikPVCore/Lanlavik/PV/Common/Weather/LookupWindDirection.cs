using Lanlavik.Data;

namespace Lanlavik.PV.Common.Weather
{
    /// <summary>A wind direction: its label, the bounds of its range and the resource of its image.</summary>
    public class LookupWindDirection
    {
        [Key]
        public int Id { get; set; }

        public decimal MinValue { get; set; }

        public decimal MaxValue { get; set; }

        public string Name { get; set; }

        public string ResourceId { get; set; }
    }
}
