// Stand-in for the maker's framework enum Lanlavik.Data.Internal.TraceDataOptions: what a data trace line holds.
using System;

namespace Lanlavik.Data.Internal
{
    [Flags]
    public enum TraceDataOptions
    {
        None = 0,
        TraceProcessName = 1,
    }
}
