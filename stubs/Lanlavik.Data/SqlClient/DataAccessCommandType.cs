// Stand-in for the maker's framework type Lanlavik.Data.SqlClient.DataAccessCommandType: how a command's text is read
// (the values of System.Data.CommandType, which DataAccessCommand.CommandType takes).
using System.Data;

namespace Lanlavik.Data.SqlClient
{
    public static class DataAccessCommandType
    {
        public const CommandType Text = CommandType.Text;

        public const CommandType StoredProcedure = CommandType.StoredProcedure;

        public const CommandType TableDirect = CommandType.TableDirect;
    }
}
