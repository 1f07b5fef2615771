// Stand-in for the maker's framework class Lanlavik.ServiceModel.Streaming.DataContainer: the rows of a data reader written
// to a stream, as the streamed services send them (read back with DataContainerReader).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace Lanlavik.ServiceModel.Streaming
{
    public static class DataContainer
    {
        // Layout: version byte; column count; for each column its name and type code; then, for each row, a 1 byte, and for
        // each column a null flag and the value; a 0 byte ends the rows.
        internal static readonly Type[] Types =
        {
            typeof(string), typeof(Guid), typeof(int), typeof(short), typeof(long), typeof(byte), typeof(bool), typeof(decimal),
            typeof(double), typeof(float), typeof(DateTime), typeof(byte[])
        };

        /// <summary>Writes every row of the reader to the stream, in the newest layout; the stream is left open.</summary>
        public static void CreateFrom(IDataReader reader, Stream stream)
        {
            CreateFrom(reader, stream, DataContainerVersion.Latest);
        }

        /// <summary>Writes every row of the reader to the stream, in the layout given; the stream is left open.</summary>
        public static void CreateFrom(IDataReader reader, Stream stream, DataContainerVersion version)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                writer.Write((byte)version);
                var typeCodes = new List<int>();
                writer.Write(reader.FieldCount);
                for (int index = 0; index < reader.FieldCount; index++)
                {
                    int typeCode = Array.IndexOf(Types, reader.GetFieldType(index));
                    if (typeCode < 0)
                        throw new NotSupportedException("A data container holds no column of type " + reader.GetFieldType(index) + ".");
                    typeCodes.Add(typeCode);
                    writer.Write(reader.GetName(index));
                    writer.Write((byte)typeCode);
                }

                while (reader.Read())
                {
                    writer.Write((byte)1);
                    for (int index = 0; index < typeCodes.Count; index++)
                    {
                        bool isNull = reader.IsDBNull(index);
                        writer.Write(isNull);
                        if (!isNull)
                            WriteValue(writer, typeCodes[index], reader.GetValue(index));
                    }
                }
                writer.Write((byte)0);
            }
        }

        private static void WriteValue(BinaryWriter writer, int typeCode, object value)
        {
            switch (value)
            {
                case string text: writer.Write(text); break;
                case Guid guid: writer.Write(guid.ToByteArray()); break;
                case int number: writer.Write(number); break;
                case short number: writer.Write(number); break;
                case long number: writer.Write(number); break;
                case byte number: writer.Write(number); break;
                case bool flag: writer.Write(flag); break;
                case decimal number: writer.Write(number); break;
                case double number: writer.Write(number); break;
                case float number: writer.Write(number); break;
                case DateTime date: writer.Write(date.ToBinary()); break;
                case byte[] bytes: writer.Write(bytes.Length); writer.Write(bytes); break;
                default: throw new NotSupportedException("A data container holds no value of type " + Types[typeCode] + ".");
            }
        }

        internal static object ReadValue(BinaryReader reader, int typeCode)
        {
            switch (typeCode)
            {
                case 0: return reader.ReadString();
                case 1: return new Guid(reader.ReadBytes(16));
                case 2: return reader.ReadInt32();
                case 3: return reader.ReadInt16();
                case 4: return reader.ReadInt64();
                case 5: return reader.ReadByte();
                case 6: return reader.ReadBoolean();
                case 7: return reader.ReadDecimal();
                case 8: return reader.ReadDouble();
                case 9: return reader.ReadSingle();
                case 10: return DateTime.FromBinary(reader.ReadInt64());
                case 11: return reader.ReadBytes(reader.ReadInt32());
                default: throw new InvalidDataException("Unknown column type " + typeCode + " in a data container.");
            }
        }
    }
}
