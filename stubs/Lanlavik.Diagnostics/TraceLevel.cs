// Stand-in for the maker's framework enum Lanlavik.Diagnostics.TraceLevel.
namespace Lanlavik.Diagnostics
{
    public enum TraceLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4,
        Debug = 5,
        Critical = 6,
        High = 7,
        Variable = 8,
        Fatal = Critical
    }
}
