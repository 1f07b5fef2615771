using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>A fertilizer application method of the Spanish field notebook.</summary>
    public class LookupFertilizerApplicationMethod
    {
        [Key]
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
