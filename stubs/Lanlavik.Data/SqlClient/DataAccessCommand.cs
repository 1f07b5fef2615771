// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.DataAccessCommand: a SQL command of a session, run through Microsoft.Data.SqlClient.
using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public class DataAccessCommand : IDisposable
    {
        private readonly DataAccessExceptionHandlerBase _exceptionHandler;
        private readonly BusinessResult _businessResult;

        public DataAccessCommand(SqlCommand command, DataAccessExceptionHandlerBase exceptionHandler, BusinessResult businessResult)
            : this(command, exceptionHandler, businessResult, null)
        {
        }

        /// <summary>A command of a session over the given connection, which <see cref="Connection"/> hands on.</summary>
        public DataAccessCommand(SqlCommand command, DataAccessExceptionHandlerBase exceptionHandler, BusinessResult businessResult, ConnectBase connection)
        {
            SqlCommand = command ?? throw new ArgumentNullException(nameof(command));
            _exceptionHandler = exceptionHandler;
            _businessResult = businessResult;
            Connection = connection;
        }

        /// <summary>The underlying command.</summary>
        public SqlCommand SqlCommand { get; }

        public SqlParameterCollection Parameters => SqlCommand.Parameters;

        public string CommandText { get => SqlCommand.CommandText; set => SqlCommand.CommandText = value; }

        public CommandType CommandType { get => SqlCommand.CommandType; set => SqlCommand.CommandType = value; }

        public int CommandTimeout { get => SqlCommand.CommandTimeout; set => SqlCommand.CommandTimeout = value; }

        public int TimeOut { get => SqlCommand.CommandTimeout; set => SqlCommand.CommandTimeout = value; }

        /// <summary>The connection of the session the command was made in (callers run their next queries on it).</summary>
        public ConnectBase Connection { get; }

        public static implicit operator SqlCommand(DataAccessCommand command) => command?.SqlCommand;

        /// <summary>Sets a parameter by name, adding it when absent; null is sent as DBNull.</summary>
        public void SetParam(string name, object value)
        {
            object dbValue = value ?? DBNull.Value;
            if (SqlCommand.Parameters.Contains(name))
                SqlCommand.Parameters[name].Value = dbValue;
            else
                SqlCommand.Parameters.AddWithValue(name, dbValue);
        }

        /// <summary>Sets a parameter by name as the overload above, the value given as T.</summary>
        public void SetParam<T>(string name, T value)
        {
            SetParam(name, (object)value);
        }

        /// <summary>Adds a table-valued parameter, or replaces the one of the same name.</summary>
        public void SetParam(DataAccessTableParameterDomain tableParameter)
        {
            if (SqlCommand.Parameters.Contains(tableParameter.Name))
                SqlCommand.Parameters.RemoveAt(tableParameter.Name);
            SqlCommand.Parameters.Add(tableParameter.ToSqlParameter());
        }

        public void ClearParams() => SqlCommand.Parameters.Clear();

        public DataAccessReaderResult ExecuteReader() => Run(() => new DataAccessReaderResult(SqlCommand.ExecuteReader(), _businessResult));

        public DataAccessReaderResult ExecuteReader(CommandBehavior behavior) => Run(() => new DataAccessReaderResult(SqlCommand.ExecuteReader(behavior), _businessResult));

        public DataAccessReaderResult ExecuteReader(DataAccessCommandBehaviors behaviors) => ExecuteReader((CommandBehavior)behaviors);

        public DataAccessNonQueryResult ExecuteNonQuery() => Run(() => new DataAccessNonQueryResult(_businessResult) { CommandResult = SqlCommand.ExecuteNonQuery() })
            ?? new DataAccessNonQueryResult(_businessResult);

        public DataAccessScalarResult ExecuteScalar() => Run(() => new DataAccessScalarResult(SqlCommand.ExecuteScalar(), _businessResult))
            ?? new DataAccessScalarResult(null, _businessResult);

        /// <summary>Runs the command; a SQL error goes to the session's handler, which tells whether it is thrown on.</summary>
        private T Run<T>(Func<T> action) where T : class
        {
            try
            {
                return action();
            }
            catch (SqlException e) when (_exceptionHandler != null)
            {
                if (_exceptionHandler.Analyzes(e, _businessResult))
                    throw;
                return null;
            }
        }

        public void Dispose()
        {
            SqlCommand.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
