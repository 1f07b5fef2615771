// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessTableParameterDomainGuid: a table-valued parameter of (domain id, guid) lines, of SQL type IP.TypeTableDomain_Guid.
using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessTableParameterDomainGuid
    {
        private readonly DataTable _table;

        public DataAccessTableParameterDomainGuid(string name)
        {
            Name = name;
            _table = new DataTable();
            _table.Columns.Add("DomainId", typeof(int));
            _table.Columns.Add("Id", typeof(Guid));
        }

        /// <summary>The parameter name, as the query names it (e.g. "@ActionIds").</summary>
        public string Name { get; }

        public void AddLine(int domainId, Guid id) => _table.Rows.Add(domainId, id);

        /// <summary>The structured parameter sent to SQL Server.</summary>
        public SqlParameter ToSqlParameter() => new SqlParameter(Name, SqlDbType.Structured) { TypeName = "IP.TypeTableDomain_Guid", Value = _table };
    }
}
