// Stand-in for the maker's framework class Lanlavik.ServiceModel.Streaming.StreamExtension: copies a stream the server
// sent (read to its end) into another.
using System.IO;

namespace Lanlavik.ServiceModel.Streaming
{
    public static class StreamExtension
    {
        /// <summary>Copies what is left of the source into the destination.</summary>
        public static void CopyTo(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }
    }
}
