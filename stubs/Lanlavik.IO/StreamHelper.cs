// Stand-in for the maker's framework class Lanlavik.IO.StreamHelper: stream copies.
using System.IO;

namespace Lanlavik.IO
{
    public static class StreamHelper
    {
        /// <summary>Copies the source from its current position to the destination.</summary>
        public static void CopyStream(this Stream source, Stream destination)
        {
            source.CopyTo(destination);
            destination.Flush();
        }

        /// <summary>Copies at most the given number of bytes of the source, from its current position, to the destination.</summary>
        public static void CopyStream(this Stream source, Stream destination, long length)
        {
            var buffer = new byte[81920];
            long left = length;
            int read;
            while (left > 0 && (read = source.Read(buffer, 0, (int)System.Math.Min(buffer.Length, left))) > 0)
            {
                destination.Write(buffer, 0, read);
                left -= read;
            }
            destination.Flush();
        }
    }
}
