// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessTableParameterString: a table-valued parameter
// of text lines (column Value), as the framework's IP.TypeTableXXX types take them (the type name is chosen: IP.TypeTable_String).
using System.Data;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessTableParameterString : DataAccessTableParameterDomain
    {
        private static readonly SqlMetaData[] Definition =
        {
            new SqlMetaData("Value", SqlDbType.NVarChar, SqlMetaData.Max)
        };

        public DataAccessTableParameterString(string name)
            : base(name, "IP.TypeTable_String")
        {
        }

        public void AddLine(string value)
        {
            var record = new SqlDataRecord(Definition);
            if (value == null)
                record.SetDBNull(0);
            else
                record.SetString(0, value);
            AddRecord(record);
        }
    }
}
