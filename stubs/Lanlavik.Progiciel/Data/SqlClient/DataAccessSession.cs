// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.SqlClient.DataAccessSession: creates the commands of a connection and hands their errors to a handler.
using System;
using System.Data;
using System.Globalization;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.Progiciel.Data.SqlClient
{
    public class DataAccessSession : IDisposable
    {
        private DataAccessExceptionHandlerBase _handler;

        /// <summary>A session on the caller's connection, or on a new connection to the current domain's database when none is given.</summary>
        public DataAccessSession(ConnectBase conn, BusinessResult br)
            : this(conn ?? new Lanlavik.Progiciel.Data.Connect(), TransactionScopeOption.Required, br)
        {
        }

        /// <summary>A session on a new connection to the current domain's database.</summary>
        public DataAccessSession(BusinessResult br)
            : this(null, br)
        {
        }

        protected DataAccessSession(ConnectBase conn, TransactionScopeOption scopeOption, BusinessResult br)
        {
            Connection = conn ?? throw new ArgumentNullException(nameof(conn));
            ScopeOption = scopeOption;
            BusinessResult = br;
        }

        public ConnectBase Connection { get; }

        public TransactionScopeOption ScopeOption { get; }

        public BusinessResult BusinessResult { get; }

        public bool IsCompleted { get; private set; }

        /// <summary>The handler the commands of this session report their SQL errors to.</summary>
        /// <summary>A plain session analyses nothing: a SQL error is thrown on to the caller.</summary>
        protected virtual DataAccessExceptionHandlerBase CreateExceptionHandler() => new ThrowingExceptionHandler();

        private sealed class ThrowingExceptionHandler : DataAccessExceptionHandlerBase
        {
            public override bool Analyzes(Microsoft.Data.SqlClient.SqlException exception, BusinessResult businessResult) => true;
        }

        private DataAccessExceptionHandlerBase Handler => _handler ??= CreateExceptionHandler();

        public DataAccessCommand CreateSqlCommand(string commandText)
        {
            Connection.Open();
            return new DataAccessCommand(Connection.CreateSqlCommand(commandText), Handler, BusinessResult, Connection);
        }

        /// <summary>A command whose text is formatted with the arguments.</summary>
        public DataAccessCommand CreateSqlCommand(string commandText, params object[] args)
            => CreateSqlCommand(args == null || args.Length == 0 ? commandText : string.Format(CultureInfo.InvariantCulture, commandText, args));

        public DataAccessCommand CreateStoredProcCommand(string storedProcName)
        {
            DataAccessCommand command = CreateSqlCommand(storedProcName);
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        public void Complete() => IsCompleted = true;

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
