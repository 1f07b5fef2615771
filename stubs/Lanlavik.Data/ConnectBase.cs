// Stand-in for the maker's framework class Lanlavik.Data.ConnectBase: a SQL Server connection built from the settings.
using System;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data
{
    public class ConnectBase : IDisposable
    {
        /// <summary>Connection string of the SQL Server named in settings; the program start sets it.</summary>
        public static string DefaultConnectionString { get; set; } = string.Empty;

        /// <summary>Connection string used for the administration connections; the default one when not set.</summary>
        public static string AdministrationConnectionString { get; set; }

        public ConnectBase() : this(string.Empty, string.Empty, ConnectionType.User) { }

        public ConnectBase(string dataSource, string databaseName, ConnectionType connectionType)
        {
            string baseString = (connectionType == ConnectionType.Administration || connectionType == ConnectionType.MaintenancePv) && !string.IsNullOrEmpty(AdministrationConnectionString)
                ? AdministrationConnectionString : DefaultConnectionString;
            var builder = new SqlConnectionStringBuilder(baseString ?? string.Empty);
            if (!string.IsNullOrEmpty(dataSource))
                builder.DataSource = dataSource;
            if (!string.IsNullOrEmpty(databaseName))
                builder.InitialCatalog = databaseName;
            ConnectionType = connectionType;
            CurrentConnection = new SqlConnection(builder.ConnectionString);
        }

        public ConnectionType ConnectionType { get; }

        public SqlConnection CurrentConnection { get; }

        /// <summary>Name of the database the connection is on.</summary>
        public string CurrentDatabase => CurrentConnection.Database;

        public void Open()
        {
            if (CurrentConnection.State != System.Data.ConnectionState.Open)
                CurrentConnection.Open();
        }

        public void Close() => CurrentConnection.Close();

        public SqlCommand CreateSqlCommand(string commandText) => new SqlCommand(commandText, CurrentConnection);

        public void Dispose()
        {
            CurrentConnection.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
