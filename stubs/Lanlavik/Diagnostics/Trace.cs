// Stand-in for the maker's framework class Lanlavik.Diagnostics.Trace: writes trace lines through System.Diagnostics.Trace.
namespace Lanlavik.Diagnostics
{
    public static class Trace
    {
        public static void WriteLine(string message) => WriteLine(message, TraceLevel.Info);

        public static void WriteLine(string message, TraceLevel level)
        {
            switch (level)
            {
                case TraceLevel.Error:
                case TraceLevel.Critical:
                    System.Diagnostics.Trace.TraceError(message);
                    break;
                case TraceLevel.Warning:
                    System.Diagnostics.Trace.TraceWarning(message);
                    break;
                default:
                    System.Diagnostics.Trace.TraceInformation(message);
                    break;
            }
        }

        public static void Write(string message, TraceLevel level) => WriteLine(message, level);
    }
}
