// Stand-in for the maker's framework class Lanlavik.Data.SqlClient.SqlHelper: server-level SQL work (data sources, stored procedures).
using System.Collections.Generic;
using System.Linq;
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
        public static string[] GetDataSources()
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
            return sources.ToArray();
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
    
        /// <summary>Folder the backups go to when the server names none, relative to the working directory.</summary>
        public string DatabaseDirectoryBackupPath { get; set; } = "Backup";

        /// <summary>True when the server holds a database of that name.</summary>
        public bool ExistBase(string databaseName)
        {
            return ExecuteOnMaster(command =>
            {
                command.CommandText = "SELECT COUNT(*) FROM sys.databases WHERE name = @name";
                command.Parameters.AddWithValue("@name", databaseName);
                return System.Convert.ToInt32(command.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture) > 0;
            });
        }

        /// <summary>Drops the database, closing the connections still open on it.</summary>
        public void DeleteBase(string databaseName)
        {
            string name = new SqlCommandBuilder().QuoteIdentifier(databaseName);
            ExecuteOnMaster(command =>
            {
                command.CommandText = "IF DB_ID(@name) IS NOT NULL BEGIN ALTER DATABASE " + name + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE " + name + " END";
                command.Parameters.AddWithValue("@name", databaseName);
                return command.ExecuteNonQuery();
            });
        }

        /// <summary>A setting of the server instance (for example BackupDirectory); null when it is not set.</summary>
        public string GetParameter(string parameterName)
        {
            return ExecuteOnMaster(command =>
            {
                command.CommandText = "DECLARE @value NVARCHAR(4000); EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\\Microsoft\\MSSQLServer\\MSSQLServer', @name, @value OUTPUT; SELECT @value";
                command.Parameters.AddWithValue("@name", parameterName);
                object value = command.ExecuteScalar();
                return value == null || value == System.DBNull.Value ? null : (string)value;
            });
        }

        /// <summary>True when the folder exists on the server.</summary>
        public bool ExistDirectory(string path)
        {
            return ExecuteOnMaster(command =>
            {
                command.CommandText = "DECLARE @result TABLE (FileExists INT, IsDirectory INT, ParentExists INT); INSERT INTO @result EXEC master.dbo.xp_fileexist @path; SELECT IsDirectory FROM @result";
                command.Parameters.AddWithValue("@path", path);
                return System.Convert.ToInt32(command.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture) == 1;
            });
        }

        /// <summary>Creates the folder on the server.</summary>
        public void CreateDirectory(string path)
        {
            ExecuteOnMaster(command =>
            {
                command.CommandText = "EXEC master.dbo.xp_create_subdir @path";
                command.Parameters.AddWithValue("@path", path);
                return command.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Backs the database up into the folder, in a file named after the pattern ({DatabaseName}, {Year}, {Month}, {Day},
        /// {Hour}, {Minute}, {Second}, {FileExtension}); gives the files written.
        /// </summary>
        public string[] BackupDatabase(string databaseName, string path, string fileNamePattern)
        {
            System.DateTime now = System.DateTime.Now;
            string fileName = fileNamePattern
                .Replace("{DatabaseName}", databaseName)
                .Replace("{Year}", now.ToString("yyyy", System.Globalization.CultureInfo.InvariantCulture))
                .Replace("{Month}", now.ToString("MM", System.Globalization.CultureInfo.InvariantCulture))
                .Replace("{Day}", now.ToString("dd", System.Globalization.CultureInfo.InvariantCulture))
                .Replace("{Hour}", now.ToString("HH", System.Globalization.CultureInfo.InvariantCulture))
                .Replace("{Minute}", now.ToString("mm", System.Globalization.CultureInfo.InvariantCulture))
                .Replace("{Second}", now.ToString("ss", System.Globalization.CultureInfo.InvariantCulture))
                .Replace("{FileExtension}", "bak");
            string file = System.IO.Path.Combine(path, fileName);
            ExecuteOnMaster(command =>
            {
                command.CommandText = "BACKUP DATABASE " + new SqlCommandBuilder().QuoteIdentifier(databaseName) + " TO DISK = @file WITH COPY_ONLY, INIT";
                command.Parameters.AddWithValue("@file", file);
                command.CommandTimeout = 0;
                return command.ExecuteNonQuery();
            });
            return new[] { file };
        }

        /// <summary>Backs the database up into the folder, in a file named after the database ({DatabaseName}.bak).</summary>
        public string[] BackupDatabase(string databaseName, string path)
        {
            return BackupDatabase(databaseName, path, "{DatabaseName}.{FileExtension}");
        }

        /// <summary>
        /// Restores the database from a backup file of the server, over the database of that name (the connections still
        /// open on it closed); the pooled connections, closed by the server, are dropped.
        /// </summary>
        public void RestoreDatabase(string databaseName, string backupFile)
        {
            string name = new SqlCommandBuilder().QuoteIdentifier(databaseName);
            ExecuteOnMaster(command =>
            {
                command.CommandText = "IF DB_ID(@name) IS NOT NULL ALTER DATABASE " + name + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE; "
                    + "BEGIN TRY RESTORE DATABASE " + name + " FROM DISK = @file WITH REPLACE; END TRY "
                    + "BEGIN CATCH IF DB_ID(@name) IS NOT NULL ALTER DATABASE " + name + " SET MULTI_USER; THROW; END CATCH; "
                    + "ALTER DATABASE " + name + " SET MULTI_USER";
                command.Parameters.AddWithValue("@name", databaseName);
                command.Parameters.AddWithValue("@file", backupFile);
                command.CommandTimeout = 0;
                return command.ExecuteNonQuery();
            });
            SqlConnection.ClearAllPools();
        }

        /// <summary>The full path of the data file (the first one) of the database.</summary>
        public string GetDatabaseFile(string databaseName)
        {
            return ExecuteOnMaster(command =>
            {
                command.CommandText = "SELECT TOP 1 physical_name FROM sys.master_files WHERE database_id = DB_ID(@name) AND type = 0 ORDER BY file_id";
                command.Parameters.AddWithValue("@name", databaseName);
                object value = command.ExecuteScalar();
                return value == null || value == System.DBNull.Value ? null : (string)value;
            });
        }

        /// <summary>The server's default folder of database log files.</summary>
        public string DatabaseDirectoryLogPath
        {
            get
            {
                return ExecuteOnMaster(command =>
                {
                    command.CommandText = "SELECT CAST(SERVERPROPERTY('InstanceDefaultLogPath') AS NVARCHAR(4000))";
                    object value = command.ExecuteScalar();
                    return value == null || value == System.DBNull.Value ? null : ((string)value).TrimEnd('\\');
                });
            }
        }

        /// <summary>
        /// Deletes the rows of the table matching the condition (a T-SQL predicate on its columns, given by the caller) and,
        /// before them, the rows of every table that references them through a foreign key, down the references; each
        /// statement waits up to the timeout (seconds).
        /// </summary>
        public void DeleteCascade(ConnectBase connect, string tableName, string whereClause, int commandTimeout)
        {
            DeleteCascade(connect, tableName, "SELECT * FROM " + tableName + " WHERE " + whereClause, commandTimeout, new HashSet<string>(System.StringComparer.OrdinalIgnoreCase));
        }

        private static void DeleteCascade(ConnectBase connect, string tableName, string rowsQuery, int commandTimeout, HashSet<string> visited)
        {
            if (!visited.Add(tableName))
                return;

            // The foreign keys of other tables onto this one, a column pair a row.
            var references = new List<(string ConstraintName, string ChildTable, string ChildColumn, string ParentColumn)>();
            using (SqlCommand command = connect.CreateSqlCommand(
                @"SELECT fk.name, QUOTENAME(OBJECT_SCHEMA_NAME(fk.parent_object_id)) + '.' + QUOTENAME(OBJECT_NAME(fk.parent_object_id)),
                         QUOTENAME(COL_NAME(fkc.parent_object_id, fkc.parent_column_id)), QUOTENAME(COL_NAME(fkc.referenced_object_id, fkc.referenced_column_id))
                  FROM sys.foreign_keys fk
                  INNER JOIN sys.foreign_key_columns fkc ON fkc.constraint_object_id = fk.object_id
                  WHERE fk.referenced_object_id = OBJECT_ID(@table)
                  ORDER BY fk.name, fkc.constraint_column_id"))
            {
                command.Parameters.AddWithValue("@table", tableName);
                command.CommandTimeout = commandTimeout;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        references.Add((reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3)));
                }
            }

            foreach (var foreignKey in references.GroupBy(reference => reference.ConstraintName))
            {
                string childTable = foreignKey.First().ChildTable;
                string join = string.Join(" AND ", foreignKey.Select(reference => "c." + reference.ChildColumn + " = p." + reference.ParentColumn));
                DeleteCascade(connect, childTable,
                    "SELECT c.* FROM " + childTable + " c WHERE EXISTS (SELECT 1 FROM (" + rowsQuery + ") p WHERE " + join + ")", commandTimeout, visited);
            }

            // The rows of this table that the query selects: matched on all their columns.
            using (SqlCommand command = connect.CreateSqlCommand("DELETE t FROM " + tableName + " t WHERE EXISTS (SELECT 1 FROM (" + rowsQuery
                + ") r WHERE (SELECT t.* FOR XML RAW, BINARY BASE64) = (SELECT r.* FOR XML RAW, BINARY BASE64))"))
            {
                command.CommandTimeout = commandTimeout;
                command.ExecuteNonQuery();
            }
            visited.Remove(tableName);
        }

        /// <summary>Runs a stored procedure in the given database with an administration connection, waiting up to the timeout (seconds).</summary>
        public int ExecuteStoredProcedure(string databaseName, string storedProcedureName, SqlParameter[] parameters, int commandTimeout)
        {
            using (var connect = new ConnectBase(DataSource, databaseName, ConnectionType.Administration))
            {
                connect.Open();
                using (SqlCommand command = connect.CreateSqlCommand(storedProcedureName))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandTimeout = commandTimeout;
                    if (parameters != null)
                        command.Parameters.AddRange(parameters);
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The server's default folder of database files.</summary>
        public string DatabaseDirectoryPath
        {
            get
            {
                return ExecuteOnMaster(command =>
                {
                    command.CommandText = "SELECT CAST(SERVERPROPERTY('InstanceDefaultDataPath') AS NVARCHAR(4000))";
                    object value = command.ExecuteScalar();
                    return value == null || value == System.DBNull.Value ? null : ((string)value).TrimEnd('\\');
                });
            }
        }

        /// <summary>Attaches the database from its data and log files ({name}.mdf and {name}.ldf) of the folder.</summary>
        public void AttachBase(string databaseName, string dataFileName, string directoryPath, string logFileName)
        {
            string name = new SqlCommandBuilder().QuoteIdentifier(databaseName);
            ExecuteOnMaster(command =>
            {
                command.CommandText = "DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE " + name.Replace("'", "''")
                    + " ON (FILENAME = ' + QUOTENAME(@data, '''') + N'), (FILENAME = ' + QUOTENAME(@log, '''') + N') FOR ATTACH'; EXEC (@sql)";
                command.Parameters.AddWithValue("@data", directoryPath + "\\" + dataFileName + ".mdf");
                command.Parameters.AddWithValue("@log", directoryPath + "\\" + logFileName + ".ldf");
                return command.ExecuteNonQuery();
            });
        }

        /// <summary>Attaches the database from its data file ({name}.mdf of the folder) alone, the log being rebuilt.</summary>
        public void AttachBase(string databaseName, string dataFileName, string directoryPath)
        {
            string name = new SqlCommandBuilder().QuoteIdentifier(databaseName);
            ExecuteOnMaster(command =>
            {
                command.CommandText = "DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE " + name.Replace("'", "''")
                    + " ON (FILENAME = ' + QUOTENAME(@data, '''') + N') FOR ATTACH_REBUILD_LOG'; EXEC (@sql)";
                command.Parameters.AddWithValue("@data", directoryPath + "\\" + dataFileName + ".mdf");
                return command.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Attaches the database from its data file ({name}.mdf of its folder), its log file ({name}.ldf of the log folder) and
        /// the other files given (full paths; none when null).
        /// </summary>
        public void AttachBase(string databaseName, string dataFileName, string directoryPath, string logDirectoryPath, string logFileName, string[] otherFilePaths)
        {
            string name = new SqlCommandBuilder().QuoteIdentifier(databaseName);
            var files = new List<string> { directoryPath + "\\" + dataFileName + ".mdf", logDirectoryPath + "\\" + logFileName + ".ldf" };
            if (otherFilePaths != null)
                files.AddRange(otherFilePaths);
            ExecuteOnMaster(command =>
            {
                var fileClauses = new List<string>();
                for (int index = 0; index < files.Count; index++)
                {
                    fileClauses.Add("(FILENAME = ' + QUOTENAME(@file" + index + ", '''') + N')");
                    command.Parameters.AddWithValue("@file" + index, files[index]);
                }
                command.CommandText = "DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE " + name.Replace("'", "''")
                    + " ON " + string.Join(", ", fileClauses) + " FOR ATTACH'; EXEC (@sql)";
                return command.ExecuteNonQuery();
            });
        }

        /// <summary>Detaches the database, closing the connections still open on it; with skipChecks, no statistics update before.</summary>
        public void DetachDataBase(string databaseName, bool skipChecks)
        {
            string name = new SqlCommandBuilder().QuoteIdentifier(databaseName);
            ExecuteOnMaster(command =>
            {
                command.CommandText = "ALTER DATABASE " + name + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE; EXEC master.dbo.sp_detach_db @dbname = @name, @skipchecks = @skipChecks";
                command.Parameters.AddWithValue("@name", databaseName);
                command.Parameters.AddWithValue("@skipChecks", skipChecks ? "true" : "false");
                return command.ExecuteNonQuery();
            });
        }

        /// <summary>Detaches the database, closing the connections still open on it.</summary>
        public void DetachDataBase(string databaseName)
        {
            string name = new SqlCommandBuilder().QuoteIdentifier(databaseName);
            ExecuteOnMaster(command =>
            {
                command.CommandText = "ALTER DATABASE " + name + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE; EXEC master.dbo.sp_detach_db @name";
                command.Parameters.AddWithValue("@name", databaseName);
                return command.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Runs a SQL script embedded in an assembly of the program's folder, batch by batch (batches split on GO lines), in the
        /// given database; each $(name) of the script is replaced by the value of the variable of that name.
        /// </summary>
        public void ExecuteScriptResource(string databaseName, string assemblyFileName, string resourceName, Dictionary<string, string> scriptVariables)
        {
            string folder = System.IO.Path.GetDirectoryName(typeof(SqlHelper).Assembly.Location);
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(folder, assemblyFileName));
            string script;
            using (System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new System.ArgumentException("No resource " + resourceName + " in " + assemblyFileName + ".", nameof(resourceName)))
            using (var reader = new System.IO.StreamReader(stream))
            {
                script = reader.ReadToEnd();
            }
            if (scriptVariables != null)
            {
                foreach (KeyValuePair<string, string> variable in scriptVariables)
                    script = script.Replace("$(" + variable.Key + ")", variable.Value);
            }

            using (var connect = new ConnectBase(DataSource, databaseName, ConnectionType.Administration))
            {
                connect.Open();
                foreach (string batch in System.Text.RegularExpressions.Regex.Split(script, @"^\s*GO\s*$",
                             System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(batch))
                        continue;
                    using (SqlCommand command = connect.CreateSqlCommand(batch))
                        command.ExecuteNonQuery();
                }
            }
        }

        private T ExecuteOnMaster<T>(System.Func<SqlCommand, T> work)
        {
            using (var connect = new ConnectBase(DataSource, "master", ConnectionType.Administration))
            {
                connect.Open();
                using (SqlCommand command = connect.CreateSqlCommand(string.Empty))
                {
                    return work(command);
                }
            }
        }
    }
}
