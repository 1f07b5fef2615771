// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessTableParameterDomainString: a table-valued parameter of (DomainId, Value) lines with a text value.
using System.Data;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessTableParameterDomainString : DataAccessTableParameterDomain
    {
        private static readonly SqlMetaData[] Definition =
        {
            new SqlMetaData("DomainId", SqlDbType.Int),
            new SqlMetaData("Value", SqlDbType.NVarChar, SqlMetaData.Max)
        };

        public DataAccessTableParameterDomainString(string name)
            : base(name, "IP.TypeTableDomain_String")
        {
        }

        public void AddLine(int domainId, string value)
        {
            var record = new SqlDataRecord(Definition);
            record.SetInt32(0, domainId);
            if (value == null)
                record.SetDBNull(1);
            else
                record.SetString(1, value);
            AddRecord(record);
        }
    }
}
