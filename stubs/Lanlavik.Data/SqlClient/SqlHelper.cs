// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.SqlHelper: server-level SQL work (data sources, stored procedures).
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Lanlavik.Data.SqlClient
{
    public class SqlHelper
    {
        public SqlHelper() : this(string.Empty) { }

        public SqlHelper(string dataSource)
        {
            DataSource = dataSource;
        }

        public string DataSource { get; }

        /// <summary>The data sources of the settings' connection strings.</summary>
        public static List<string> GetDataSources()
        {
            var sources = new List<string>();
            foreach (string connectionString in new[] { ConnectBase.DefaultConnectionString, ConnectBase.AdministrationConnectionString })
            {
                if (string.IsNullOrEmpty(connectionString))
                    continue;
                string source = new SqlConnectionStringBuilder(connectionString).DataSource;
                if (!string.IsNullOrEmpty(source) && !sources.Contains(source))
                    sources.Add(source);
            }
            return sources;
        }

        /// <summary>Runs a stored procedure in the given database with an administration connection.</summary>
        public int ExecuteStoredProcedure(string databaseName, string storedProcedureName, params SqlParameter[] parameters)
        {
            using (var connect = new ConnectBase(DataSource, databaseName, ConnectionType.Administration))
            {
                connect.Open();
                using (SqlCommand command = connect.CreateSqlCommand(storedProcedureName))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    if (parameters != null)
                        command.Parameters.AddRange(parameters);
                    return command.ExecuteNonQuery();
                }
            }
        }
    
        /// <summary>Runs a stored procedure; a SQL error is read into the returned result instead of thrown.</summary>
        public BusinessResult ExecuteStoredProcedureWithBusinessResult(string databaseName, string storedProcedureName, params SqlParameter[] parameters)
        {
            var result = new BusinessResult();
            try
            {
                ExecuteStoredProcedure(databaseName, storedProcedureName, parameters);
            }
            catch (SqlException e)
            {
                foreach (SqlBusinessViolation violation in SqlExceptionHandler.Analyze(e, result).SqlBusinessViolations)
                    result.AddError(violation.ErrorNumber, violation.ErrorMessage);
            }
            return result;
        }

        /// <summary>The compatibility level of a database.</summary>
        public int DatabaseCompatibilityLevel(string databaseName)
        {
            try
            {
                using (var connect = new ConnectBase(DataSource, "master", ConnectionType.Administration))
                {
                    connect.Open();
                    using (SqlCommand command = connect.CreateSqlCommand("SELECT compatibility_level FROM sys.databases WHERE name = @name"))
                    {
                        command.Parameters.AddWithValue("@name", databaseName);
                        return System.Convert.ToInt32(command.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (SqlException e)
            {
                throw new SqlHelperException("The compatibility level of " + databaseName + " could not be read.", e);
            }
        }
    }
}
