using Lanlavik.Data;

namespace Lanlavik.PV.Common.Weather
{
    /// <summary>A weather kind with its label and the resource of its image.</summary>
    public class LookupWeatherKind
    {
        [Key]
        public int Id { get; set; }

        public string Name { get; set; }

        public string ResourceId { get; set; }
    }
}
