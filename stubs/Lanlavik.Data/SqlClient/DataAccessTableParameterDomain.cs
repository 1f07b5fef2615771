// Stand-in for the maker's framework: the common part of the table-valued parameters of (DomainId, Value) lines.
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.Data.SqlClient
{
    public abstract class DataAccessTableParameterDomain
    {
        private readonly List<SqlDataRecord> _lines = new List<SqlDataRecord>();

        protected DataAccessTableParameterDomain(string name, string typeName)
        {
            Name = name;
            TypeName = typeName;
        }

        public string Name { get; }

        /// <summary>The SQL table type the lines are sent as (columns DomainId, Value).</summary>
        public string TypeName { get; set; }

        public int Count => _lines.Count;

        protected void AddRecord(SqlDataRecord record) => _lines.Add(record);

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
