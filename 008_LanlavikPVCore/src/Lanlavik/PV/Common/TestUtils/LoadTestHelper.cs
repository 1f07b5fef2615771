using System;
using System.Collections.Generic;
using System.IO;

using Lanlavik.Diagnostics;

namespace Lanlavik.PV.Common.TestUtils
{
    /// <summary>
    /// Tools of the load tests shared by the client and the tests: trace files and named chronos.
    /// </summary>
    public class LoadTestHelper
    {
        private static string _traceFileExtension = ".log";

        private static readonly Dictionary<string, Chrono> _chronos = new Dictionary<string, Chrono>();

        /// <summary>
        /// Whether the traces are written.
        /// </summary>
        public static bool UseTraceMode { get; set; }

        /// <summary>
        /// Extension of the trace files.
        /// </summary>
        public static string TraceFileExtension
        {
            get { return _traceFileExtension; }
        }

        /// <summary>
        /// Writes a line in the trace file <paramref name="fileName"/> of <paramref name="traceFilePath"/>, in trace mode only.
        /// </summary>
        public static void WriteTraceInProjectCode(string message, string fileName, bool append, string traceFilePath, string traceFileExtension)
        {
            WriteTraceInProjectCode(message, fileName, append, traceFilePath, traceFileExtension, null);
        }

        /// <summary>
        /// Writes a line, and the exception when given, in the trace file <paramref name="fileName"/> of
        /// <paramref name="traceFilePath"/>, in trace mode only; without <paramref name="append"/> the file is started again.
        /// </summary>
        public static void WriteTraceInProjectCode(string message, string fileName, bool append, string traceFilePath, string traceFileExtension, Exception e)
        {
            if (!UseTraceMode || string.IsNullOrEmpty(message))
            {
                return;
            }

            Directory.CreateDirectory(traceFilePath);

            string text = message + Environment.NewLine;

            if (e != null)
            {
                text += e.ToString() + Environment.NewLine;
            }

            lock (_chronos)
            {
                string filePath = Path.Combine(traceFilePath, fileName + traceFileExtension);

                if (append)
                {
                    File.AppendAllText(filePath, text);
                }
                else
                {
                    File.WriteAllText(filePath, text);
                }
            }
        }

        /// <summary>
        /// Starts the chrono <paramref name="chronoId"/> (a running one keeps its start).
        /// </summary>
        public static void StartChrono(string chronoId)
        {
            lock (_chronos)
            {
                if (!_chronos.ContainsKey(chronoId))
                {
                    _chronos.Add(chronoId, new CommonRule().StartChrono(chronoId));
                }
            }
        }

        /// <summary>
        /// Stops the chrono <paramref name="chronoId"/> and gives its time, after the message when given.
        /// </summary>
        public static string StopChrono(string chronoId, string message)
        {
            Chrono chrono;

            lock (_chronos)
            {
                if (!_chronos.TryGetValue(chronoId, out chrono))
                {
                    return "Chrono [" + chronoId + "] non lancé";
                }

                _chronos.Remove(chronoId);
            }

            string time = new CommonRule().StopChrono(chrono);

            return string.IsNullOrEmpty(message) ? time : message + " : " + time;
        }
    }
}
