namespace Lanlavik.PV.Common.Source
{
    /// <summary>Filter of the sources: by kind (Unknown for every kind) and by code (none for every code).</summary>
    public class LookupSourceFilter
    {
        public SourceKind SourceKind { get; set; }

        public string Code { get; set; }
    }
}
