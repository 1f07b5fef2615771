// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessReaderResult: the rows a command returned.
using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessReaderResult : IDataReader
    {
        private readonly SqlDataReader _reader;

        public DataAccessReaderResult(SqlDataReader reader, BusinessResult businessResult)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
            BusinessResult = businessResult;
        }

        public BusinessResult BusinessResult { get; }

        /// <summary>The underlying reader.</summary>
        public SqlDataReader DataReader => _reader;

        public object this[int i] => _reader[i];

        public object this[string name] => _reader[name];

        public int Depth => _reader.Depth;

        public bool IsClosed => _reader.IsClosed;

        public int RecordsAffected => _reader.RecordsAffected;

        public int FieldCount => _reader.FieldCount;

        public bool HasRows => _reader.HasRows;

        public void Close() => _reader.Close();

        public void Dispose()
        {
            _reader.Dispose();
            GC.SuppressFinalize(this);
        }

        public bool GetBoolean(int i) => _reader.GetBoolean(i);

        public byte GetByte(int i) => _reader.GetByte(i);

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);

        public char GetChar(int i) => _reader.GetChar(i);

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);

        public IDataReader GetData(int i) => ((IDataReader)_reader).GetData(i);

        public string GetDataTypeName(int i) => _reader.GetDataTypeName(i);

        public DateTime GetDateTime(int i) => _reader.GetDateTime(i);

        public decimal GetDecimal(int i) => _reader.GetDecimal(i);

        public double GetDouble(int i) => _reader.GetDouble(i);

        public Type GetFieldType(int i) => _reader.GetFieldType(i);

        public float GetFloat(int i) => _reader.GetFloat(i);

        public Guid GetGuid(int i) => _reader.GetGuid(i);

        public short GetInt16(int i) => _reader.GetInt16(i);

        public int GetInt32(int i) => _reader.GetInt32(i);

        public long GetInt64(int i) => _reader.GetInt64(i);

        public string GetName(int i) => _reader.GetName(i);

        public int GetOrdinal(string name) => _reader.GetOrdinal(name);

        public DataTable GetSchemaTable() => _reader.GetSchemaTable();

        public string GetString(int i) => _reader.GetString(i);

        public object GetValue(int i) => _reader.GetValue(i);

        public int GetValues(object[] values) => _reader.GetValues(values);

        public bool IsDBNull(int i) => _reader.IsDBNull(i);

        public bool NextResult() => _reader.NextResult();

        public bool Read() => _reader.Read();

        public T GetValue<T>(string columnName) => DataReaderHelper.GetValue<T>(this, columnName);

        public T GetValue<T>(string columnName, T defaultValue) => DataReaderHelper.GetValue(this, columnName, defaultValue);

        public T? GetNullableValue<T>(string columnName) where T : struct => DataReaderHelper.GetNullableValue<T>(this, columnName);

        public string GetStringValue(string columnName) => DataReaderHelper.GetStringValue(this, columnName);

        /// <summary>The column as a bool; null when it is NULL.</summary>
        public bool? GetNullableBoolValue(string columnName) => DataReaderHelper.GetNullableValue<bool>(this, columnName);

        public Guid GetGuidValue(string columnName) => DataReaderHelper.GetGuidValue(this, columnName);

        public T GetJsonObject<T>(string columnName) => DataReaderHelper.GetJsonObject<T>(this, columnName);
    }
}
