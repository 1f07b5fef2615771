// Stand-in for the maker's framework class Lanlavik.Data.Internal.TraceData: the switch and options of the data
// layer's traces (set by the load-test trace listener, UtilsTraceListener).
namespace Lanlavik.Data.Internal
{
    public static class TraceData
    {
        /// <summary>Whether the data layer writes its traces.</summary>
        public static bool IsActive { get; set; }

        /// <summary>What each trace line holds besides its message.</summary>
        public static TraceDataOptions Options { get; set; }
    }
}
