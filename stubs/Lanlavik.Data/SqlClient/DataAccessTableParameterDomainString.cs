// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessTableParameterDomainString: a table-valued parameter of (DomainId, Value) lines with a text value.
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessTableParameterDomainString
    {
        private static readonly SqlMetaData[] Definition =
        {
            new SqlMetaData("DomainId", SqlDbType.Int),
            new SqlMetaData("Value", SqlDbType.NVarChar, SqlMetaData.Max)
        };

        private readonly List<SqlDataRecord> _lines = new List<SqlDataRecord>();

        public DataAccessTableParameterDomainString(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The SQL table type the lines are sent as (columns DomainId, Value).</summary>
        public string TypeName { get; set; } = "IP.TypeTableDomain_String";

        public void AddLine(int domainId, string value)
        {
            var record = new SqlDataRecord(Definition);
            record.SetInt32(0, domainId);
            if (value == null)
                record.SetDBNull(1);
            else
                record.SetString(1, value);
            _lines.Add(record);
        }

        /// <summary>The structured parameter; no line sends NULL, as SQL Server takes no empty table-valued parameter.</summary>
        public SqlParameter ToSqlParameter()
        {
            return new SqlParameter(Name, SqlDbType.Structured)
            {
                Direction = ParameterDirection.Input,
                TypeName = TypeName,
                Value = _lines.Count == 0 ? null : _lines
            };
        }
    }
}
