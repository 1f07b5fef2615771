// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessTableParameterGuid: a table-valued parameter
// of Guid lines (the id list type).
using System;
using System.Data;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessTableParameterGuid : DataAccessTableParameterDomain
    {
        private static readonly SqlMetaData[] Definition =
        {
            new SqlMetaData("Id", SqlDbType.UniqueIdentifier)
        };

        public DataAccessTableParameterGuid(string name)
            : base(name, "PV_System.guidlist")
        {
        }

        public void AddLine(Guid value)
        {
            var record = new SqlDataRecord(Definition);
            record.SetGuid(0, value);
            AddRecord(record);
        }
    }
}
