// Stand-in for the maker's framework class Lanlavik.ServiceModel.Streaming.DataContainer: the rows of a data reader written
// to a stream, as the streamed services send them (read back with DataContainerReader); or rows written one by one into a
// container made from column descriptions (Append, the values by column, Post).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Lanlavik.ServiceModel.Streaming
{
    public class DataContainer : IDisposable
    {
        private const int ObjectTypeCode = 12;
        private readonly BinaryWriter _writer;
        private readonly int[] _typeCodes;
        private readonly string[] _names;
        private object?[]? _row;
        private bool _posted;

        // Layout: version byte; column count; for each column its name and type code; then, for each row, a 1 byte, and for
        // each column a null flag and the value; a 0 byte ends the rows.
        internal static readonly Type[] Types =
        {
            typeof(string), typeof(Guid), typeof(int), typeof(short), typeof(long), typeof(byte), typeof(bool), typeof(decimal),
            typeof(double), typeof(float), typeof(DateTime), typeof(byte[]), typeof(object)
        };

        /// <summary>Starts a container with these columns on the stream (left open); rows are added with Append, ended with Post.</summary>
        public DataContainer(Stream stream, IList<ColumnDescription> columns)
            : this(stream, DataContainerVersion.Latest,
                   (columns ?? throw new ArgumentNullException(nameof(columns))).Select(column => column.ColumnName).ToArray(),
                   columns.Select(column => ToTypeCode(column.ColumnType)).ToArray())
        {
        }

        // Writes the header: the version, the column count, and each column's name and type code.
        private DataContainer(Stream stream, DataContainerVersion version, string[] names, int[] typeCodes)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            _writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
            _names = names;
            _typeCodes = typeCodes;
            _writer.Write((byte)version);
            _writer.Write(names.Length);
            for (int index = 0; index < names.Length; index++)
            {
                _writer.Write(names[index]);
                _writer.Write((byte)typeCodes[index]);
            }
        }

        /// <summary>The value of a column of the row being filled (null until set).</summary>
        public object? this[int index]
        {
            get => CurrentRow[index];
            set => CurrentRow[index] = value;
        }

        /// <summary>The value of a column, by its name (case ignored), of the row being filled.</summary>
        public object? this[string columnName]
        {
            get => CurrentRow[GetOrdinal(columnName)];
            set => CurrentRow[GetOrdinal(columnName)] = value;
        }

        /// <summary>Starts a new row, every value null (a row not posted is dropped).</summary>
        public void Append()
        {
            _row = new object[_typeCodes.Length];
        }

        /// <summary>
        /// Writes the row being filled after the rows posted before, then the end of the rows (written over by the next row
        /// posted), so that the stream always holds a whole container.
        /// </summary>
        public void Post()
        {
            if (_posted)
                _writer.Seek(-1, SeekOrigin.Current);
            WriteRow();
            _writer.Write((byte)0);
            _writer.Flush();
            _posted = true;
        }

        /// <summary>Flushes what was written; the stream stays open (a row not posted is dropped).</summary>
        public void Dispose()
        {
            _writer.Dispose();
        }

        private int GetOrdinal(string columnName)
        {
            int ordinal = Array.FindIndex(_names, item => string.Equals(item, columnName, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
                throw new IndexOutOfRangeException("No column " + columnName + " in the data container.");
            return ordinal;
        }

        private object?[] CurrentRow => _row ?? throw new InvalidOperationException("No row: call Append first.");

        private void WriteRow()
        {
            object?[] row = CurrentRow;
            _writer.Write((byte)1);
            for (int index = 0; index < row.Length; index++)
            {
                object? value = row[index];
                bool isNull = value == null || value == DBNull.Value;
                _writer.Write(isNull);
                if (!isNull)
                    WriteValue(_writer, _typeCodes[index], value!);
            }
        }

        private static int ToTypeCode(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.String: return 0;
                case ColumnType.UniqueIdentifier: return 1;
                case ColumnType.Int32: return 2;
                case ColumnType.Decimal: return 7;
                case ColumnType.Double: return 8;
                case ColumnType.ByteArray: return 11;
                default: return ObjectTypeCode;
            }
        }

        /// <summary>
        /// Writes every row of the reader to the stream, in the newest layout; the stream is left open. The container returned
        /// has the reader's columns: rows posted to it go after the reader's.
        /// </summary>
        public static DataContainer CreateFrom(IDataReader reader, Stream stream)
        {
            return CreateFrom(reader, stream, DataContainerVersion.Latest);
        }

        /// <summary>Writes every row of the reader to the stream, in the layout given; the stream is left open.</summary>
        public static DataContainer CreateFrom(IDataReader reader, Stream stream, DataContainerVersion version)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            var typeCodes = new int[reader.FieldCount];
            var names = new string[reader.FieldCount];
            for (int index = 0; index < reader.FieldCount; index++)
            {
                typeCodes[index] = Array.IndexOf(Types, reader.GetFieldType(index));
                if (typeCodes[index] < 0 || typeCodes[index] == ObjectTypeCode)
                    throw new NotSupportedException("A data container holds no column of type " + reader.GetFieldType(index) + ".");
                names[index] = reader.GetName(index);
            }

            var container = new DataContainer(stream, version, names, typeCodes);
            while (reader.Read())
            {
                container._row = new object[reader.FieldCount];
                reader.GetValues(container._row!);
                container.WriteRow();
            }
            container._row = null;
            container._writer.Write((byte)0);
            container._writer.Flush();
            container._posted = true;
            return container;
        }

        private static void WriteValue(BinaryWriter writer, int typeCode, object value)
        {
            if (typeCode == ObjectTypeCode)
                throw new NotSupportedException("A data container writes no value in a column of type Object.");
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
