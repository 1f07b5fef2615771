// Stand-in for the maker's framework class Lanlavik.Diagnostics.Trace: writes messages and events to the .NET trace listeners.
using System;
using System.Linq;
using Lanlavik.Diagnostics.Tracing;

namespace Lanlavik.Diagnostics
{
    public static class Trace
    {
        public static void WriteLine(string message)
        {
            WriteLine(message, TraceLevel.Info);
        }

        public static void WriteLine(string message, TraceLevel level)
        {
            System.Diagnostics.Trace.WriteLine(message, level.ToString());
        }

        public static void Write(string message)
        {
            Write(message, TraceLevel.Info);
        }

        public static void Write(string message, TraceLevel level)
        {
            System.Diagnostics.Trace.Write(message, level.ToString());
        }

        /// <summary>Writes an exception as an error.</summary>
        public static void Write(Exception exception)
        {
            Write(exception, TraceLevel.Error);
        }

        public static void Write(Exception exception, TraceLevel level)
        {
            WriteLine(exception?.ToString(), level);
        }

        /// <summary>Writes an exception with how much it touches the user.</summary>
        public static void Write(Exception exception, TraceLevel level, ExceptionUserImpact userImpact)
        {
            WriteLine("[" + userImpact + "] " + exception, level);
        }

        /// <summary>Writes a named event with its properties.</summary>
        public static void TrackEvent(string eventName, TraceEventParameters parameters)
        {
            string properties = parameters == null
                ? string.Empty
                : string.Join("; ", parameters.Properties.Select(p => p.Key + "=" + p.Value));
            WriteLine(eventName + " " + properties, TraceLevel.Info);
        }

        /// <summary>Writes a named measure (a duration, a count...) with no properties.</summary>
        public static void TrackMetric(string metricName, double value)
        {
            TrackMetric(metricName, value, null);
        }

        /// <summary>Writes a named measure (a duration, a count...) with its properties.</summary>
        public static void TrackMetric(string metricName, double value, TraceMetricParameters parameters)
        {
            string properties = parameters == null
                ? string.Empty
                : string.Join("; ", parameters.Properties.Select(p => p.Key + "=" + p.Value));
            WriteLine(metricName + "=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + properties, TraceLevel.Info);
        }
    }
}
