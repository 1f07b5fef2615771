// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessTableParameterDomainGuid: a table-valued parameter of (DomainId, Value) lines.
using System;
using System.Data;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessTableParameterDomainGuid : DataAccessTableParameterDomain
    {
        private static readonly SqlMetaData[] Definition =
        {
            new SqlMetaData("DomainId", SqlDbType.Int),
            new SqlMetaData("Value", SqlDbType.UniqueIdentifier)
        };

        public DataAccessTableParameterDomainGuid(string name)
            : base(name, "IP.TypeTableDomain_Guid")
        {
        }

        public void AddLine(int domainId, Guid value)
        {
            var record = new SqlDataRecord(Definition);
            record.SetInt32(0, domainId);
            record.SetGuid(1, value);
            AddRecord(record);
        }
    }
}
