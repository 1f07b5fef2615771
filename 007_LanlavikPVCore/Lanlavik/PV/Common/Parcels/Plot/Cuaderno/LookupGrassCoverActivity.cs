using Lanlavik.Data;

namespace Lanlavik.PV.Common.Parcels.Plot.Cuaderno
{
    /// <summary>A grass-cover activity of a planted grape (Spanish field notebook).</summary>
    public class LookupGrassCoverActivity
    {
        [Key]
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
