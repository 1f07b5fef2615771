using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Source;

namespace Lanlavik.PV.Core
{
    /// <summary>Filter of the source lookup: by kind (Unknown for every kind) and by code (none when empty).</summary>
    /// <remarks>In Lanlavik.PV.Core, where the action screens and the source DAL both find it.</remarks>
    public class LookupSourceFilter : LookupFilterBase<short>
    {
        public SourceKind SourceKind { get; set; }

        public string Code { get; set; }
    }
}
