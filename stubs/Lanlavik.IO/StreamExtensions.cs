// Stand-in for the maker's framework class Lanlavik.IO.StreamExtensions: writes a stream to a file.
using System.IO;

namespace Lanlavik.IO
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Writes the stream from its start to the file (created or overwritten); the stream is closed afterwards unless
        /// keepOpen.
        /// </summary>
        public static void ToFile(this Stream stream, string fileName, bool keepOpen)
        {
            if (stream.CanSeek)
                stream.Position = 0;

            using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.CopyTo(file);
            }

            if (!keepOpen)
                stream.Dispose();
        }
    }
}
