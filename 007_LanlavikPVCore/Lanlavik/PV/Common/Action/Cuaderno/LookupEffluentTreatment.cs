using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>An effluent treatment of the Spanish field notebook.</summary>
    public class LookupEffluentTreatment
    {
        [Key]
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
