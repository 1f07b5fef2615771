// Stand-in for the maker's framework class Lanlavik.Data.DataAccessCommand: a SQL command and its parameters, run through Microsoft.Data.SqlClient.
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data
{
    public class DataAccessCommand
    {
        public DataAccessCommand()
            : this(string.Empty)
        {
        }

        public DataAccessCommand(string commandText)
        {
            Command = new SqlCommand(commandText);
        }

        /// <summary>The SqlClient command the text and parameters are held in.</summary>
        public SqlCommand Command { get; }

        public string CommandText
        {
            get => Command.CommandText;
            set => Command.CommandText = value;
        }

        public SqlParameterCollection Parameters => Command.Parameters;
    }
}
