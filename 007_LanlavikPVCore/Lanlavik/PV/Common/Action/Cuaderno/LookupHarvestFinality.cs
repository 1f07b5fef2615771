using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>A harvest finality of the Spanish field notebook.</summary>
    public class LookupHarvestFinality
    {
        [Key]
        public short Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
