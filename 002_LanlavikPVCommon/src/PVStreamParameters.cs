using System.IO;

namespace Lanlavik.PV.Common
{
    /// <summary>Parameters of a streamed service call that reads a stream sent by the client.</summary>
    public class PVStreamParameters
    {
        public Stream InStream { get; set; }
    }
}
