/*
 * Runs the database side of an upgrade. It reads and writes extended properties such as the PV and
 * IP schema versions, IsUpgraded and DataSetLabel. It calls PV_System procedures that copy data
 * from a standard database into the target, switch constraints and change tracking, check, rename
 * and delete. It also attaches and detaches databases, runs integrity checks and purges old rows.
 * Most methods wrap one command in a DataAccessSession bound to a BusinessResult, turn each row
 * the procedure returns into an error on that result, and mark the session complete only when the
 * result is still successful. Methods either use the ConnectBase the caller passes or open their
 * own admin connection through DalHelper.
 */
namespace Lanlavik.PV.Core.Upgrade
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.Diagnostics;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Sync;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Progiciel.Data.Licence;
    using Lanlavik.Progiciel.ServiceModel;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Threading;
    using Lanlavik.PV.Common;
    using Trace = Lanlavik.Diagnostics.Trace;

    /// <summary>
    /// GetUpgradeParams is the only instance member; every other method is static and holds no
    /// state between calls, so each call depends only on its arguments and the connection it uses
    /// or opens.
    /// </summary>
    public class UpgradeDatabaseDalService : IUpgradeDatabaseDalService
    {
        #region Constants

        /// <summary>
        /// Timeout for the long upgrade procedures and queries. It is assigned both to
        /// DataAccessCommand.TimeOut and to SqlCommand.CommandTimeout, and the latter counts
        /// seconds, so 660 is eleven minutes there.
        /// </summary>
        private const int _commandTimeout = 660;
        /// <summary>
        /// A larger timeout, used only by SetDatabaseContraintMode and CheckConstraints, which go
        /// through every constrained table.
        /// </summary>
        private const int _constraintsCommandTimeOut = 3200;

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens a plain Connect, not the admin connection the other readers use, and returns the
        /// name of the database it lands on, or null when opening fails with a SqlException.
        /// </summary>
        public static string GetDatabaseName()
        {
            string databaseName = null;

            try
            {
                // The connection is disposed as soon as the name has been read; only the string
                // leaves this block.
                using (Connect connect = new Connect())
                {
                    databaseName = connect.CurrentDatabase;
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught; any other exception thrown while connecting reaches
                // the caller. After a SqlException the method returns the initial null.
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "GetDatabaseName() erreur : {0}", ex.Message));
            }

            return databaseName;
        }

        /// <summary>
        /// Reads the 'Version' extended property attached to the PV schema of the database reached
        /// by the default admin connection. Failures are expected to be recorded on the returned
        /// result rather than thrown.
        /// </summary>
        public static BusinessResult<string> GetDatabaseVersion()
        {
            // fn_listextendedproperty with level0 type SCHEMA and name PV and no lower levels
            // selects only properties set on the schema itself, not on its tables or columns.
            string query = "select value from fn_listextendedproperty('Version', 'SCHEMA', 'PV', null, null, null, null)";
            BusinessResult<string> result = new BusinessResult<string>();

            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight())
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        // ExecuteScalar gives the first column of the first row, which is the
                        // property value converted to a string.
                        result.Value = command.ExecuteScalar().CommandResultAsString;
                    }

                    // The session is marked complete only when the command left no violation on
                    // the result; otherwise it is disposed without Complete.
                    if (!result.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same read as GetDatabaseVersion, but for the IP schema and on an explicitly named server
        /// and database rather than the default connection.
        /// </summary>
        public static BusinessResult<string> GetToolsVersion(string dataSource, string databaseName)
        {
            string query = "select value from fn_listextendedproperty('Version', 'SCHEMA', 'IP', null, null, null, null)";
            BusinessResult<string> result = new BusinessResult<string>();

            // The caller's data source and database name pick the target, so this can read a
            // database other than the one the service is configured for.
            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight(dataSource, databaseName))
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        result.Value = command.ExecuteScalar().CommandResultAsString;
                    }

                    if (!result.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the IsUpgraded property through PV_System.UpdateIsUpgradedProperty on the caller's
        /// connection. Exceptions are caught here instead of propagating: with retry set, one
        /// delayed second attempt follows; without it the exception message becomes an error on the
        /// result.
        /// </summary>
        public static BusinessResult UpdateIsUpgradedProperty(ConnectBase connect, string isUpgradedValue, bool retry = true)
        {
            string procedureName = "PV_System.UpdateIsUpgradedProperty";
            BusinessResult result = new BusinessResult();

            try
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
                {
                    using (DataAccessCommand sqlCommand = session.CreateSqlCommand(procedureName))
                    {
                        sqlCommand.CommandType = DataAccessCommandType.StoredProcedure;

                        // Null or empty becomes the four-letter text "null", so the procedure
                        // always receives a non-empty string. DeleteIsUpgradedProperty depends on
                        // this path because it passes null.
                        if (string.IsNullOrEmpty(isUpgradedValue))
                        {
                            isUpgradedValue = "null";
                        }


                        // The value is always sent as a string parameter, so callers pass any flag
                        // value already formatted as text.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@IsUpgradedValue", isUpgradedValue));
                        sqlCommand.ExecuteNonQuery();
                    }

                    // IsSuccess gates Complete, so a session whose handler recorded an error is
                    // left incomplete.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Echec UpdateIsUpgradedProperty : {0} {1}",
                                            string.IsNullOrEmpty(ex.Message) ? string.Empty : ex.Message,
                                            string.IsNullOrEmpty(ex.StackTrace) ? string.Empty : ex.StackTrace));
                // retry is false only on the second attempt made through the string overload
                // below, so at most two attempts happen per call: the first, a 60-second wait,
                // then one more.
                if (!retry)
                {
                    // The error is added with code 0 and the exception message; the stack trace
                    // goes only to the trace output written above.
                    result.AddError(0, ex.Message);
                    return result;
                }
                Trace.WriteLine("Relance UpdateIsUpgradedProperty dans 60s");
                Thread.Sleep(60000);
                // On any exception the call waits 60 seconds and retries once through the overload
                // below. That overload opens a new admin connection to the same data source and
                // database, so the retry never reuses the connection that just failed. A retry
                // that also throws returns its error in the result.
                return UpdateIsUpgradedProperty(connect.CurrentConnection.DataSource, connect.CurrentConnection.Database, isUpgradedValue, false);
            }

            return result;
        }

        /// <summary>
        /// Opens the default admin connection and clears IsUpgraded by sending a null value, which
        /// the connection overload turns into the text "null". It returns only the success flag, so
        /// the error details in the result are dropped.
        /// </summary>
        public static bool DeleteIsUpgradedProperty()
        {
            BusinessResult result;
            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight())
            {
                // retry keeps its default of true, so a failure here can block the caller for the
                // 60-second wait before the second attempt.
                result = UpdateIsUpgradedProperty(connect, null);
            }
            return result.IsSuccess;
        }

        /// <summary>
        /// Opens a fresh admin connection to the named server and database and delegates to the
        /// connection overload. The retry path of that overload calls back into this method with
        /// retry false, which is why a failed first attempt gets a new connection.
        /// </summary>
        public static BusinessResult UpdateIsUpgradedProperty(string dataSource, string databaseName, string isUpgradedValue, bool retry = true)
        {
            BusinessResult result;
            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight(dataSource, databaseName))
            {
                // The connection is disposed when this block ends, so the inner call must finish
                // all its work, including any retry, before returning.
                result = UpdateIsUpgradedProperty(connect, isUpgradedValue, retry);
            }

            return result;
        }

        /// <summary>
        /// Mets à jour le label Dataset
        /// </summary>
        public static BusinessResult UpdateReferentialDatabaseDataSetLabel(ConnectBase connect, int referentialDomainId)
        {
            // Rewrites the database-level DataSetLabel property, but only when the given domain is
            // present and activated in IP.Domain and a non-empty DataSetLabel property already
            // exists. In every other case the batch does nothing and the result stays successful.
            BusinessResult result = new BusinessResult();

            // sp_updateextendedproperty is called with no level arguments, so it changes the
            // property on the database itself. It can only update an existing property, which is
            // why the batch first checks for one with a non-empty value.
            String query = @"   IF EXISTS (SELECT IP.Domain.Id FROM IP.Domain WHERE IP.Domain.Id = @LanlavikDomainId and IP.Domain.IsActivated = 1)
                                BEGIN
                                    IF EXISTS (Select 1 From sys.extended_properties where name = 'DataSetLabel' and value <> '')
                                    BEGIN
                                        exec sys.sp_updateextendedproperty @name='DataSetLabel', @value=@DataSetLabel;
                                    END
                                END";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", referentialDomainId));
                    // The new label comes from SyncHelper for the current application and the same
                    // domain id, so it is computed in .NET and only written by the SQL batch.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@DataSetLabel", SyncHelper.GetSyncDataSetLabel(ServiceContext.Current.RadicalApplication, referentialDomainId)));
                    command.ExecuteNonQuery();
                }
                // A failed update leaves the session incomplete; nothing here retries or traces
                // the failure.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Sets version properties on a separate geographic database by running a SQL script stored
        /// as a manifest resource in the PV.Res.Unlocalized.Service assembly, with pAppName and
        /// pVersion passed in as script variables.
        /// </summary>
        public static void UpdateDatabaseGeoVersion(string dataSource, string databaseGeoName, string databaseGeoVersion)
        {
            // The admin connection is opened on the geo database, but only its DataSource is used
            // below; the script itself runs through SqlHelper against databaseGeoName.
            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight(dataSource, databaseGeoName))
            {
                try
                {
                    // Contains is ordinal and case-sensitive, so the resource name must hold this
                    // exact spelling, odd casing included. When several names match, the first one
                    // listed is used.
                    string scriptResourceUpdateVersion = Assembly.Load("PV.Res.Unlocalized.Service").GetManifestResourceNames().FirstOrDefault(item => item.Contains("UpdateDBGEoExtendedProperties.sql"));

                    // With no matching resource nothing is executed, yet the success line below is
                    // still traced.
                    if (scriptResourceUpdateVersion != null)
                    {
                        Dictionary<string, string> scriptVariables = new Dictionary<string, string>();
                        scriptVariables.Add("pAppName", "IS-PV");
                        scriptVariables.Add("pVersion", databaseGeoVersion);

                        // SqlHelper is built from the server name alone; the target database is
                        // passed on each call.
                        SqlHelper sqlHelper = new SqlHelper(connect.CurrentConnection.DataSource);
                        sqlHelper.ExecuteScriptResource(databaseGeoName, "PV.Res.Unlocalized.Service.dll", scriptResourceUpdateVersion, scriptVariables);
                    }

                    // Only SqlException is caught below; an assembly that cannot be loaded or any
                    // other exception type reaches the caller.
                    Trace.WriteLine("Geo DB Extended Properties Updated");
                }
                catch (SqlException ex)
                {
                    // The fail of script GeoDB will be display in console
                    Trace.WriteLine("Upgrade Geo DB Extended Properties Failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Switches constraints on or off through PV_System.SetDatabaseConstraintMode, with the
        /// flag passed as a small integer. The procedure reports failures as rows of TableName and
        /// ErrorMessage instead of raising them.
        /// </summary>
        public static BusinessResult SetDatabaseContraintMode(ConnectBase connect, short isContraintActive)
        {
            BusinessResult result = new BusinessResult();
            string procedureName = "PV_System.SetDatabaseConstraintMode";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(procedureName))
                {
                    // Uses the longer constraint timeout because the procedure handles the
                    // constraints of the whole database in one call.
                    sqlCommand.TimeOut = _constraintsCommandTimeOut;
                    sqlCommand.CommandType = DataAccessCommandType.StoredProcedure;
                    sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsConstraintActive", isContraintActive));

                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        // Every returned row becomes its own error, so three failing tables give
                        // three errors and leave the session incomplete.
                        while (reader.Read())
                        {
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur de désactivation de contrainte. Table : {0}, Erreur : {1}",
                                SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }

                // Complete is reached only when no error row came back and the session handler
                // recorded nothing.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Disables change tracking on the named tables by sending the names as a table-valued
        /// parameter to PV_System.DesactivateChangeTrackingTables.
        /// </summary>
        public static BusinessResult DesactivateChangeTrackingTables(ConnectBase connect, List<string> tablesToDesactivate)
        {
            string procedureName = "PV_System.DesactivateChangeTrackingTables";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(procedureName))
                {
                    sqlCommand.CommandType = DataAccessCommandType.StoredProcedure;
                    // The whole list travels as one table-valued parameter, so one call handles
                    // all tables regardless of the count.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringTableParameter("@DesactivateChangeTrackingTables", tablesToDesactivate));

                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        // Only the first returned row is read, so several failing tables still
                        // yield a single error that names the first.
                        if (reader.Read())
                        {
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur lors de la désactivation du Change Tracking sur la table. Table : {0}, Erreur : {1}",
                                 SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                 SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the table names that PV_System.GetPVTablesToUpdate lists for a domain. The list
        /// starts empty, so a procedure that returns no rows gives an empty list, not null.
        /// </summary>
        public static BusinessResult<List<string>> GetPVTablesToUpdate(string databaseName, string lanlavikDomainId)
        {
            string procedureName = "PV_System.GetPVTablesToUpdate";
            BusinessResult<List<string>> result = new BusinessResult<List<string>>();
            result.Value = new List<string>();

            // Opens Connect on the named database instead of an admin ConnectBase, so this call
            // runs with the ordinary connection's rights.
            using (Connect connect = new Connect(databaseName))
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
                {
                    using (DataAccessCommand sqlCommand = session.CreateSqlCommand(procedureName))
                    {
                        sqlCommand.CommandType = DataAccessCommandType.StoredProcedure;
                        // The domain id goes to the procedure as a string parameter, unlike
                        // UpdateUsersFormat and UpdateCities, which take it as an int.
                        sqlCommand.TimeOut = _commandTimeout;
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@LanlavikDomainId", lanlavikDomainId));

                        using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The column is read as "tableName" in lower camel case, while the
                                // error rows elsewhere use "TableName".
                                result.Value.Add(SqlQueryService.GetStringFromDataReader(reader, "tableName"));
                            }
                        }
                    }
                    // Complete is called without checking the result, unlike most methods here.
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs PV_System.DeleteSystemData with a plain SqlCommand on the caller's connection. No
        /// DataAccessSession wraps it, so nothing marks a session complete, and no code in this
        /// method catches an exception from the procedure.
        /// </summary>
        public static BusinessResult DeleteLanlavikDomainData(ConnectBase connect, List<string> systemTables, string lanlavikDomainId)
        {
            string procedureName = "PV_System.DeleteSystemData";
            BusinessResult result = new BusinessResult();

            // Setting CommandTimeout on a raw SqlCommand makes _commandTimeout count in seconds.
            using (SqlCommand command = connect.CreateSqlCommand(procedureName))
            {
                command.CommandTimeout = _commandTimeout;
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@LanlavikDomainId", lanlavikDomainId));
                // The system tables are sent as a table-valued parameter, the same shape
                // InsertPVData receives.
                command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@SystemTables", systemTables));

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // A returned row is read as an error description; only the first row is turned
                    // into an error.
                    if (reader.Read())
                    {
                        string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur lors de la suppression des données système de la table. Table : {0}, Erreur : {1}",
                            SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                            SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                        result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as DeleteLanlavikDomainData: a plain SqlCommand on the caller's connection,
        /// no session, and only the first error row reported.
        /// </summary>
        public static BusinessResult DeleteExternalServicesData(ConnectBase connect)
        {
            string procedureName = "PV_System.DeleteExternalServicesData";
            BusinessResult result = new BusinessResult();

            using (SqlCommand command = connect.CreateSqlCommand(procedureName))
            {
                command.CommandTimeout = _commandTimeout;
                command.CommandType = CommandType.StoredProcedure;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur lors de la suppression des données ExternalServices de la table. Table : {0}, Erreur : {1}",
                             SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                             SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                        result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Third of the raw SqlCommand deletes: PV_System.DeleteACLData takes no parameters and
        /// reports at most one error row.
        /// </summary>
        public static BusinessResult DeleteACLData(ConnectBase connect)
        {
            string procedureName = "PV_System.DeleteACLData";
            BusinessResult result = new BusinessResult();

            using (SqlCommand command = connect.CreateSqlCommand(procedureName))
            {
                command.CommandTimeout = _commandTimeout;
                command.CommandType = CommandType.StoredProcedure;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur lors de la suppression des données ACL de la table. Table : {0}, Erreur : {1}",
                             SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                             SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                        result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies system data from the named standard database into the connected one through
        /// PV_System.InsertSystemData, scoped by the domain id. Every error row becomes an error,
        /// and the session is marked complete only when none came back.
        /// </summary>
        public static BusinessResult InsertSystemData(ConnectBase connect, string standardDatabase, string lanlavikDomainId)
        {
            string sp = "PV_System.InsertSystemData";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sp, new object[] { connect }))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@LanlavikDomainId", lanlavikDomainId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@StandardBaseName", standardDatabase));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Unlike the delete methods, all rows are read here, so each failing table
                        // is reported.
                        while (reader.Read())
                        {
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur d'injection des données pv_system dans la table. Table : {0}, Erreur : {1}",
                                SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }

                // One failing table leaves the whole session incomplete, not just that table's
                // part.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// The lanlavikDomainId argument is not sent to this procedure; only the standard database
        /// name is.
        /// </summary>
        public static BusinessResult InsertExternalServicesData(ConnectBase connect, string standardDatabase, string lanlavikDomainId)
        {
            string sp = "PV_System.InsertExternalServicesData";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sp, new object[] { connect }))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;
                    // The standard database name is sent as @StandardBaseName, the same name
                    // InsertSystemData uses.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@StandardBaseName", standardDatabase));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur d'injection des données ExternalServices dans la table. Table : {0}, Erreur : {1}",
                                SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as InsertExternalServicesData for the ACL data: only the standard database
        /// name is sent, and each returned row is one error.
        /// </summary>
        public static BusinessResult InsertACLData(ConnectBase connect, string standardDatabase, string lanlavikDomainId)
        {
            string sp = "PV_System.InsertACLData";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sp, new object[] { connect }))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@StandardBaseName", standardDatabase));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur d'injection des données ACL dans la table. Table : {0}, Erreur : {1}",
                                SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Copies PV schema data from the standard database, passing the domain id, the standard
        /// database name and the system tables list as a table-valued parameter.
        /// </summary>
        public static BusinessResult InsertPVData(ConnectBase connect, string standardDatabase, string lanlavikDomainId, List<string> systemTables)
        {
            string sp = "PV_System.InsertPVData";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sp, new object[] { connect }))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@LanlavikDomainId", lanlavikDomainId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@StandardBaseName", standardDatabase));
                    // The systemTables list goes in as one table-valued parameter; the procedure
                    // receives every name in one call.
                    command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@SystemTables", systemTables));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur lors de l'injection des données du schéma pv. Table : {0}, Erreur : {1}",
                                SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as InsertSystemData for the Outils (tools) tables, through
        /// PV_System.UpdateToolsData with domain id and standard database name.
        /// </summary>
        public static BusinessResult UpdateToolsData(ConnectBase connect, string standardDatabase, string lanlavikDomainId)
        {
            string sp = "PV_System.UpdateToolsData";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sp, new object[] { connect }))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@LanlavikDomainId", lanlavikDomainId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@StandardBaseName", standardDatabase));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur lors de l'injection des données dans les tables Outils. Table : {0}, Erreur : {1}",
                                SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the format tables through PV_System.InsertFormatsData. Its error rows carry a
        /// Step column as well as TableName and ErrorMessage.
        /// </summary>
        public static BusinessResult InsertFormatsData(ConnectBase connect, string standardDatabase, string lanlavikDomainId)
        {
            string sp = "PV_System.InsertFormatsData";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sp, new object[] { connect }))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@LanlavikDomainId", lanlavikDomainId));
                    // This procedure takes the standard database as @StandardDbName, not
                    // @StandardBaseName as the other Insert procedures do.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@StandardDbName", standardDatabase));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The message has three slots: table, step, then error text, filled in
                            // that order from the three columns read below.
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur lors de la mise à jour des tables des formats : {0} lors du {1}, Erreur : {2}",
                                SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                SqlQueryService.GetStringFromDataReader(reader, "Step"),
                                SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Sets Updated to 1 on IP.Licence. The statement has no WHERE clause, so it changes every
        /// row of that table.
        /// </summary>
        public static BusinessResult UpdateIPLicence(ConnectBase connect, int lanlavikDomainId)
        {
            BusinessResult result = new BusinessResult();

            string query = @"UPDATE IP.Licence 
                                                        SET Updated = 1";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query, connect))
                {
                    // Clearing the parameters leaves the command with none, which matches the
                    // query's lack of placeholders.
                    command.Parameters.Clear();
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Calls the IW-Master procedure in POSTCOMPUTE mode for the named database.
        /// </summary>
        public static BusinessResult ActivateRCSIAndLockEscalation(ConnectBase connect, string databaseName)
        {
            return UpdateRCSIAndLockEscalationStatus(connect, databaseName, "POSTCOMPUTE");
        }

        /// <summary>
        /// Calls the same procedure in PRECOMPUTE mode; apart from the mode string the two wrappers
        /// are identical.
        /// </summary>
        public static BusinessResult DesactivateRCSIAndLockEscalation(ConnectBase connect, string databaseName)
        {
            return UpdateRCSIAndLockEscalationStatus(connect, databaseName, "PRECOMPUTE");
        }

        /// <summary>
        /// Runs the cross-database procedure [IW-Master].IW.PSCacheDBValueCompute with the database
        /// name and a mode string. Any row it returns counts as one failure, with the same fixed
        /// message each time.
        /// </summary>
        public static BusinessResult UpdateRCSIAndLockEscalationStatus(ConnectBase connect, string databaseName, string mode)
        {
            // The three-part name reaches a procedure in the IW-Master database, so that database
            // must exist on the same server as the caller's connection.
            string procedureName = "[IW-Master].IW.PSCacheDBValueCompute";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName, connect))
                {
                    command.TimeOut = _commandTimeout;
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@eDBName", databaseName));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@eMode", mode));
                    command.CommandType = DataAccessCommandType.StoredProcedure;

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Returned rows carry no details that are read; two rows give two
                        // identical error messages.
                        while (reader.Read())
                        {
                            string erroLabel = "Erreur lors de l'activation du mode READ_COMMITTED_SNAPSHOT et du LockEscalation";
                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                    // Complete is called inside the command's using block, before the command is
                    // disposed, but still only after the reader has been closed.
                    if (result.IsSuccess) session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs PV_System.UpdateUsersFormats for an int domain id. No rows are read, so any failure
        /// must come through the session's exception handler into result.
        /// </summary>
        public static BusinessResult UpdateUsersFormat(ConnectBase connect, int lanlavikDomainId)
        {
            string procedureName = "PV_System.UpdateUsersFormats";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName, connect))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", lanlavikDomainId));
                    command.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Repairs city references after reference cities were replaced. It clears and deletes the
        /// map objects of replaced cities, then re-points other domains' cities at the replacement
        /// city, all in one batch inside one session.
        /// </summary>
        public static BusinessResult UpdateCities(ConnectBase connect, int lanlavikDomainId)
        {
            BusinessResult result = new BusinessResult();

            // Order in the batch matters: ids are saved to the temp table before MapObjectId is
            // nulled, and the column is nulled before the MapObject rows are deleted, so no City
            // row is left pointing at a deleted object. The first three steps are not limited to a
            // domain; any city with NewCityCode set loses its map object.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                //Remise à 0 des MapObjectId dans PV.City et suppression des MapObject qui ne sont plus utilisés
                string query = @"--Table temporaire des MapObjects à supprimer
                                CREATE TABLE #MapObjectDelete
                                (
	                                id uniqueidentifier
                                );
                                    
                                -- Récupération des MapObjectId qu'on va remettre à 0
                                INSERT INTO #MapObjectDelete
                                SELECT MapObjectId 
                                FROM PV.City
                                Where NewCityCode IS NOT NULL
                                    
                                -- Remise à 0 des MapObjectIds non utilisés
                                UPDATE PV.City
                                    SET MapObjectId = NULL
                                    WHERE NewCityCode IS NOT NULL
                                    
                                -- Suppression des MapObjects
                                DELETE FROM PV.MapObject
                                WHERE Id IN (SELECT id FROM #MapObjectDelete)
                                    
                                --Suppression de la table temporaire
                                DROP TABLE #MapObjectDelete

                                --Mise à jour du lien au référentiel
                                UPDATE CityUser
                                SET NationalCityId = CityRefUpdated.Id
                                FROM PV.City CityUser
                                INNER JOIN PV.City CityRef ON CityUser.NationalCityId = CityRef.Id
                                INNER JOIN PV.City CityRefUpdated ON CityRef.NewCityCode = CityRefUpdated.Code AND CityRef.DomainId = CityRefUpdated.DomainId
                                WHERE CityRef.NewCityCode IS NOT NULL
                                AND CityUser.DomainId <> @LanlavikDomainId
                                AND CityRef.DomainId = @LanlavikDomainId";

                // In the final UPDATE a user city in domain 5 pointing at reference city R of
                // domain @LanlavikDomainId, where R has NewCityCode 'X', is moved to the city with
                // Code 'X' in R's domain. Cities of the Lanlavik domain itself are not moved.
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // SetParam is used here instead of Parameters.Add with a typed helper; the int
                    // is the only value the batch takes.
                    command.SetParam("@LanlavikDomainId", lanlavikDomainId);

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs PV_System.DropTmpTables and turns the first returned row, if any, into an error;
        /// further rows are not read.
        /// </summary>
        public static BusinessResult DropTmpTables(ConnectBase connect)
        {
            string procedureName = "PV_System.DropTmpTables";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName, connect))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Only one row is read, so at most one table is reported even if several
                        // drops failed.
                        if (reader.Read())
                        {
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur lors de la suppression des tables temporaires. Table : {0}, Erreur : {1}",
                                SqlQueryService.GetStringFromDataReader(reader, "TableName"),
                                SqlQueryService.GetStringFromDataReader(reader, "ErrorMessage"));

                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Suppression des données des domaines non initialisés.
        /// </summary>
        public static BusinessResult DeleteUninitializedDomainData(ConnectBase connect)
        {
            // Runs PV_System.DeleteUninitializedDomainData without parameters or timeout override,
            // so the command's default timeout applies.
            string procedureName = "PV_System.DeleteUninitializedDomainData";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName, connect))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs PV_System.DeleteDefaultConstraint with the standard long timeout. No rows are read;
        /// failures reach result only through the session handler.
        /// </summary>
        public static BusinessResult DeleteDefaultConstraint(ConnectBase connect)
        {
            string procedureName = "PV_System.DeleteDefaultConstraint";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName, connect))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs PV_System.CheckConstraints and turns every returned row into an error. Columns are
        /// read by position: table, error, then the WHERE text of the failing check.
        /// </summary>
        public static BusinessResult CheckConstraints(ConnectBase connect)
        {
            string procedureName = "PV_System.CheckConstraints";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName, connect))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    // The long constraint timeout is used because the check goes through the
                    // constraints of the whole database.
                    command.TimeOut = _constraintsCommandTimeOut;

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetValue(0), (1) and (2) are used positionally, so the procedure's
                            // column order must stay table, error, where.
                            string erroLabel = string.Format(CultureInfo.InvariantCulture, "Erreur de contrainte. Table : {0}, Erreur : {1}, Where : {2}", reader.GetValue(0), reader.GetValue(1), reader.GetValue(2));
                            result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, erroLabel);
                        }
                    }
                }
            }

            return result;
        }

        public static BusinessResult RenameIndex(ConnectBase connect)
        {
            string procedureName = "PV_System.RenameIndex";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName, connect))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;

                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@executeScript", 1));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@debugMode", 0));

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Same call shape as RenameIndex, for PV_System.RenameForeignKey.
        /// </summary>
        public static BusinessResult RenameForeignKey(ConnectBase connect)
        {
            string procedureName = "PV_System.RenameForeignKey";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName, connect))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;

                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@executeScript", 1));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@debugMode", 0));

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the parameters shown for an upgrade from the default admin connection: server,
        /// database, PV schema version, installed domain name and whether the current user is an
        /// admin.
        /// </summary>
        public BusinessResult<UpgradeParams> GetUpgradeParams()
        {
            BusinessResult<UpgradeParams> result = new BusinessResult<UpgradeParams>();
            result.Value = new UpgradeParams();
            result.Value.DatabaseName = null;
            result.Value.DataSource = null;

            using (ConnectBase connectBase = DalHelper.CreateConnectBaseWithAdminRight())
            {
                result.Value.DataSource = connectBase.CurrentConnection.DataSource;
                result.Value.DatabaseName = connectBase.CurrentConnection.Database;
                // GetDatabaseVersion opens its own admin connection, so two connections are open
                // while this runs; only its Value is kept and its errors are dropped.
                result.Value.DatabaseVersion = UpgradeDatabaseDalService.GetDatabaseVersion().Value;
                // The null-conditional covers only InstalledLicence; with no installed licence the
                // domain name is null.
                result.Value.DomainName = ServiceContext.Current.InstalledLicence?.Domain.Name;
                // result is passed to GetCurrentUserIsAdmin, so problems it reports end up on the
                // result returned here.
                result.Value.IsAdmin = PVContextService.GetCurrentUserIsAdmin(null, result);
            }

            return result;
        }

        /// <summary>
        /// Runs DBCC CheckDB on the default admin database. Value becomes true when the command
        /// returns a row or when the error names sys.syscommittab; any other exception is rethrown
        /// after the session's connection is disposed.
        /// </summary>
        public static BusinessResult<bool> CheckDB()
        {
            BusinessResult<bool> result = new BusinessResult<bool>();

            string query = "DBCC CheckDB";

            using (ConnectBase connectBase = DalHelper.CreateConnectBaseWithAdminRight())
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connectBase, result))
                {
                    try
                    {
                        using (DataAccessCommand command = session.CreateSqlCommand(query))
                        {
                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {
                                // Value stays false, the default for bool, when the command
                                // returns no row.
                                if (reader.Read())
                                {
                                    result.Value = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The test is a substring match on the message text, so the same error
                        // worded another way is rethrown instead.
                        if (ex.Message.Contains("sys.syscommittab"))
                        {
                            result.Value = true;
                        }
                        else
                        {
                            // The connection is disposed before the exception leaves the method;
                            // the outer usings then run on the way out.
                            session.Connection.Dispose();
                            throw;
                        }
                    }
                    finally
                    {
                        // The finally block calls Complete on every path, including the rethrow
                        // path.
                        session.Complete();
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Reads the database-level IsUpgraded property and returns its value as a string, or null
        /// when the property is absent or the read fails.
        /// </summary>
        public static string GetIsUpgradedPropertyValue()
        {
            string isUpgradedPropertyValue = null;
            BusinessResult result = new BusinessResult();

            // Without the IF EXISTS the second select would still run; with it, a missing property
            // yields no result set at all, so the reader has nothing to read and the value stays
            // null.
            String query = @"IF EXISTS (Select name From fn_listextendedproperty('IsUpgraded', null, null, null, null, null, null))
                            BEGIN
                                Select value From fn_listextendedproperty('IsUpgraded', null, null, null, null, null, null);
                            END";


            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight())
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        // A 30-second timeout keeps this check short compared with the upgrade
                        // procedures.
                        command.TimeOut = 30;

                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            // The value column is read as a string, so the caller sees whatever
                            // text UpdateIsUpgradedProperty stored, including the text "null".
                            if (reader.Read())
                            {
                                isUpgradedPropertyValue = SqlQueryService.GetStringFromDataReader(reader, "value");
                            }
                        }
                    }

                    // Failures are traced with all violation messages and not thrown; the caller
                    // sees only the null return.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                    else
                    {
                        Trace.WriteLine("Echec lors de la récupération de la valeur de IsUpgraded. GetIsUpgradedPropertyValue() : " + result.GetAllViolationMessages());
                    }
                }
            }

            return isUpgradedPropertyValue;
        }

        /// <summary>
        /// Asks PV_System.IsThereAnyDatabaseUpgrading whether another upgrade is running and
        /// returns its scalar as a bool.
        /// </summary>
        public static BusinessResult<bool> IsThereAnyOtherDatabaseUpgrading(ConnectBase connect)
        {
            string procedureName = "PV_System.IsThereAnyDatabaseUpgrading";
            BusinessResult<bool> result = new BusinessResult<bool>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.TimeOut = _commandTimeout;

                    // The scalar is cast straight to bool, so the procedure must return a bit
                    // value in its first column.
                    result.Value = (bool)command.ExecuteScalar().CommandResult;
                }
                // Complete is called without checking the result.
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Writes a new version through PV_System.UpdateDatabaseVersion and traces start, success
        /// and failure.
        /// </summary>
        public static BusinessResult UpdateDatabaseVersion(ConnectBase connect, string databaseVersion)
        {
            Trace.WriteLine("UpdateDatabaseVersion() Started");
            BusinessResult result = new BusinessResult();
            string procedureName = "PV_System.UpdateDatabaseVersion";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@DatabaseVersion", databaseVersion));
                    command.ExecuteNonQuery();

                    // This line is written as soon as ExecuteNonQuery returns; the violation check
                    // below decides whether the failure line follows.
                    Trace.WriteLine("UpdateDatabaseVersion() Succeeded");
                }

                // A violation skips Complete and writes every message to the trace; the result
                // carries the same violations back.
                if (result.HasViolations())
                {
                    Trace.WriteLine("UpdateDatabaseVersion() Failed : " + result.GetAllViolationMessages());
                }
                else
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Traces every connection that PV_System.GetConnections lists, with database, login, SPID,
        /// program name and the host process's file name and version. Nothing is stored on the
        /// result beyond session errors.
        /// </summary>
        public static BusinessResult GetConnections(ConnectBase connect)
        {
            string procedureName = "PV_System.GetConnections";
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(procedureName))
                {
                    command.CommandType = DataAccessCommandType.StoredProcedure;
                    command.Parameters.Clear();
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        Process hostProcess = null;
                        string hostProcessIdStr = null;
                        string processName = null;
                        string processVersion = null;

                        while (reader.Read())
                        {
                            hostProcessIdStr = SqlQueryService.GetStringFromDataReader(reader, "hostProcessId");
                            // The host process id comes back as text and is parsed with the
                            // invariant culture; the process is looked up on the machine running
                            // this code.
                            hostProcess = Process.GetProcessById(Convert.ToInt32(hostProcessIdStr, CultureInfo.InvariantCulture));
                            // When the main module or its version info is missing, empty strings
                            // are traced in place of the name and version.
                            if (hostProcess != null && hostProcess.MainModule != null && hostProcess.MainModule.FileVersionInfo != null)
                            {
                                processName = hostProcess.MainModule.FileVersionInfo.FileName;
                                processVersion = hostProcess.MainModule.FileVersionInfo.FileVersion;
                            }
                            else
                            {
                                processName = string.Empty;
                                processVersion = string.Empty;
                            }
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Detected process : dbname : {0} - login : {1} - SPID : {2} - programName : {3} - PID : {4} - ProcessName = {5} - ProcessVersion = {6}",
                                SqlQueryService.GetStringFromDataReader(reader, "dbname"),
                                SqlQueryService.GetStringFromDataReader(reader, "login"),
                                SqlQueryService.GetInt32FromDataReader(reader, "SPID"),
                                SqlQueryService.GetStringFromDataReader(reader, "programName"),
                                hostProcessIdStr,
                                processName,
                                processVersion));
                        }
                    }
                }

                // Complete is called whatever the result holds.
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Returns true when the named database still has advice or parcel rows to recompute, by
        /// running a query on a fresh admin connection.
        /// </summary>
        public static bool NeedFertiUpgrade(string dataSource, string databaseName)
        {
            var needFertiUpgrade = false;
            BusinessResult result = new BusinessResult();
            // Yields 1 when any open advice that is not yet updated belongs to a domain with a
            // company, else 1 when any parcel in PV.FertiParcelsToUpdate belongs to such a domain,
            // else 0. The joins on PV.Company skip rows of domains without a company.
            string query = @"
IF EXISTS ( 
		SELECT A.Id 
		FROM PV.Advice A INNER JOIN PV.Company C ON (A.DomainId = C.DomainId) 
		WHERE A.IsClosed = 0 AND A.IsUpdated = 0
	)
    SELECT 1
ELSE
    IF EXISTS ( 
		SELECT 1
		FROM PV.FertiParcelsToUpdate FPTU /* Cas parcelle assolement à recalculer */
        INNER JOIN PV.Company C ON FPTU.DomainId = C.DomainId
	)
		SELECT 1
	ELSE
		SELECT 0 ;";

            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight(dataSource, databaseName))
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        // Only an exact scalar of 1 counts; the flag stays false otherwise,
                        // including when the read fails.
                        needFertiUpgrade = command.ExecuteScalar().CommandResultAsInt == 1;
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return needFertiUpgrade;
        }

        /// <summary>
        /// Attaches the named database from SqlHelper's database directory when the server does not
        /// have it. The file names used are the database name and the database name followed by
        /// _log.
        /// </summary>
        public static void AttachBase(string databaseName, ConnectBase connect)
        {
            SqlHelper sqlHelper = new SqlHelper(connect.CurrentConnection.DataSource);
            // An existing database is left as is; no check is made that its files match.
            if (!sqlHelper.ExistBase(databaseName))
            {
                try
                {
                    // Attach database
                    sqlHelper.AttachBase(databaseName, databaseName, sqlHelper.DatabaseDirectoryPath, databaseName + "_log");
                    Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Base {0} attachée", databaseName));
                }
                catch
                {
                    // Wait 10 seconds, exception may be the result of concurrent attempts to Attach a database
                    // So if the database don't exist we trow the error
                    Thread.Sleep(10000);
                    // After any failure the method waits 10 seconds and checks again. If the
                    // database now exists, because another attach finished meanwhile, the error is
                    // swallowed; otherwise it is rethrown.
                    if (!sqlHelper.ExistBase(databaseName))
                    {
                        throw;
                    }
                }

            }
        }

        /// <summary>
        /// Returns true when IP.Domain holds at least one domain whose name starts with "settings".
        /// Errors go to the caller's br, which also decides whether the session is marked complete.
        /// </summary>
        public static bool IsThereAnySettingsDomain(ConnectBase connect, BusinessResult br)
        {
            // Load settings
            string sqlSettingsDomain = "SELECT 1 FROM IP.Domain WHERE Name LIKE 'settings%'";
            bool isSettingsOk = false;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {

                using (DataAccessCommand command = dalSession.CreateSqlCommand(sqlSettingsDomain))
                {

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Read returns true on the first row, so one matching domain is enough and
                        // the rest are not read.
                        isSettingsOk = reader.Read();
                    }
                }

                // The caller's br gates Complete, so an earlier error already on br leaves this
                // session incomplete too.
                if (br.IsSuccess) dalSession.Complete();
            }

            return isSettingsOk;
        }

        /// <summary>
        /// Lists the physical file paths of a named database on the caller's server. A database
        /// name that does not exist gives an empty list.
        /// </summary>
        public static BusinessResult<List<string>> GetDatabaseFilePaths(ConnectBase connect, string databaseName)
        {
            BusinessResult<List<string>> sqlResult = new BusinessResult<List<string>> { Value = new List<string>() };

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, sqlResult))
            {
                // The database name cannot be a parameter in a FROM clause, so the query is built
                // as text with QUOTENAME around the name and run by sp_executesql; the existence
                // check comes first so a missing name returns nothing.
                string query = @"
IF (EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @DatabaseName))
BEGIN
    DECLARE @FilesQuery NVARCHAR(MAX) = N'SELECT physical_name FROM ' + QUOTENAME(@DatabaseName) + N'.[sys].[database_files];';
    EXEC sp_executesql @FilesQuery;
