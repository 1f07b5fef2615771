using System.IO;
using System.Text;

namespace Lanlavik.PV.Common
{
    public static class StreamConverter
    {
        /// <summary>
        /// Converts the stream into byte array.
        /// </summary>
        /// <returns></returns>
        public static byte[] ConvertToBytes(this Stream data)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Reads from the current position until Read returns 0; the source stream is not
                // rewound or closed.
                while ((read = data.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        
        /// <summary>
        /// Converts the string into a stream of bytes.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Stream ConvertToStream(this string data)
        {
            MemoryStream mmStreamToDispose = null;
            MemoryStream mmStream = null;
            try
            {
                // If using using do not close the MemoryStream
                mmStreamToDispose = mmStream = new MemoryStream();

                // The last argument leaves the MemoryStream open when the writer is disposed; 512
                // is the buffer size.
                using (StreamWriter sw = new StreamWriter(mmStream, Encoding.UTF8, 512, true))
                {
                    // From here the writer owns flushing and the stream is returned, so the
                    // finally block must not dispose it.
                    mmStreamToDispose = null;
                    sw.Write(data);
                    sw.Flush();

                    //rewind the Stream
                    mmStream.Position = 0;
                    return mmStream;
                }
            }
            finally
            {
                // Only disposes when the writer failed to be created.
                if (mmStreamToDispose != null)
                    mmStreamToDispose.Dispose();
            }
        }
    }
}
