/*
 * Locks table rows by running a no-op UPDATE that sets DomainId to itself, limited to the current
 * domain, so SQL Server locks the matched rows for the enclosing transaction without changing
 * data. The same technique counts the rows an update would touch. The file also runs stored
 * procedures for the database's DataSetLabel extended property and its compatibility level. Lock
 * and simulate calls build SQL text from table and column names, bind key values and DomainId as
 * parameters, and complete the session or transaction scope only when no violation was recorded.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Common
{
    public class CommonDalService
    {
        /// <summary>
        /// Bounds passed to the compatibility-level parameter procedure; the floor is also the
        /// minimum level that UpdateDatabaseCompatibilityLevelFloor enforces.
        /// </summary>
        const short _databaseCompatibilityLevelFloor = 130;
        const short _databaseCompatibilityLevelCeiling = 160;

        #region Méthodes

        public DataAccessCommand GetLockRecordCommand(string tableName, List<TableKeyColumn> keyColumns, DataAccessSession<SqlDataExceptionHandler<Object>> session)
        {
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(keyColumns, "keyColumns");
            ParameterHelper.CheckNullParameter(session, "session");


            tableName = tableName.Trim();
            DataAccessCommand command = null;

            if (keyColumns.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (TableKeyColumn column in keyColumns)
                {
                    // Trimming writes back into the caller's TableKeyColumn objects, so the
                    // placeholder built here and the parameter name set in the later loop use the
                    // same trimmed name.
                    column.Name = column.Name.Trim();
                    column.Value = column.Value.Trim();

                    sb.Append(tableName + "." + column.Name + " = @" + column.Name);

                    // The separator is appended after every column except the last, so the clause
                    // never ends with a dangling AND.
                    if (keyColumns.IndexOf(column) != keyColumns.Count - 1)
                    {
                        sb.AppendLine(" AND ");
                    }
                }

                // Setting DomainId to its own value leaves the row unchanged but still takes the
                // update locks, and the extra DomainId filter keeps rows of other domains out of
                // the lock.
                string query = @"UPDATE {0}
                                 SET {0}.DomainId = {0}.DomainId
                                 WHERE {1}
                                 AND {0}.DomainId = @DomainId;";

                query = string.Format(CultureInfo.InvariantCulture, query, tableName, sb);
                command = session.CreateSqlCommand(query);

                foreach (TableKeyColumn column in keyColumns)
                {
                    // Each parameter name must match the placeholder built above, so a key column
                    // name that repeats yields a repeated placeholder.
                    command.SetParam("@" + column.Name, column.Value);
                }
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
            }

            return command;
        }

        /// <summary>
        /// Lock le ou les enregistrement(s) d'une table.
        /// </summary>
        /// <param name="tableName">Le nom de la table.</param>
        /// <param name="keyColumns">La liste des colonnes et leurs valeurs permttant de cibler l'enregistrement à locker.</param>
        public BusinessResult LockRecord(string tableName, List<TableKeyColumn> keyColumns, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(keyColumns, "keyColumns");

            BusinessResult br = new BusinessResult();
            tableName = tableName.Trim();

            // With no key columns nothing runs and a fresh result without violations is returned.
            if (keyColumns.Count >= 1)
            {
                // The session records data-access errors into br, which is why br is checked
                // rather than relying on exceptions.
                using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
                {
                    using (var command = GetLockRecordCommand(tableName, keyColumns, session))
                    {
                        // The UPDATE runs only if building the command left no violation in br.
                        if (br.HasViolations() == false && command != null)
                        {
                            command.ExecuteNonQuery();
                        }
                    }

                    // The session is left uncompleted when any violation was recorded.
                    if (br.HasViolations() == false)
                    {
                        session.Complete();
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Builds the same locking SQL as the session overload, but binds keys through
        /// SqlQueryService string parameters and a DomainId parameter created by the service
        /// instead of SetParam.
        /// </summary>
        public SqlCommand GetLockRecordCommand(string tableName, List<TableKeyColumn> keyColumns, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(keyColumns, "keyColumns");
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            tableName = tableName.Trim();
            SqlCommand command = null;

            if (keyColumns.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (TableKeyColumn column in keyColumns)
                {
                    column.Name = column.Name.Trim();
                    column.Value = column.Value.Trim();

                    sb.Append(tableName + "." + column.Name + " = @" + column.Name);

                    if (keyColumns.IndexOf(column) != keyColumns.Count - 1)
                    {
                        sb.AppendLine(" AND ");
                    }
                }

                string query = @"UPDATE {0}
                                 SET {0}.DomainId = {0}.DomainId
                                 WHERE {1}
                                 AND {0}.DomainId = @DomainId;";

                query = string.Format(CultureInfo.InvariantCulture, query, tableName, sb);
                command = connect.CreateSqlCommand(query);

                foreach (TableKeyColumn column in keyColumns)
                {
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@" + column.Name, column.Value));
                }
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            return command;
        }

        /// <summary>
        /// Runs the lock inside a transaction scope requested with the Required option, so the
        /// locks live as long as that scope's transaction.
        /// </summary>
        public void LockRecord(string tableName, List<TableKeyColumn> keyColumns, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(keyColumns, "keyColumns");
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            tableName = tableName.Trim();

            if (keyColumns.Count >= 1)
            {
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                {
                    // The local connection is released in the finally block against the caller's
                    // connect, even when the command throws.
                    Connect connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        SqlCommand command = GetLockRecordCommand(tableName, keyColumns, connectLocal, businessResult);
                        if (businessResult.HasViolations() == false && command != null)
                        {
                            command.ExecuteNonQuery();
                        }

                        if (businessResult.HasViolations() == false)
                        {
                            // Completing the scope only without violations means a recorded error
                            // leaves the transaction uncommitted when the scope is disposed.
                            scope.Complete();
                        }
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the DataSetLabel extended property of the service context's current database to the
        /// given label through sys.sp_updateextendedproperty.
        /// </summary>
        public static BusinessResult UpdateDataSetLabel(string dataSetLabel)
        {
            var br = new BusinessResult();
            SqlHelper sqlHelper = new SqlHelper();
            sqlHelper.ExecuteStoredProcedure(ServiceContext.Current.DataBaseName, "sys.sp_updateextendedproperty",
                SqlQueryService.CreateStringParameter("@name", "DataSetLabel"),
                SqlQueryService.CreateStringParameter("@value", dataSetLabel));

            return br;
        }

        /// <summary>
        /// Simule la mise à jour du champ DomainId des enregistrements dont l'Id est dans la liste.
        /// </summary>
        /// <param name="tableName">Le nom de la table concernée.</param>
        /// <param name="columnIdName">Le nom de la colonne dont l'Id doit etre contenu dans la liste passée en paramètres.</param>
        /// <param name="ids">La liste des guid à analyser.</param>
        /// <param name="connect">Le connect en cours.</param>
        /// <returns>Le nombre d'enregistrement qui serai effectivement updaté.</returns>
        public static BusinessResult<int> SimulateUpdate(string tableName, string columnIdName, IEnumerable<Guid> ids, ConnectBase connect)
        {
            // Null arguments are rejected before ids is enumerated by Any.
            CheckSimulateUpdateParameters(tableName, columnIdName, ids);

            BusinessResult<int> br = new BusinessResult<int>();

            // An empty id list skips the database call and returns br as created.
            if (ids.Any() == true)
            {
                using (DataAccessSession<SqlDataExceptionHandler<Object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, br))
                {
                    using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(GetSimulateUpdateQuery(tableName, columnIdName)))
                    {
                        // The ids travel as a table-valued parameter that the query reads with
                        // SELECT Id FROM @Ids.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        // Because the UPDATE changes nothing, its affected-row count is the number
                        // of listed rows in the current domain, e.g. three ids of which two belong
                        // to the domain give 2.
                        br.Value = command.ExecuteNonQuery().CommandResult;
                    }

                    if (br.IsSuccess == true)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return br;
        }

        private static void CheckSimulateUpdateParameters(string tableName, string columnIdName, IEnumerable<Guid> ids)
        {
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(columnIdName, "columnIdName");
            ParameterHelper.CheckNullParameter(ids, "ids");
        }

        /// <summary>
        /// columnIdName names the column matched against the id list, while DomainId limits the
        /// count to the current domain.
        /// </summary>
        private static string GetSimulateUpdateQuery(string tableName, string columnIdName)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                @" UPDATE {0}
                                    SET {0}.DomainId = {0}.DomainId
                                    WHERE {0}.DomainId = @DomainId
                                    AND {0}.{1} IN (SELECT Id FROM @Ids);",
                tableName,
                columnIdName);
        }



        #region UpdateCoompatibilityLevel

        /// <summary>
        /// Runs two procedures in order, first storing the floor and ceiling and then configuring
        /// the level; the second runs only if the first succeeded, and the result of the last one
        /// run is returned.
        /// </summary>
        public static BusinessResult UpdateDatabaseCompatibilityLevel(string dbName)
        {
            SqlHelper sqlHelper = new SqlHelper();
            var businessResult = sqlHelper.ExecuteStoredProcedureWithBusinessResult(dbName, "IW.PSCompatibilityLevelParameter",
                SqlQueryService.CreateSmallIntParameter("@Floor", _databaseCompatibilityLevelFloor ),
                SqlQueryService.CreateSmallIntParameter("@Ceiling", _databaseCompatibilityLevelCeiling));
            if (businessResult.IsSuccess == true)
            {
                businessResult = sqlHelper.ExecuteStoredProcedureWithBusinessResult(dbName, "IW.PSCompatibilityLevelConfigure");
            }
            return businessResult;
        }

        /// <summary>
        /// Raises the level only when it is below the floor, calling the change procedure in the
        /// IW-Master database, e.g. 120 becomes 130 while 150 is left as is; SQL errors are turned
        /// into violations instead of escaping.
        /// </summary>
        public static BusinessResult UpdateDatabaseCompatibilityLevelFloor(string dbName)
        {
            BusinessResult businessResult = new BusinessResult();

            SqlHelper sqlHelper = new SqlHelper();
            try
            {
                if (sqlHelper.DatabaseCompatibilityLevel(dbName) < _databaseCompatibilityLevelFloor)
                {
                    businessResult = sqlHelper.ExecuteStoredProcedureWithBusinessResult("IW-Master", "IW.PSDatabaseCompatibilityLevelChange",
                        SqlQueryService.CreateStringParameter("@eDataBaseName", dbName), SqlQueryService.CreateIntParameter("@eCompatibilityLevel", _databaseCompatibilityLevelFloor));
                }
            }
            catch (SqlException sex)
            {
                // Translates the SqlException into violations on the returned result.
                SqlExceptionHandler.Analyze(sex, businessResult);
            }
            catch (SqlHelperException she)
            {
                // Enveloppe la SqlException pour ajouter un message
                SqlExceptionHandler.Analyze(she.InnerException as SqlException, businessResult);
            }

            // Holds either the procedure's result, an empty result when no change was needed, or
            // the analysed error.
            return businessResult;
        }

        #endregion
        #endregion
    }
}
