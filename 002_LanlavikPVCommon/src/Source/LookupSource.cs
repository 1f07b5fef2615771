namespace Lanlavik.PV.Common.Source
{
    /// <summary>A source of data (a tool or software the values come from) as lookup lists show it.</summary>
    public class LookupSource
    {
        public short Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public SourceKind Kind { get; set; }
    }
}
