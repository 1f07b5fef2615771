/*
 * Presents rows produced by a subclass as a forward-only IDataReader over a fixed column list. The
 * subclass implements NextRow, which returns one object array per row in column order, or null
 * when there are no more rows. Read stores that array as the current row, and every getter reads
 * from it by ordinal; the typed getters are plain casts of GetValue. The constructor indexes the
 * column names once and calls NextResult, so the reader starts on its single result set. Close
 * drops the current row, and Dispose treats the cleared name index as its already-disposed mark.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace Lanlavik.PV.Common
{
  public abstract class DataReaderBaseWrapper : IDataReader
  {
    readonly List<DataReaderColumn> _columns;

    /// <summary>
    /// Maps each exact column name to its ordinal. Dictionary.Add in the constructor throws if two
    /// columns share a name, and Dispose sets this to null.
    /// </summary>
    Dictionary<string, int> _columnNamesIndex;
    int _currentResult;
    object[] _current;

    bool _isClosed;

    /// <summary>
    /// Called once per Read. It returns values indexed like ColumnDefinitions, or null to end
    /// reading.
    /// </summary>
    protected abstract object[] NextRow();

    public IReadOnlyList<DataReaderColumn> ColumnDefinitions
    {
      get
      {
        return _columns;
      }
    }

    /// <remarks> The Current Row Index may NOT directly correspond to the number of the underlying relational dataset rows that Read() has examined so far.
    /// For example, a subclass child of DataReaderBaseWrapper may start the 
    /// Read() method by doing a Read() on the parent dataset, and then do another Read() over the child dataset, and
    /// discard the child (ie do not return) when needed
    /// </remarks>
    public int CurrentRow { get; private set; }



    protected DataReaderBaseWrapper(List<DataReaderColumn> columns)
    {
      this._columns = columns;
      this._columnNamesIndex = new Dictionary<string, int>();
      for (var i = 0; i < this._columns.Count; i++)
      {
        this._columnNamesIndex.Add(this._columns[i].Name, i);
      }
      this.CurrentRow = -1;
      this._currentResult = -1;
      this._isClosed = false;
      // This moves _currentResult from -1 to 0, so this call returns true and any later NextResult
      // returns false. Only one result set is ever exposed.
      this.NextResult();
    }

    ~DataReaderBaseWrapper()
    {
      Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (this._columnNamesIndex == null)
        return;   // on peut appelé Dispose de manière idempotente, ceci veut dire que le dispose a déjà été fait
      Close();
      this._columnNamesIndex = null;
    }

    /// <summary>
    /// Liberation des ressources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    public void Close()
    {
      this._current = null;
      this._isClosed = true;
    }

    public int Depth
    {
      get
      {
        return 0;
      }
    }

    public DataTable GetSchemaTable()
    {
      throw new NotSupportedException();
    }

    public bool IsClosed
    {
      get
      {
        return this._isClosed;
      }
    }

    public bool NextResult()
    {
      this._currentResult++;
      this.CurrentRow = -1;
      return this._currentResult < 1;
    }

    public bool Read()
    {
      // The counter advances before NextRow, so the first row read is row 0. It also advances on
      // the final call that returns false.
      this.CurrentRow++;
      this._current = NextRow();
      return this._current != null;
    }

    public int RecordsAffected
    {
      get
      {
        return -1;
      }
    }

    public int FieldCount
    {
      get
      {
        return this._columns.Count;
      }
    }

    public bool GetBoolean(int i)
    {
      return (bool)GetValue(i);
    }

    public byte GetByte(int i)
    {
      return (byte)GetValue(i);
    }

    public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
    {
      var value = GetValue(i);
      System.IO.Stream srcStr;
      if (value is System.IO.Stream)
      {
        srcStr = (System.IO.Stream)value;
        if (buffer == null)
        {
          // A null buffer asks only for the total length, so the caller can size its buffer before
          // a real read.
          return srcStr.Length;
        }
        // The stream is positioned at fieldOffset and then read for at most length bytes. The
        // count actually read is returned.
        srcStr.Position = fieldOffset;
        return srcStr.Read(buffer, bufferoffset, length);
      }
      else
      {
        var srcAr = (byte[])GetValue(i);
        if (buffer == null)
        {
          return srcAr.Length;
        }
        // Copies what remains after fieldOffset, capped by length. A 10-byte array with offset 4
        // and length 8 gives Min(8, 6) = 6 bytes copied.
        int nbCopied = System.Math.Min(length, (int)(srcAr.Length - fieldOffset));
        Array.Copy(srcAr, fieldOffset, buffer, bufferoffset, nbCopied);
        return nbCopied;
      }
    }

    public char GetChar(int i)
    {
      return (char)GetValue(i);
    }

    public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
    {
      var srcAr = (char[])GetValue(i);
      if (buffer == null)
      {
        return srcAr.Length;
      }
      // Same capping as GetBytes, applied to a char array value.
      int nbCopied = System.Math.Min(length, (int)(srcAr.Length - fieldoffset));
      Array.Copy(srcAr, fieldoffset, buffer, bufferoffset, nbCopied);
      return nbCopied;
    }

    public IDataReader GetData(int i)
    {
      throw new NotSupportedException();
    }

    public string GetDataTypeName(int i)
    {
      throw new NotSupportedException();
    }

    public DateTime GetDateTime(int i)
    {
      return (DateTime)GetValue(i);
    }

    public decimal GetDecimal(int i)
    {
      return (decimal)GetValue(i);
    }

    public double GetDouble(int i)
    {
      return (double)GetValue(i);
    }

    public virtual Type GetFieldType(int i)
    {
      return this._columns[i].ColType;
    }

    public float GetFloat(int i)
    {
      return (float)GetValue(i);
    }

    public Guid GetGuid(int i)
    {
      return (Guid)GetValue(i);
    }

    public short GetInt16(int i)
    {
      return (short)GetValue(i);
    }

    public int GetInt32(int i)
    {
      return (int)GetValue(i);
    }

    public Int64 GetInt64(int i)
    {
      return (Int64)GetValue(i);
    }

    public string GetName(int i)
    {
      return this._columns[i].Name;
    }

    public int GetOrdinal(string name)
    {
      int ordinal;
      // Tries an exact-case match first, then a case-insensitive linear scan. For example,
      // "nomprop" finds a column named "NOMPROP". Returns -1 when no name matches.
      if (this._columnNamesIndex.TryGetValue(name, out ordinal))
      {
        return ordinal;
      }
      ordinal = 0;
      name = name.ToUpperInvariant();
      while ((ordinal < this.FieldCount) && (this.GetName(ordinal).ToUpperInvariant() != name))
      {
        ordinal++;
      }
      if (ordinal == this.FieldCount)
        return -1;
      return ordinal;
    }

    public string GetString(int i)
    {
      return (string)GetValue(i);
    }

    public object GetValue(int i)
    {
      return this._current[i];
    }

    public int GetValues(object[] values)
    {
      // Copies only as many values as both arrays can hold, in column order, and returns that
      // count.
      int nb = (int)Lanlavik.Math.Min(values.Length, this._current.Length);
      for (var i = 0; i < nb; i++)
      {
        values[i] = GetValue(i);
      }
      return nb;
    }

    public bool IsDBNull(int i)
    {
      // A row may hold either null or DBNull.Value for a missing value, and both count as database
      // null here.
      return this._current[i] == null || this._current[i] == DBNull.Value;
    }

    public object this[string name]
    {
      get
      {
        return GetValue(GetOrdinal(name));
      }
    }

    public object this[int i]
    {
      get
      {
        return GetValue(i);
      }
    }
  }
}
