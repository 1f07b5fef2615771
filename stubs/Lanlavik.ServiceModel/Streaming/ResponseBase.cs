// Stand-in for Lanlavik.ServiceModel.Streaming.ResponseBase: the answer of a streamed service call, a stream and the violations met;
// disposing it closes its stream.
using System;
using System.IO;
using Lanlavik.Data;

namespace Lanlavik.ServiceModel.Streaming
{
    public class ResponseBase : IDisposable
    {
        /// <summary>Violations met by the call.</summary>
        public BusinessResult Br { get; set; }

        /// <summary>Data handed back; null when the call has none.</summary>
        public Stream Stream { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream?.Dispose();
            }
        }
    }
}
