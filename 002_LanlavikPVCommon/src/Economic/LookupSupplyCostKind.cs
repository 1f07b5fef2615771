namespace Lanlavik.PV.Common.Economic
{
    /// <summary>A kind of supply cost as a lookup list shows it.</summary>
    public class LookupSupplyCostKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
