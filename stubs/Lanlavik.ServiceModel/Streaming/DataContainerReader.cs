// Stand-in for the maker's framework class Lanlavik.ServiceModel.Streaming.DataContainerReader: reads back, row by row, the
// rows a DataContainer wrote to a stream.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;

namespace Lanlavik.ServiceModel.Streaming
{
    public class DataContainerReader : DbDataReader
    {
        private readonly BinaryReader _reader;
        private readonly bool _leaveOpen;
        private readonly List<string> _names = new List<string>();
        private readonly List<int> _typeCodes = new List<int>();
        private object[] _values;
        private bool _ended;
        private bool _closed;
        private bool _hasRows;

        /// <summary>Reads the container from the stream's current position; with leaveOpen the stream is not closed with the reader.</summary>
        public DataContainerReader(Stream stream, bool leaveOpen)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            _leaveOpen = leaveOpen;
            _reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
            if (stream.CanSeek && stream.Position >= stream.Length)
            {
                // An empty stream holds no container: no columns, no rows.
                _ended = true;
                return;
            }
            byte version = _reader.ReadByte();
            if (version != (byte)DataContainerVersion.Version1)
                throw new InvalidDataException("Unknown data container version " + version + ".");
            int count = _reader.ReadInt32();
            for (int index = 0; index < count; index++)
            {
                _names.Add(_reader.ReadString());
                _typeCodes.Add(_reader.ReadByte());
            }
            // The marker of the first row is read ahead, so that HasRows answers before Read.
            _hasRows = _reader.ReadByte() != 0;
            _ended = !_hasRows;
        }

        public override bool Read()
        {
            if (_ended || _closed)
            {
                _values = null;
                return false;
            }
            _values = new object[_names.Count];
            for (int index = 0; index < _names.Count; index++)
                _values[index] = _reader.ReadBoolean() ? DBNull.Value : DataContainer.ReadValue(_reader, _typeCodes[index]);
            // The marker of the next row (0: no more rows).
            _ended = _reader.ReadByte() == 0;
            return true;
        }

        public override int FieldCount => _names.Count;

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override string GetName(int ordinal) => _names[ordinal];

        public override int GetOrdinal(string name)
        {
            int ordinal = _names.FindIndex(item => string.Equals(item, name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
                throw new IndexOutOfRangeException("No column " + name + " in the data container.");
            return ordinal;
        }

        public override Type GetFieldType(int ordinal) => DataContainer.Types[_typeCodes[ordinal]];

        public override string GetDataTypeName(int ordinal) => GetFieldType(ordinal).Name;

        public override object GetValue(int ordinal)
        {
            if (_values == null)
                throw new InvalidOperationException("No current row: call Read first.");
            return _values[ordinal];
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int index = 0; index < count; index++)
                values[index] = GetValue(index);
            return count;
        }

        public override bool IsDBNull(int ordinal) => GetValue(ordinal) == DBNull.Value;

        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);

        public override byte GetByte(int ordinal) => (byte)GetValue(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var bytes = (byte[])GetValue(ordinal);
            if (buffer == null)
                return bytes.Length;
            int count = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override char GetChar(int ordinal) => GetString(ordinal)[0];

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string text = GetString(ordinal);
            if (buffer == null)
                return text.Length;
            int count = (int)Math.Max(0, Math.Min(length, text.Length - dataOffset));
            text.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override DateTime GetDateTime(int ordinal) => (DateTime)GetValue(ordinal);

        public override decimal GetDecimal(int ordinal) => (decimal)GetValue(ordinal);

        public override double GetDouble(int ordinal) => (double)GetValue(ordinal);

        public override float GetFloat(int ordinal) => (float)GetValue(ordinal);

        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);

        public override short GetInt16(int ordinal) => (short)GetValue(ordinal);

        public override int GetInt32(int ordinal) => (int)GetValue(ordinal);

        public override long GetInt64(int ordinal) => (long)GetValue(ordinal);

        public override string GetString(int ordinal) => (string)GetValue(ordinal);

        public override bool HasRows => _hasRows;

        public override bool IsClosed => _closed;

        public override int RecordsAffected => -1;

        public override int Depth => 0;

        public override bool NextResult() => false;

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override void Close()
        {
            if (_closed)
                return;
            _closed = true;
            if (!_leaveOpen)
                _reader.BaseStream.Dispose();
            _reader.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
