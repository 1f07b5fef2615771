/*
 * Presents a sequence of string-keyed dictionaries as a forward-only IDataReader, one dictionary
 * per row. Read advances an enumerator over the sequence. On the first row it returns, Read fixes
 * the column order from that row's key order. Every ordinal-based getter then maps the ordinal to
 * a name and looks the value up in the current row. Typed getters cast the stored object directly,
 * so the value must already have that type. Close disposes the enumerator, and a later Read starts
 * a fresh one from the first row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Common
{
    public class DictionaryDataReader : IDataReader
    {
        /// <summary>
        /// The row source is kept so that Read can ask it for a new enumerator after Close.
        /// </summary>
        private readonly IEnumerable<IDictionary<string, object>> _dictionary;
        /// <summary>
        /// Null exactly when the reader is closed; IsClosed reports this.
        /// </summary>
        private IEnumerator<IDictionary<string, object>> _iterator;
        private IDictionary<string, object> _current;
        /// <summary>
        /// Ordinal-to-name map built once from the first row's keys, e.g. keys Id, Name give 0→Id,
        /// 1→Name; later rows are read through these same names.
        /// </summary>
        private IDictionary<int, string> _indexToNameMapping;
        /// <summary>
        /// Inverse of the ordinal map, used by GetOrdinal.
        /// </summary>
        private IDictionary<string, int> _nameToIndexMapping;

        public DictionaryDataReader(IEnumerable<IDictionary<string, object>> dic)
        {
            _dictionary = dic;

            // The enumerator is created up front, so a new reader reports open before the first
            // Read.
            _iterator = _dictionary.GetEnumerator();
        }

        public object this[string name] => _current[name];

        public object this[int i] => _current[_indexToNameMapping[i]];

        public int Depth => 1;

        /// <summary>
        /// Counts columns from the first row's keys, not from the current row's.
        /// </summary>
        public int FieldCount => _indexToNameMapping.Count();

        public bool IsClosed => _iterator == null;

        public int RecordsAffected => 0;

        public void Close()
        {
            if (_iterator != null)
            {
                // Clearing the current row makes value access fail after Close instead of
                // returning the last row.
                _current = null;

                _iterator.Dispose();
                _iterator = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }
        
        public bool GetBoolean(int i)
        {
            return (bool)_current[_indexToNameMapping[i]];
        }

        public byte GetByte(int i)
        {
            return (byte)_current[_indexToNameMapping[i]];
        }
        
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            IEnumerable<byte> byteArr = this._current[this._indexToNameMapping[i]] as IEnumerable<byte>;
            long num = 0;
            // Copies at most length bytes, starting fieldOffset into the field, packed from
            // bufferoffset; e.g. a 4-byte field with fieldOffset 2, length 3, bufferoffset 10
            // fills buffer[10] and buffer[11] and returns 2.
            foreach (var d in byteArr.Skip((int)fieldOffset)
                .Take(length)
                .Select((b, idx) => new { b = b, idx = idx }))
            {
                buffer[bufferoffset + d.idx] = d.b;
                ++num;
            }

            return num;
        }

        public char GetChar(int i)
        {
            return (char)_current[_indexToNameMapping[i]];
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            // Works like GetBytes, over any character sequence such as a string.
            IEnumerable<char> chArr = this._current[this._indexToNameMapping[i]] as IEnumerable<char>;
            long num = 0;
            foreach (var c in chArr.Skip((int)fieldoffset)
                .Take(length)
                .Select((c, idx) => new { c, idx }))
            {
                buffer[bufferoffset + c.idx] = c.c;
                ++num;
            }

            return num;
        }

        public IDataReader GetData(int i)
        {
            throw new NotImplementedException();
        }

        public string GetDataTypeName(int i)
        {
            // Reports the runtime type of the current value, so it can differ from row to row.
            return _current[_indexToNameMapping[i]].GetType().ToString();
        }

        public DateTime GetDateTime(int i)
        {
            return (DateTime)_current[_indexToNameMapping[i]];
        }

        public decimal GetDecimal(int i)
        {
            return (decimal)_current[_indexToNameMapping[i]];
        }

        public double GetDouble(int i)
        {
            return (double)_current[_indexToNameMapping[i]];
        }

        public Type GetFieldType(int i)
        {
            return _current[_indexToNameMapping[i]].GetType();
        }

        public float GetFloat(int i)
        {
            return (float)_current[_indexToNameMapping[i]];
        }

        public Guid GetGuid(int i)
        {
            return (Guid)_current[_indexToNameMapping[i]];
        }

        public short GetInt16(int i)
        {
            return (short)_current[_indexToNameMapping[i]];
        }

        public int GetInt32(int i)
        {
            return (int)_current[_indexToNameMapping[i]];
        }

        public long GetInt64(int i)
        {
            return (long)_current[_indexToNameMapping[i]];
        }

        public string GetName(int i)
        {
            return _indexToNameMapping[i];
        }

        public int GetOrdinal(string name)
        {
            // An unknown name gives -1 rather than throwing.
            if (_nameToIndexMapping.ContainsKey(name))
            {
                return _nameToIndexMapping[name];
            }
            else
            {
                return -1;
            }
        }

        public DataTable GetSchemaTable()
        {
            throw new NotImplementedException();
        }

        public string GetString(int i)
        {
            return (string)_current[_indexToNameMapping[i]];
        }

        public object GetValue(int i)
        {
            // Pairs with GetOrdinal's -1 for a missing column, so a value looked up by an absent
            // name comes back as null.
            if (i == -1)
            {
                return null;
            }
            return this[i];
        }

        public int GetValues(object[] values)
        {
            int num = 0;
            // Stops at the column count or the array length, whichever is smaller, and returns how
            // many slots were filled.
            for (int i = 0; i < this.FieldCount && i < values.Length; ++i)
            {
                values[i] = this[i];
                ++num;
            }
            return num;
        }

        public bool IsDBNull(int i)
        {
            // Both a null reference and DBNull.Value count as a database null.
            return _current[_indexToNameMapping[i]] == null || _current[_indexToNameMapping[i]] is DBNull;
        }

        public bool NextResult()
        {
            throw new NotImplementedException();
        }

        public bool Read()
        {
            // Restarts enumeration after Close, so reading resumes from the first row.
            if (_iterator == null)
            {
                _iterator = _dictionary.GetEnumerator();
            }

            bool res = _iterator.MoveNext();
            if (res)
            {
                _current = _iterator.Current;
                // The mappings are built only once; a reopened reader keeps the column order from
                // the first row it saw.
                if (_indexToNameMapping == null || _nameToIndexMapping == null)
                {
                    _indexToNameMapping = _current.Keys.Select((x, i) => new { x, i })
                        .ToDictionary(x => x.i, x => x.x);
                    _nameToIndexMapping = _indexToNameMapping.ToDictionary(kv => kv.Value, kv => kv.Key);
                }
            }
            return res;
        }
    }
}
