// Stand-in for Lanlavik.ServiceModel.Streaming.ResponseBase: the answer of a streamed service call, a stream and the violations met.
using System.IO;
using Lanlavik.Data;

namespace Lanlavik.ServiceModel.Streaming
{
    public class ResponseBase
    {
        /// <summary>Violations met by the call.</summary>
        public BusinessResult Br { get; set; }

        /// <summary>Data handed back; null when the call has none.</summary>
        public Stream Stream { get; set; }
    }
}
