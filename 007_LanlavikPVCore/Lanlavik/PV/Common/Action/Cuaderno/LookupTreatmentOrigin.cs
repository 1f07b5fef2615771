using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>A treatment origin of the Spanish field notebook.</summary>
    public class LookupTreatmentOrigin
    {
        [Key]
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
