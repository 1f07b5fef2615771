using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
  /// <summary>
  /// Forward-only reader over rows already held in memory, one object array a row, in the order of the columns given.
  /// </summary>
  public class DataReaderWrapper : DataReaderBaseWrapper
  {
    readonly IEnumerator<object[]> _rows;

    public DataReaderWrapper(IEnumerable<object[]> rows, List<DataReaderColumn> columns)
      : base(columns)
    {
      _rows = rows.GetEnumerator();
    }

    protected override object[] NextRow()
    {
      return _rows.MoveNext() ? _rows.Current : null;
    }
  }
}
