/*
 * Reads primitive values and byte arrays from a stream in the machine's byte order using
 * BitConverter. Every reader is built on Read, which keeps calling Stream.Read until it has the
 * wanted count or the stream ends. Each reader reports the bytes actually consumed in
 * numBytesRead. Two more helpers turn a string into bytes or into a readable stream.
 */
using Lanlavik.Diagnostics;
using System;
using System.IO;
using System.Text;

namespace Lanlavik.PV.Common
{
    public static class SerializerHelper
    {
		/// <summary>
        /// Reads from the stream the specified number of bytes.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="numBytesToRead"></param>
        /// <returns></returns>
        public static byte[] Read(Stream stream, int numBytesToRead, out int numBytesRead)
        {
            // The array always has the requested length. If the stream ends early, the tail stays
            // zero and numBytesRead is smaller, so callers must check it.
            byte[] bytes = new byte[numBytesToRead];
            numBytesRead = 0;
			while(numBytesToRead > 0)
			{
				int n = stream.Read(bytes, numBytesRead, numBytesToRead);
				// Stream.Read returns 0 only at end of stream, so this stops the loop instead of
				// letting it spin.
				if (n == 0)
					break;

				numBytesRead += n;
				numBytesToRead -= n;
			}
            return bytes;
        }

        public static byte[] GetStreamInBytes(string data)
        {
            byte[] bufferInBytes = null;
            // Returns null, not an empty array, when the check fails. StreamWriter's default
            // encoding is UTF-8 with no byte-order mark.
            if (!StringHelper.IsNullOrEmpty(data))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(memoryStream))
                    {
                        writer.Write(data);
                        writer.Flush();

                        bufferInBytes = memoryStream.ToArray();
                    }
                }
            }

            return bufferInBytes;
        }

        public static Guid ReadGuidFromStream(Stream stream, out int numBytesRead)
        {            
            // The Guid constructor reads the 16 bytes in the same layout that Guid.ToByteArray
            // produces.
            return new Guid(Read(stream, 16, out numBytesRead));
        }

        public static byte[] ReadBytesArrayFromStream(Stream stream, out int numBytesRead)
        {
            // Reads a four-byte length prefix and then that many bytes. numBytesRead is
            // overwritten by the payload read, so it does not count the prefix bytes.
            byte[] buffer = Read(stream, 4, out numBytesRead);
            int length = BitConverter.ToInt32(buffer, 0);
            if (length < 0)
            {
                throw new InvalidDataException("Invalid byte array length: " + length);
            }
            return ReadInChunks(stream, length, out numBytesRead);            
        }

        private static byte[] ReadInChunks(Stream stream, int numBytesToRead, out int numBytesRead)
        {
            byte[] chunk = new byte[16 * 1024];
            // Lengths up to 16 KB use the fixed-size Read, which pads a short read with zeros.
            // Larger lengths are copied in chunks of at most 16384 bytes, for example 16384, 16384
            // and 7232 for 40000. In that case the array holds only the bytes actually read.
            if (numBytesToRead <= chunk.Length)
            {
                return Read(stream, numBytesToRead, out numBytesRead);
            }

            numBytesRead = 0;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                while (numBytesToRead > 0)
                {
                    int n = stream.Read(chunk, 0, Math.Min(chunk.Length, numBytesToRead));
                    if (n == 0)
                        break;

                    memoryStream.Write(chunk, 0, n);
                    numBytesRead += n;
                    numBytesToRead -= n;
                }
                return memoryStream.ToArray();
            }
        }

        public static int ReadIntFromStream(Stream stream, out int numBytesRead)
        {
            return BitConverter.ToInt32(Read(stream, 4, out numBytesRead), 0);
        }

        public static short ReadShortFromStream(Stream stream, out int numBytesRead)
        {
            return BitConverter.ToInt16(Read(stream, 2, out numBytesRead), 0);
        }

        public static double ReadDoubleFromStream(Stream stream, out int numBytesRead)
        {
            return BitConverter.ToDouble(Read(stream, 8, out numBytesRead), 0);
        }

        public static char ReadCharFromStream(Stream stream, out int numBytesRead)
        {
            return BitConverter.ToChar(Read(stream, 2, out numBytesRead), 0);
        }

        /// <summary>
        /// Any non-zero byte reads as true.
        /// </summary>
        public static bool ReadBoolFromStream(Stream stream, out int numBytesRead)
        {
            return BitConverter.ToBoolean(Read(stream, 1, out numBytesRead), 0);
        }
        
        /// <summary>
        /// Converts a string into a stream
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Stream GenerateStreamFromString(string data)
        {
            MemoryStream memoryStream = new MemoryStream();
            // Encoding.Default depends on the platform: it is the ANSI code page on .NET Framework
            // and UTF-8 on .NET Core.
            StreamWriter sw = new StreamWriter(memoryStream, Encoding.Default);
            sw.Write(data);
            sw.Flush();
            // The writer is flushed but not disposed, so the stream stays open. Rewinding lets the
            // caller read from the start, and the caller must dispose the stream.
            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}
