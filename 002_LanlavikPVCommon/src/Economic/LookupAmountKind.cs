namespace Lanlavik.PV.Common.Economic
{
    /// <summary>A kind of amount as a lookup list shows it.</summary>
    public class LookupAmountKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
