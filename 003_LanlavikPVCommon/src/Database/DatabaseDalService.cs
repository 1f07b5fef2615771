/*
 * Runs SQL Server queries for change tracking, table metadata, the current user and login, tempdb
 * rights, and dropping or counting tables. Most methods open a DataAccessSession over the caller's
 * connection, bound to a BusinessResult, run one command, and call Complete only when that result
 * still holds no error. GetTableDescriptions(concepts) turns concepts into "PV.<concept>" names
 * and filters what GetAllTableDescriptions reads from PV_System.TableDescription. Table and column
 * names put into SQL text go through QuoteIdentifier, EscapeSqlLiteral or EscapeSqlBracket, while
 * values go as parameters. GetUser and GetLogin use a raw SqlCommand on an already open
 * connection, and AddTempDbRight opens its own connections for them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IO.Ionic.Zip;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.Database
{
    public static class DatabaseDalService
    {
        /// <summary>
        /// Récupère la version "sync" courante.
        /// </summary>
        public static long GetCurrentVersion(ConnectBase connect, BusinessResult br)
        {
            // -1 is returned when the query yields no row.
            long ret = -1;

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                string sql = (
                    " SELECT CHANGE_TRACKING_CURRENT_VERSION();"
                );

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            ret = dr.GetInt64(0);
                        }
                    }
                }

                // On error the session is disposed without Complete; the same pattern closes the
                // other session-based methods here.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return ret;
        }

        /// <summary>
        /// Récupère la version minimum "sync" valide pour une table.
        /// </summary>
        public static long GetCTMinValidVersion(string tableName, ConnectBase connect, BusinessResult br)
        {
            // -1 means no row was read or the query failed. A table without change tracking makes
            // object_id resolve but yields a NULL version, which is reported as an error.
            long ret = -1;

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                string sql = (
                    " SELECT CHANGE_TRACKING_MIN_VALID_VERSION(object_id(@TableName));"
                );

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    // The name goes as a parameter and object_id resolves it, so it may carry a
                    // schema, as in "PV.Foo".
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@TableName", tableName, false));

                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // An unknown table name also gives NULL, since object_id returns NULL
                            // and so does the version function, and it gets the same violation.
                            if (dr.IsDBNull(0))
                                br.Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                            else
                                ret = dr.GetInt64(0);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return ret;
        }

        /// <summary>
        /// Récupère les descriptions de tables par concept.
        /// </summary>
        public static BusinessResult<Dictionary<Concept, TableDescription>> GetTableDescriptions(IEnumerable<Concept> concepts, ConnectBase connect)
        {
            BusinessResult<Dictionary<Concept, TableDescription>> ret = new BusinessResult<Dictionary<Concept, TableDescription>>();
            // Maps each concept to its table name, e.g. a concept printing as Foo gives "PV.Foo";
            // Dictionary.Add throws if the same concept appears twice.
            Dictionary<Concept, string> conceptTables = new Dictionary<Concept, string>();
            foreach (Concept concept in concepts)
            {
                conceptTables.Add(concept, string.Format(CultureInfo.InvariantCulture, "PV.{0}", concept.ToString()));
            }

            // With an empty concept list the name list is empty, which GetAllTableDescriptions
            // treats as "no filter", so every table is read but none is kept below.
            BusinessResult<TableDescriptionCollection> allTablesDescriptions = GetAllTableDescriptions(conceptTables.Values.ToList(), connect);
            ret.Merge(allTablesDescriptions);
            if (ret.IsSuccess)
            {
                ret.Value = new Dictionary<Concept, TableDescription>();
                // Concepts whose table name has no description are left out of the dictionary, so
                // callers must not assume every requested concept is a key.
                foreach (Concept concept in concepts)
                {
                    // Names are matched with ordinal, case-sensitive string equality against the
                    // TableName values stored in the database.
                    if (allTablesDescriptions.Value.Exists(item => item.Name == conceptTables[concept]))
                    {
                        if (!ret.Value.ContainsKey(concept))
                        {
                            ret.Value.Add(concept, null);
                        }

                        ret.Value[concept] = allTablesDescriptions.Value.FirstOrDefault(item => item.Name == conceptTables[concept]);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Récupère, parmi les identifiants donnés, ceux supprimés depuis le nombre de mois indiqué.
        /// </summary>
        public static BusinessResult<List<Guid>> ListDeletedIds(string tableName, string idColumn, int months, List<Guid> ids, ConnectBase connect)
        {
            // Value starts as an empty list, so a failed query still returns a non-null list.
            BusinessResult<List<Guid>> ret = new BusinessResult<List<Guid>> { Value = new List<Guid>() };

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, ret))
            {
                // The batch takes the earliest commit_ts committed within the last @months months
                // and asks CHANGETABLE for changes made after that version, keeping only rows
                // whose id is in @ids and whose operation is a delete. E.g. months = 3 sets the
                // baseline to the oldest commit of the last three months; {0} is the quoted table
                // and {1} the quoted id column.
                string queryDeleted = string.Format(CultureInfo.InvariantCulture, (
                        " \r\n" +
                        "                        declare @comit bigint = (SELECT top 1 commit_ts \r\n" +
                        "                        from sys.dm_tran_commit_table tct\r\n" +
                        "                        WHERE commit_time > DATEADD(month, -(@months), GETDATE()) \r\n" +
                        "                        ORDER BY commit_time);\r\n\r\n" +
                        "                        SELECT CT.{1} AS Id FROM CHANGETABLE(CHANGES {0}, @comit) CT\r\n" +
                        "                        WHERE CT.{1} IN (SELECT Id FROM @ids)\r\n" +
                        "                        AND CT.SYS_CHANGE_OPERATION = 'D';"
                ), QuoteIdentifier(tableName), QuoteIdentifier(idColumn));

                using (DataAccessCommand cmd = session.CreateSqlCommand(queryDeleted))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@months", months));
                    // The ids go as a table-valued parameter read through "SELECT Id FROM @ids",
                    // so the list size does not change the SQL text.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ids", ids));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Rows are read only if no error was recorded while the command ran.
                        if (ret.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                // The reader takes the "Id" column by name, which the query
                                // gives as the alias of CT.{1}.
                                Guid deletedId = reader.GetGuidValue("Id");
                                ret.Value.Add(deletedId);
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Récupère toutes les descriptions des tables.
        /// </summary>
        public static BusinessResult<TableDescriptionCollection> GetTableDescriptions(ConnectBase connect)
        {
            return GetAllTableDescriptions(null, connect);
        }

        /// <summary>
        /// Récupère toutes les descriptions des tables PV.*, PV_system.* et IP.*
        /// </summary>
        public static BusinessResult<TableDescriptionCollection> GetAllTableDescriptions(IEnumerable<string> tables, ConnectBase connect)
        {
            // Value starts as an empty collection so callers always get a non-null collection,
            // even on failure.
            BusinessResult<TableDescriptionCollection> ret = new BusinessResult<TableDescriptionCollection> { Value = new TableDescriptionCollection() };

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, ret))
            {
                // Only tables whose names start with the PV, PV_System or IP schema prefix are
                // read.
                string sql = (
                                "  SELECT \r\n" +
                                "                                TD.TableName, \r\n" +
                                "                                TD.ColumnName, \r\n" +
                                "                                TD.ColumnType, \r\n" +
                                "                                TD.CTActivate, \r\n" +
                                "                                TD.IsPrimaryKey, \r\n" +
                                "                                TD.IsIndexCluster \r\n" +
                                "                            FROM PV_System.TableDescription TD\r\n" +
                                "                            WHERE (TableName LIKE 'PV.%' OR TableName LIKE 'PV_System.%' OR TableName LIKE 'IP.%')"
                                );
                // A null or empty table list adds no name filter, so all matching tables of the
                // domain are returned.
                if (tables != null && tables.Any())
                {
                    sql += " AND TD.TableName IN (SELECT Code FROM @Tables)";
                }
                // The ordering keeps each table's rows together and puts primary-key columns
                // first, then clustered-index columns, which fixes the order of each
                // TableDescription's Columns list.
                sql += (
                                " AND TD.DomainId = @LanlavikDomainId\r\n" +
                                "                            ORDER BY TD.TableName, TD.IsPrimaryKey DESC, TD.IsIndexCluster DESC ;"
                                );
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    // Rows are limited to the current domain, whose id comes from SqlQueryService.
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    if (tables != null && tables.Any())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateStringTableParameter("@Tables", tables));
                    }

                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        if (ret.IsSuccess)
                        {
                            // d'abord on ajoute chaque colonne (une colonne par ligne)
                            while (dr.Read())
                            {
                                ColumnDescription colDesc = new ColumnDescription();
                                colDesc.ColumnName = dr.GetStringValue("ColumnName");
                                colDesc.ColumnType = dr.GetStringValue("ColumnType");
                                // The flags are read as short and any non-zero value means true.
                                colDesc.IsPrimaryKey = dr.GetValue<short>("IsPrimaryKey") != 0;
                                colDesc.IsClusterIndex = dr.GetValue<short>("IsIndexCluster") != 0;
                                string tableName = dr.GetStringValue("TableName");

                                // Finds the table already created for this name by a linear
                                // search; a new one is created on its first row.
                                TableDescription tableDesc = ret.Value.FirstOrDefault(item => item.Name == tableName);
                                if (tableDesc == null)
                                {
                                    tableDesc = new TableDescription
                                    {
                                        Name = tableName,
                                        Columns = new List<ColumnDescription>(),
                                        IsChangeTrackingActivated = dr.GetValue<short>("CTActivate") != 0
                                    };
                                    ret.Value.Add(tableDesc);
                                }
                                tableDesc.Columns.Add(colDesc);
                            }
                        }
                    }
                }

                if (ret.IsSuccess)
                {
                    session.Complete();
                }
            }
            return ret;
        }

        /// <summary>
        /// Retourne l'utilisateur pour la connexion actuelle.
        /// </summary>
        public static string GetUser(ConnectBase connect)
        {
            // Returns null when no row is read; unlike the session-based methods, a failing query
            // throws instead of filling a BusinessResult.
            string ret = null;

            // CURRENT_USER gives the database user name, as opposed to the server login that
            // GetLogin reads with SYSTEM_USER.
            using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand("SELECT CURRENT_USER;"))
            using (Microsoft.Data.SqlClient.SqlDataReader dr = command.ExecuteReader())
            {
                if (dr.Read())
                {
                    ret = dr.GetString(0);
                }
            }

            return ret;
        }

        /// <summary>
        /// Retourne le Login pour la connexion actuelle.
        /// </summary>
        public static string GetLogin(ConnectBase connect)
        {
            string ret = null;

            using (Microsoft.Data.SqlClient.SqlCommand command = connect.CreateSqlCommand("SELECT SYSTEM_USER;"))
            using (Microsoft.Data.SqlClient.SqlDataReader dr = command.ExecuteReader())
            {
                if (dr.Read())
                {
                    ret = dr.GetString(0);
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds one batch that, in tempdb, creates a user for the login of the standard PV
        /// connection and for that of the maintenance connection when missing, adds each to
        /// db_owner, and runs the batch on a connection with admin rights. Only SqlException from
        /// that last step is turned into violations; failures while opening the first two
        /// connections throw.
        /// </summary>
        public static BusinessResult AddTempDbRight()
        {
            BusinessResult br = new BusinessResult();
            // The batch starts with USE tempdb so the CREATE USER and role statements that follow
            // apply to tempdb.
            string query = "USE tempdb;";

            string idusrName, idusrLogin, maintAdmName, maintAdmLogin;

            //on récupère les info pour la connexion en cours
            using (ConnectBase cb = new Connect(ConnectionType.StandardPv))
            {
                cb.Open();
                idusrName = GetUser(cb);
                idusrLogin = GetLogin(cb);
            }

            using (ConnectBase cbAdmin = new Connect(ConnectionType.MaintenancePv))
            {
                cbAdmin.Open();
                maintAdmName = GetUser(cbAdmin);
                maintAdmLogin = GetLogin(cbAdmin);
            }

            // {0} sits inside quotes and is escaped by doubling single quotes, while {1} (login)
            // and {2} (user) sit in brackets and are escaped by doubling "]". E.g. a user O'Neil
            // becomes 'O''Neil' and a login a]b becomes [a]]b].
            string reqTemplate = (
                                "\r\n" +
                                "                    IF(SELECT USER_ID('{0}')) IS NULL\r\n" +
                                "                    BEGIN\r\n" +
                                "                        CREATE USER [{2}] FOR LOGIN [{1}];\r\n" +
                                "                        EXEC dbo.sp_addrolemember @rolename = 'db_owner', @membername = '{0}'\r\n" +
                                "                    END;"
                );

            query += string.Format(CultureInfo.InvariantCulture, reqTemplate, EscapeSqlLiteral(idusrName), EscapeSqlBracket(idusrLogin), EscapeSqlBracket(idusrName));
            // When both connections map to the same database user, the second block is skipped,
            // since it would repeat the first.
            if (maintAdmName != idusrName)
            {
                query += string.Format(CultureInfo.InvariantCulture, reqTemplate, EscapeSqlLiteral(maintAdmName), EscapeSqlBracket(maintAdmLogin), EscapeSqlBracket(maintAdmName));
            }

            using (ConnectBase cbAdmin = DalHelper.CreateConnectBaseWithAdminRight())
            {
                try
                {
                    cbAdmin.Open();
                    using (Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand(query, cbAdmin.CurrentConnection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException ex)
                {
                    // The handler records the SQL error as violations in br, so the method returns
                    // normally rather than throwing.
                    new SqlDataExceptionHandler<object>().Analyze(ex, br);
                }
            }

            return br;
        }

        public static BusinessResult DropTable(string tableName, ConnectBase connect)
        {
            BusinessResult ret = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, ret))
            {
                // OBJECT_ID gets the raw name as a quoted literal while DROP TABLE gets the
                // bracket-quoted form; a missing table makes the statement do nothing.
                string query = string.Format(CultureInfo.InvariantCulture, "IF OBJECT_ID('{1}') IS NOT NULL DROP TABLE {0}", QuoteIdentifier(tableName), EscapeSqlLiteral(tableName));

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    using (cmd.ExecuteNonQuery())
                    {
                    }

                    if (ret.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return ret;
        }

        public static BusinessResult<int> GetTableCount(string tableName, ConnectBase connect)
        {
            BusinessResult<int> ret = new BusinessResult<int>();
            // -1 stays when no row is read or the query fails.
            ret.Value = -1;

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, ret))
            {
                string query = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(1) FROM {0};", QuoteIdentifier(tableName));

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    using (DataAccessReaderResult dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            ret.Value = dr.GetInt32(0);
                        }
                    }
                }

                if (ret.IsSuccess)
                {
                    session.Complete();
                }
            }
            return ret;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes for use inside a '...' literal; null stays null.
            return value?.Replace("'", "''");
        }

        private static string EscapeSqlBracket(string value)
        {
            // Doubles "]" for use inside a [...] identifier; null stays null.
            return value?.Replace("]", "]]");
        }

        /// <summary>
        /// Splits the name on dots and wraps each part in brackets, first removing one outer
        /// bracket pair if present, so "PV.Foo" and "[PV].Foo" both give "[PV].[Foo]". Null or
        /// empty names are returned as is, and empty parts stay empty, so "a..b" gives "[a]..[b]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            return string.Join(".", name.Split('.').Select(part =>
            {
                if (part.Length == 0)
                {
                    return part;
                }
                if (part.Length > 1 && part[0] == '[' && part[part.Length - 1] == ']')
                {
                    part = part.Substring(1, part.Length - 2);
                }
                return "[" + EscapeSqlBracket(part) + "]";
            }));
        }
    }
}
