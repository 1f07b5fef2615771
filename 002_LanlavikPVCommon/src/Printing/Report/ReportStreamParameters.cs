using System;
using System.IO;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>Report layouts sent as a stream (serialised) to be saved; disposing the parameters closes the stream.</summary>
    public class ReportStreamParameters : IDisposable
    {
        public Stream Stream { get; set; }

        public void Dispose()
        {
            Stream?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
