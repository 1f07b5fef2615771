// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessTableParameterDomainGuid: a table-valued parameter of (DomainId, Value) lines.
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessTableParameterDomainGuid
    {
        private static readonly SqlMetaData[] Definition =
        {
            new SqlMetaData("DomainId", SqlDbType.Int),
            new SqlMetaData("Value", SqlDbType.UniqueIdentifier)
        };

        private readonly List<SqlDataRecord> _lines = new List<SqlDataRecord>();

        public DataAccessTableParameterDomainGuid(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The SQL table type the lines are sent as (columns DomainId, Value).</summary>
        public string TypeName { get; set; } = "IP.TypeTableDomain_Guid";

        public int Count => _lines.Count;

        public void AddLine(int domainId, Guid value)
        {
            var record = new SqlDataRecord(Definition);
            record.SetInt32(0, domainId);
            record.SetGuid(1, value);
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
