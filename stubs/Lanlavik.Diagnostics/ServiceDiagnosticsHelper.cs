// Stand-in for the maker's framework class Lanlavik.Diagnostics.ServiceDiagnosticsHelper: while active, writes the
// traces written through System.Diagnostics.Trace (the service calls' traces) to a log file, each line after a prefix.
using System;
using System.Diagnostics;
using System.IO;

namespace Lanlavik.Diagnostics
{
    public class ServiceDiagnosticsHelper
    {
        private readonly string _logFilePath;
        private readonly string _linePrefix;
        private readonly bool _append;
        private LogListener _listener;

        /// <param name="logFilePath">The log file.</param>
        /// <param name="linePrefix">The text written before each line.</param>
        /// <param name="append">False: the log file is emptied at each activation.</param>
        public ServiceDiagnosticsHelper(string logFilePath, string linePrefix, bool append)
        {
            _logFilePath = logFilePath;
            _linePrefix = linePrefix;
            _append = append;
        }

        public void ActivateDiagnostics()
        {
            if (_listener != null)
                return;
            string folder = Path.GetDirectoryName(_logFilePath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            if (!_append)
                File.WriteAllText(_logFilePath, string.Empty);
            _listener = new LogListener(this);
            System.Diagnostics.Trace.Listeners.Add(_listener);
        }

        public void DesactivateDiagnostics()
        {
            if (_listener == null)
                return;
            System.Diagnostics.Trace.Listeners.Remove(_listener);
            _listener = null;
        }

        private void WriteLine(string message)
        {
            File.AppendAllText(_logFilePath, _linePrefix + ";" + DateTime.Now.ToString("HH:mm:ss.fff") + ";" + message + Environment.NewLine);
        }

        private sealed class LogListener : TraceListener
        {
            private readonly ServiceDiagnosticsHelper _owner;

            public LogListener(ServiceDiagnosticsHelper owner)
            {
                _owner = owner;
            }

            public override void Write(string message) => _owner.WriteLine(message);

            public override void WriteLine(string message) => _owner.WriteLine(message);
        }
    }
}
