/*
 * Compresses and decompresses GZip data wholly in memory; the byte array overload of Compress
 * wraps its array in a stream and delegates to the stream overload.
 */
using System.IO;
using System.IO.Compression;

namespace Lanlavik.PV.Common
{
    /// <summary>GZip compression of the synchronisation files kept in the database (PV.SyncDeviceHistory).</summary>
    public static class GZipHelper
    {
        public static byte[] Compress(byte[] data)
        {
            using (var input = new MemoryStream(data))
            {
                return Compress(input);
            }
        }

        /// <summary>Compresses the stream from its current position to its end.</summary>
        public static byte[] Compress(Stream data)
        {
            using (var output = new MemoryStream())
            {
                // Leaves output open because disposing the gzip stream writes its final block, so
                // ToArray must run only after this block closes.
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                {
                    data.CopyTo(gzip);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                // Input that is not GZip data makes this copy throw.
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
