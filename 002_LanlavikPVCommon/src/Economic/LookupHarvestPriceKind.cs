namespace Lanlavik.PV.Common.Economic
{
    /// <summary>A kind of harvest price as a lookup list shows it.</summary>
    public class LookupHarvestPriceKind
    {
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
