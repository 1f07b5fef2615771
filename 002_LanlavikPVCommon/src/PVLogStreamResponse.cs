using System;
using System.IO;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>A log stream and the result of getting it; disposing it closes the stream.</summary>
    public class PVLogStreamResponse : IDisposable
    {
        public BusinessResult Br { get; set; }

        public Stream Stream { get; set; }

        public void Dispose()
        {
            Stream?.Dispose();
            Stream = null;
        }
    }
}
