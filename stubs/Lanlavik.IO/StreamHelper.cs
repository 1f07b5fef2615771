// Stand-in for the maker's framework class Lanlavik.IO.StreamHelper: stream copies.
using System.IO;

namespace Lanlavik.IO
{
    public static class StreamHelper
    {
        /// <summary>Copies the source from its current position to the destination.</summary>
        public static void CopyStream(Stream source, Stream destination)
        {
            source.CopyTo(destination);
            destination.Flush();
        }
    }
}
