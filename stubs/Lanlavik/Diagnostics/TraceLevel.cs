// Stand-in for the maker's framework enum Lanlavik.Diagnostics.TraceLevel: the levels of a trace line.
namespace Lanlavik.Diagnostics
{
    public enum TraceLevel
    {
        Verbose,
        Info,
        Warning,
        Error,
        Critical
    }
}