END
";

                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(query))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@DatabaseName", databaseName));

                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        // One path per database file, data and log alike, in the order
                        // sys.database_files returns them.
                        while (reader.Read())
                        {
                            sqlResult.Value.Add(SqlQueryService.GetStringFromDataReader(reader, "physical_name"));
                        }
                    }

                    if (sqlResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return sqlResult;
        }

        /// <summary>
        /// Deletes PV.IEUnsubscriptionElement rows whose UnsubscriptionDate is on or before the
        /// same calendar day one year ago.
        /// </summary>
        public static BusinessResult UnsubscriptionElementDatasPurge(ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {

                // <= keeps the cutoff inclusive: a row stamped exactly at the cutoff is deleted.
                string query = @"   DELETE FROM PV.IEUnsubscriptionElement
                                    WHERE UnsubscriptionDate <= @timeStamp";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.ClearParams();
                    // The helper builds the date from year, month and day only, so the time of day
                    // of DateTime.Now is dropped and the cutoff is midnight.
                    DateTime oneYearDuration = TransormYearIntoYearMinusOne(DateTime.Now);
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@timeStamp", oneYearDuration));
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the same month and day one year earlier, with the time part set to midnight. The
        /// 29th of February, the only day over 28 in that month, becomes the 28th, because the
        /// previous year has no 29th.
        /// </summary>
        public static DateTime TransormYearIntoYearMinusOne(DateTime date)
        {
            // Without this branch the DateTime constructor would throw for the 29th of February,
            // since the year before a leap year is never a leap year.
            if (date.Month == 2 && date.Day > 28)
            {
                return new DateTime(date.Year - 1, date.Month, 28);
            }
            else
            {
                return new DateTime(date.Year - 1, date.Month, date.Day);
            }
        }

        /// <summary>
        /// Encrypts the stored SFTP passwords that are still in plain text. A password counts as
        /// already encrypted when DecryptString accepts it; one that makes it throw is encrypted
        /// and queued for update.
        /// </summary>
        public static BusinessResult EncodeSFTPPassword(ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();

            BusinessResult<List<Common.Settings.GroupPrintingSFTPSettings>> getSftpPassword = GroupPrintingSettingsDalService.GetSFTPPasswords(connect);
            result.Merge(getSftpPassword);
            // The update is attempted only when at least one password was read; it may still be
            // called with an empty list when all are already encrypted.
            if (getSftpPassword.Value.Count > 0)
            {
                AESEncodingHelper encodingHelper = new AESEncodingHelper();
                List<Common.Settings.GroupPrintingSFTPSettings> passwordsToUpdate = new List<Common.Settings.GroupPrintingSFTPSettings>();
                foreach (var item in getSftpPassword.Value)
                {
                    try
                    {
                        // The decrypted text is thrown away; the call only tests whether the
                        // stored value can be decrypted.
                        encodingHelper.DecryptString(item.Password);
                    }
                    catch (Exception)
                    {
                        // The item itself is changed in place and then added, so the update writes
                        // the encrypted value.
                        item.Password = encodingHelper.EncryptToString(item.Password);
                        passwordsToUpdate.Add(item);
                    }
                }
                // Errors from the update are merged into the same result as those from the read.
                result.Merge(GroupPrintingSettingsDalService.UpdateSFTPPasswords(connect, passwordsToUpdate));
            }

            return result;
        }

        /// <summary>
        /// Detaches every standard database named by GetAllStandardDatabaseNames that SqlHelper
        /// still finds on the server, and returns the name list with its read errors.
        /// </summary>
        public static BusinessResult<List<string>> DetachAllStandardDatabases(ConnectBase connect, SqlHelper sqlHelper)
        {
            BusinessResult<List<string>> result = GetAllStandardDatabaseNames(connect);
            foreach (string dbName in result.Value)
            {
                // A name that vanished between the query and this check is skipped instead of
                // detached.
                if (sqlHelper.ExistBase(dbName))
                {
                    sqlHelper.DetachDataBase(dbName);
                }
            }

            return result;
        }

        /// <summary>
        /// Lists the names of online databases that match the standard-database naming, through
        /// sys.databases on the caller's server.
        /// </summary>
        public static BusinessResult<List<string>> GetAllStandardDatabaseNames(ConnectBase connect)
        {
            BusinessResult<List<string>> result = new BusinessResult<List<string>> { Value = new List<string>() };

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // In LIKE, underscore matches any single character, so 'PV_%' also accepts names
                // such as PVX... and '%_Standard%' needs at least one character before Standard.
                string query = @"SELECT name
                                FROM sys.databases
                                WHERE name LIKE '%_Standard%'
                                AND name LIKE 'PV_%'
                                AND state <> 6 -- Statut Offline";

                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(query))
                {
                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(SqlQueryService.GetStringFromDataReader(reader, "name"));
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs [IW].[DBIndexRebuild] on the named database in TIME mode with eModeParam 30 through
        /// SqlHelper.
        /// </summary>
        public static void IndexRebuildWithTimer(SqlHelper sqlHelper, string databaseName)
        {
            SqlParameter[] parameters = {
                                            SqlParameterHelper.GetParameter("eMode", "TIME"),
                                            SqlParameterHelper.GetParameter("eModeParam", 30)
                                        };

            // The 600 given to ExecuteStoredProcedure is separate from _commandTimeout and applies
            // only to this call.
            sqlHelper.ExecuteStoredProcedure(databaseName, "[IW].[DBIndexRebuild]", parameters, 600);
        }
        #endregion
    }
}
