using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action.Cuaderno
{
    /// <summary>A phenological stage of the Spanish field notebook.</summary>
    public class LookupPhenologicalStage
    {
        [Key]
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
