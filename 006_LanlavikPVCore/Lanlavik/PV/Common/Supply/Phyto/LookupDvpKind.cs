namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>Lookup of a drift-reducing class: the distance it allows.</summary>
    public class LookupDvpKind
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public decimal Distance { get; set; }
    }
}
