// Stand-in for the maker's framework extensions Lanlavik.IC.Common.BinaryWriterExtensions: writes a Guid as its 16 bytes.
using System;
using System.IO;

namespace Lanlavik.IC.Common
{
    public static class BinaryWriterExtensions
    {
        public static void Write(this BinaryWriter writer, Guid value)
        {
            writer.Write(value.ToByteArray());
        }
    }
}
