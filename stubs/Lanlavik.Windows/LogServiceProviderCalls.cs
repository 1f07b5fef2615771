// Stand-in for the maker's framework class Lanlavik.Windows.LogServiceProviderCalls: a log of the services the client calls
// (registered on a ServiceProvider): one line a call, its time, the application and the contract called.
using System;
using System.Globalization;
using System.IO;
using Lanlavik.ServiceModel;

namespace Lanlavik.Windows
{
    public class LogServiceProviderCalls : IServiceCallingListener
    {
        private readonly string _applicationName;
        private readonly string _logFile;
        private readonly object _lock = new object();

        public LogServiceProviderCalls(string applicationName, string logFile)
        {
            _applicationName = applicationName;
            _logFile = logFile;
        }

        public void OnServiceCalling(Type contract)
        {
            lock (_lock)
            {
                File.AppendAllText(_logFile, string.Format(CultureInfo.InvariantCulture, "{0:O}\t{1}\t{2}{3}", DateTime.Now, _applicationName, contract.FullName, Environment.NewLine));
            }
        }
    }
}
