/*
 * Reads and changes XML stored in SQL Server columns in two ways: by loading it into .NET XML
 * objects and writing it back, or by building T-SQL batches that call the xml type's modify,
 * exist, query, value and nodes methods. Every database method limits rows by a @DomainId
 * parameter plus caller-supplied condition strings, and turns handled SqlExceptions into
 * violations on a business result instead of throwing. Most methods open a transaction scope, take
 * a local connect from the caller's, and complete the scope only when the result holds no
 * violations. AddRootNode calls AddNode, while GetAttribute, GetAttributes, GetXmlNodes and
 * GetExisting build their SQL through GetSelectQuery. Table, column and path names are placed in
 * the SQL text directly; values go in as parameters or, in GetSelectQuery, as quote-escaped
 * literals.
 */
#nullable disable
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Xml;
using System.Xml.Linq;
using Lanlavik.PV.Common.Contracts;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Service Xml
    /// </summary>
    public static class XmlDalService
    {
        /// <summary>
        /// Add node for in
        /// </summary>
        /// <param name="syncDeviceHistoryId">Sync device history id</param>
        /// <param name="value">Value node in</param>
        /// <param name="path">Path</param>
        /// <param name="connect">Connect</param>
        /// <returns>result</returns>
        public static BusinessResult AddNodeForXMLIn(Guid syncDeviceHistoryId, string value, string path, Data.ConnectBase connect)
        {
            // br is passed into the data access session, which records handled SQL errors on it;
            // the method checks it at the end to decide whether to call Complete.
            var br = new BusinessResult();
            // The read, the in-memory edit and the write-back all run in this one session, so the
            // update is committed only through the Complete call at the end.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                //Read XML in value
                var xml = string.Empty;
                // ISNULL turns a NULL column into an empty string, so xml is empty both when the
                // row is missing and when the column holds nothing.
                using (var command = dataAccessSession.CreateSqlCommand(@"SELECT ISNULL(XmlFileIn, '') AS XmlFileIn FROM PV.SyncDeviceHistory WHERE PV.SyncDeviceHistory.DomainId = @DomainId AND  PV.SyncDeviceHistory.Id = @SyncDeviceHistoryId;"))
                {
                    // The domain id parameter limits both this read and the later UPDATE to the
                    // same domain's row.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                    using (var dataReader = command.ExecuteReader())
                    {
                        // Only the first row is read; when no row matches, xml keeps its empty
                        // value.
                        if (dataReader.Read())
                        {
                            xml = SqlQueryService.GetStringFromDataReader(dataReader, "XmlFileIn");
                        }
                    }
                }

                //Add node
                XmlDocument xmlDocument = new XmlDocument();
                // LoadXml throws XmlException on an empty or malformed string, so a missing row or
                // empty column ends the method with an exception instead of a violation on br.
                xmlDocument.LoadXml(xml);
                // path is an XPath evaluated from the document element; when it matches nothing,
                // node is null and the AppendChild call below throws NullReferenceException.
                XmlNode node = xmlDocument.DocumentElement.SelectSingleNode(path);
                XmlDocument doc = new XmlDocument();
                // Wrapping value in a Root element lets it hold several sibling elements and still
                // parse as one document; for example "<A/><B/>" becomes "<Root><A/><B/></Root>",
                // giving two children to copy.
                doc.LoadXml("<Root>" + value + "</Root>");
                // doc.FirstChild is the Root wrapper because the wrapped string has no
                // declaration; its children are appended in their original order, each as the last
                // child of the target node.
                foreach (XmlNode childNode in doc.FirstChild.ChildNodes)
                {
                    // ImportNode with deep set to true copies the child and its whole subtree into
                    // xmlDocument; a node owned by doc cannot be appended to a different document
                    // without this step.
                    node.AppendChild(xmlDocument.ImportNode(childNode, true));
                }

                //Save XML in
                StringBuilder output = new StringBuilder();
                // OmitXmlDeclaration keeps the "<?xml ...?>" header out of the text, so only the
                // element tree is written back to the column.
                XmlWriterSettings setting = new XmlWriterSettings { OmitXmlDeclaration = true };
                using (XmlWriter xmlWriter = XmlWriter.Create(output, setting))
                {
                    xmlDocument.Save(xmlWriter);
                }

                // CAST(@Xml AS XML) converts the string parameter to the xml type on the server;
                // the update uses the same domain and id filter as the read.
                using (var command = dataAccessSession.CreateSqlCommand(@"UPDATE PV.SyncDeviceHistory SET XmlFileIn = CAST(@Xml AS XML) WHERE PV.SyncDeviceHistory.DomainId = @DomainId AND  PV.SyncDeviceHistory.Id = @SyncDeviceHistoryId;"))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Xml", output.ToString()));
                    command.ExecuteNonQuery();
                }

                // Complete is reached only when no SQL error was recorded on br during the
                // session; otherwise the session is disposed without it.
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Add a node in the SQL XML type
        /// </summary>
        /// <param name="node"> Node to add, with his attributes, name and inner text <example><![CDATA[<Report Number="1">text</Report>]]></example></param>
        /// <param name="parentNodePath">
        /// Parent node on wick the node will bee added
        /// <example>Example: Letter/Resendings, or Letter</example>
        /// empty string or null for root node</param>
        /// <param name="table">XML table</param>
        /// <param name="column">XML column</param>
        /// <param name="queryConditions">
        /// SQL query conditions.
        /// <example>Example: PV_Letter.Id = @LetterId</example>
        /// </param>
        /// <param name="sqlParameters">SQL Parameter</param>
        /// <param name="connect">connect to the database</param>
        /// <returns>
        /// BusinessResult,
        /// </returns>
        public static BusinessResult AddNode(string node, string parentNodePath, string table, string column, List<string> queryConditions, List<SqlParameter> sqlParameters, Progiciel.Data.Connect connect)
        {
            // node, table and column are required; parentNodePath may be null or empty, and a null
            // queryConditions list is treated as no extra conditions.
            ParameterHelper.CheckNullParameter(node, nameof(node));
            ParameterHelper.CheckNullParameter(table, nameof(table));
            ParameterHelper.CheckNullParameter(column, nameof(column));
            if (queryConditions == null)
            {
                queryConditions = new List<string>();
            }

            BusinessResult br = new BusinessResult();

            // The parent path becomes the target of the XQuery "insert ... into": an empty path or
            // "/" maps to "(/)", the document node, so the new node is added at top level after
            // any existing top-level nodes.
            if (string.IsNullOrEmpty(parentNodePath) || parentNodePath == "/")
            {
                parentNodePath = "(/)";
            }
            else
            {
                // Any other path is anchored at the root and narrowed to its first match, because
                // "insert into" needs a single target; for example "Letter/Resendings" becomes
                // "(/Letter/Resendings)[1]".
                parentNodePath = FormattableString.Invariant($"(/{parentNodePath})[1]");
            }

            // Each condition becomes a line "   AND condition", and the same text is used in both
            // the SELECT and the UPDATE so both address the same rows; ["A = @a", "B = @b"] yields
            // "   AND A = @a\n   AND B = @b\n", and an empty list yields an empty string.
            var additionalWhereCondition = string.Concat(queryConditions.Select(item => FormattableString.Invariant($"   AND {item}\n")));
            // The batch loads the column of the first matching row into an xml variable, appends
            // @XmlNode as the last child of the target with modify, and writes the variable back
            // to every row that passes the same filter. If several rows match, each one receives
            // the document built from the single row that TOP 1 selected. The doubled quotes are
            // C# verbatim escapes that produce sql:variable("@XmlNode") in the SQL text.
            var queryString = FormattableString.Invariant($@"
DECLARE @var xml = (
SELECT TOP 1 ISNULL({column}, '')
FROM {table}
WHERE {table}.DomainId = @DomainId
{additionalWhereCondition}
);
SET @var.modify
('
    insert sql:variable(""@XmlNode"") as last 
    into {parentNodePath}
');
UPDATE {table}
SET {column} = @var
WHERE {table}.DomainId = @DomainId
{additionalWhereCondition}
;
");

            // The XmlReader over node becomes the value of the xml parameter, so node must be
            // well-formed XML; the reader stays open until the command has run.
            using (var reader = XmlReader.Create(new StringReader(node)))
            {
                using (var da = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
                {
                    using (var command = da.CreateSqlCommand(queryString))
                    {
                        // Caller parameters supply the values that queryConditions refer to. They
                        // are added by reference, so the same SqlParameter objects belong to this
                        // command's collection from then on.
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.Add(param);
                            }
                        }

                        command.Parameters.Add(SqlQueryService.CreateXmlParameter("@XmlNode", reader));
                        // One @DomainId parameter serves both the SELECT and the UPDATE in the
                        // batch.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        command.ExecuteNonQuery();
                        // Complete is called only when no handled error was recorded, so a failed
                        // insert is not committed by this session.
                        if (br.IsSuccess)
                        {
                            da.Complete();
                        }
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Add root node
        /// </summary>
        /// <param name="rootNode">name</param>
        /// <param name="rootNodeAttributes">rootNodeAttributes</param>
        /// <param name="table">table</param>
        /// <param name="column">column</param>
        /// <param name="queryConditions">queryConditions</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="connect">connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult AddRootNode(string rootNode, string rootNodeAttributes, string table, string column, List<string> queryConditions, List<SqlParameter> sqlParameters, Progiciel.Data.Connect connect)
        {
            // rootNodeAttributes is not checked and is placed verbatim inside the element text, so
            // it must be empty or well-formed attribute syntax such as Id="1".
            ParameterHelper.CheckNullParameter(rootNode, nameof(rootNode));
            ParameterHelper.CheckNullParameter(table, nameof(table));
            ParameterHelper.CheckNullParameter(column, nameof(column));
            string queryString;
            BusinessResult br;
            Progiciel.Data.Connect localConnect;
            // Copies of the caller's parameters are kept for the nested AddNode call, because the
            // originals are added to the first command below.
            List<SqlParameter> sqlParametersNoOut = null;
            br = new BusinessResult();

            // The scope covers both the clearing UPDATE and the nested AddNode, which receives
            // localConnect, so clearing the column and inserting the root commit or roll back
            // together.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);
                // The first statement sets the column to an empty string in every matching row,
                // discarding its existing XML; the root element is then added to that empty
                // document.
                queryString = string.Format(CultureInfo.InvariantCulture, @"
                                UPDATE {0}
                                SET {1} = ''
                                WHERE {0}.DomainId = @DomainId", table, column);
                if (queryConditions != null && queryConditions.Any())
                {
                    // Conditions are joined with AND after the domain filter; ["A = @a", "B = @b"]
                    // gives " AND A = @a AND B = @b".
                    queryString += " AND " + string.Join(" AND ", queryConditions.ToArray());
                }
                if (sqlParameters != null)
                {
                    sqlParametersNoOut = new List<SqlParameter>();
                    foreach (var param in sqlParameters)
                    {
                        //Avoid exception "This parameter cannot be used because it was previously added to another collection"
                        sqlParametersNoOut.Add(new SqlParameter(param.ParameterName, param.Value));
                    }
                }
                queryString += ";";
                try
                {
                    using (var command = localConnect.CreateSqlCommand(queryString))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.Add(param);
                            }
                        }
                        command.ExecuteNonQuery();
                        // The element is written as "<name attributes />"; rootNode Letter with
                        // attributes Id="1" gives <Letter Id="1" />. The empty parent path makes
                        // AddNode insert it at the top of the now empty document, and Merge
                        // carries AddNode's violations into br.
                        br.Merge(AddNode(string.Format(CultureInfo.InvariantCulture, "<{0} {1} />", rootNode, rootNodeAttributes), "", table, column, queryConditions, sqlParametersNoOut, localConnect));
                    }
                }
                catch (SqlException ex)
                {
                    // A SqlException from either statement becomes a violation on br, which in
                    // turn stops the scope from completing.
                    new SqlDataExceptionHandler<object>().Analyze(ex, br);
                }
                finally
                {
                    // Runs whether or not the statements failed; it receives both the local
                    // connect and the caller's connect.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
                // The commit decision includes violations merged from AddNode, so a failed insert
                // also keeps the column from being cleared.
                if (br.HasViolations() == false)
                {
                    scope.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Supprimer le noeud d'un type SQL XML
        /// </summary>
        /// <param name="node"> Noeud a supprimer <example>/Letter[@Id=\"4B32602A-91D7-E311-BDE3-A81E8460D139\"]</example></param>
        /// <param name="table">Name of the XML table</param>
        /// <param name="column">Name of the XML column</param>
        /// <param name="queryConditions">Parameter and his valu use to find the letter.
        /// <example>Example: PV_Letter.Id = @LetterId</example>
        /// </param>
        /// <param name="sqlParameters">Parameter and his valu use to find the letter.
        /// <example>Example: new SqlParameter("@LetterId", new Guid("c742c905-8fef-4266-83b3-f98cf4f51c86")</example>
        /// </param>
        /// <param name="connect">connect to the database</param>
        /// <returns>BusinessResult, IsSuccess: delete succeeded</returns>
        public static BusinessResult DeleteNode(string node, string table, string column, List<string> queryConditions, List<SqlParameter> sqlParameters, Progiciel.Data.Connect connect)
        {
            // node is an XQuery path placed directly inside 'delete ...'; every node it matches is
            // removed from each selected row, and a path matching nothing leaves the XML unchanged
            // without an error.
            ParameterHelper.CheckNullParameter(node, nameof(node));
            ParameterHelper.CheckNullParameter(table, nameof(table));
            ParameterHelper.CheckNullParameter(column, nameof(column));
            Progiciel.Data.Connect localConnect;
            string queryString;
            SqlCommand command;
            BusinessResult br = new BusinessResult();

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);
                try
                {
                    // The modify call runs once for each row that passes the domain filter and the
                    // extra conditions, so the delete applies to all of those rows.
                    queryString = string.Format(CultureInfo.InvariantCulture, @"  UPDATE {0}
                                            SET {1}.modify
                                            ('delete {2}')
                                            WHERE {0}.DomainId = @DomainId", table, column, node);
                    // Conditions are joined with AND; their parameter values come from
                    // sqlParameters.
                    if (queryConditions != null && queryConditions.Any())
                    {
                        queryString += " AND " + string.Join(" AND ", queryConditions.ToArray());
                    }
                    queryString += ";";
                    using (command = localConnect.CreateSqlCommand(queryString))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.Add(param);
                            }
                        }
                        command.ExecuteNonQuery();
                    }

                    // br is only changed in the catch block, so at this point it has no violations
                    // and the scope is always completed.
                    if (br.HasViolations() == false)
                    {
                        scope.Complete();
                    }

                    // Returning inside the using still disposes the scope after Complete, and the
                    // finally block still releases the local connect.
                    return br;
                }
                catch (SqlException ex)
                {
                    // On a SqlException the error becomes a violation on br and the scope is
                    // disposed without Complete.
                    new SqlDataExceptionHandler<object>().Analyze(ex, br);
                    return br;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        /// <summary>
        /// Delete nodes.
        /// </summary>
        /// <param name="nodeName">Name of the node to delete</param>
        /// <param name="idAttributeName">Id attribute name</param>
        /// <param name="ids">Id list</param>
        /// <param name="table">Name of the XML table</param>
        /// <param name="column">Name of the XML column</param>
        /// <param name="queryConditions">Parameter and his valu use to fin the letter.
        /// <example>Example: PV_Letter.Id = @LetterId</example>
        /// </param>
        /// <param name="sqlParameters">Parameter and his valu use to find the letter.
        /// <example>Example: new SqlParameter("@LetterId", new Guid("c742c905-8fef-4266-83b3-f98cf4f51c86")</example>
        /// </param>
        /// <param name="connect">connect to the database</param>
        /// <returns>BusinessResult, IsSuccess: delete succeeded</returns>
        public static BusinessResult DeleteNodes(string nodeName, string idAttributeName, List<string> ids, string table, string column, List<string> queryConditions, List<SqlParameter> sqlParameters, Progiciel.Data.Connect connect)
        {
            // nodeName, idAttributeName and ids must not be null; an empty ids list returns a new
            // result without touching the database.
            ParameterHelper.CheckNullParameter(nodeName, nameof(nodeName));
            ParameterHelper.CheckNullParameter(idAttributeName, nameof(idAttributeName));
            ParameterHelper.CheckNullParameter(ids, nameof(ids));
            BusinessResult br = new BusinessResult();

            if (ids.IsNullOrEmpty())
            {
                return br;
            }

            // All deletes are sent as one batch in one command inside one scope, so they succeed
            // or fail together.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // localConnect starts as null so the finally block has a defined value even if
                // GetConnectLocal throws.
                Progiciel.Data.Connect localConnect = null;
                try
                {
                    localConnect = DalHelper.GetConnectLocal(connect);
                    StringBuilder sb = new StringBuilder();
                    List<SqlParameter> idParameters = new List<SqlParameter>();
                    // One UPDATE statement is appended per id, each with its own parameter; ids
                    // ["a", "b"] produce two statements using @NodeId0 and @NodeId1.
                    foreach (string id in ids)
                    {
                        // The index is idParameters.Count taken before the Add below, so names run
                        // @NodeId0, @NodeId1, @NodeId2 in list order.
                        string idParameterName = string.Format(CultureInfo.InvariantCulture, "@NodeId{0}", idParameters.Count);
                        // The XQuery '//name[@attr = sql:variable(...)]' deletes every element
                        // with that name anywhere in the document whose id attribute equals the
                        // parameter; the id value itself never appears in the SQL text.
                        sb.Append(string.Format(CultureInfo.InvariantCulture, @" UPDATE {0}
                                          SET {1}.modify
                                          ('delete //{2}[@{3} = sql:variable(""{4}"")]') WHERE {0}.DomainId = @DomainId ", table, column, nodeName, idAttributeName, idParameterName));
                        // A null id is sent as an empty string, so it matches only elements whose
                        // id attribute is empty.
                        idParameters.Add(new SqlParameter(idParameterName, id ?? string.Empty));
                        // Caller conditions are repeated in each statement so every delete is
                        // limited to the same rows.
                        if (queryConditions.IsNotNullOrEmpty())
                        {
                            sb.Append(" AND " + string.Join(" AND ", queryConditions.ToArray()));
                        }

                        sb.Append(";");
                    }

                    using (SqlCommand command = localConnect.CreateSqlCommand(sb.ToString()))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        // Caller parameters are added once to the command and are shared by every
                        // statement in the batch.
                        command.Parameters.AddRange(idParameters.ToArray());
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.Add(param);
                            }
                        }
                        command.ExecuteNonQuery();
                    }

                    if (br.HasViolations() == false)
                    {
                        scope.Complete();
                    }

                    return br;
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<object>().Analyze(ex, br);
                    return br;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        /// <summary>
        /// Check if a node is existing by sql exist method
        /// </summary>
        /// <param name="table">Name of the XML table</param>
        /// <param name="column">Name of the XML column</param>
        /// <param name="queryConditions">Parameter and his valu use to fin the letter.
        /// <example>Example: PV_Letter.Id = @LetterId</example>
        /// </param>
        /// <param name="sqlParameters">Parameter and his valu use to find the letter.
        /// <example>Example: new SqlParameter("@LetterId", new Guid("c742c905-8fef-4266-83b3-f98cf4f51c86")</example>
        /// </param>
        /// <param name="xmlCondition">XPath query.</param>
        /// <param name="connect">connect to the database</param>
        /// <returns>BusinessResult, IsSuccess: delete succeeded</returns>
        public static BusinessResult<bool> IsNodeExisting(string table, string column, List<string> queryConditions, List<SqlParameter> sqlParameters, XmlCondition xmlCondition, Progiciel.Data.Connect connect)
        {
            // xmlCondition is required: its NodeType is the XQuery path, and when ColumnName is
            // set, ColumnName and RelationalOperator form a predicate on that path.
            ParameterHelper.CheckNullParameter(table, nameof(table));
            ParameterHelper.CheckNullParameter(column, nameof(column));
            ParameterHelper.CheckNullParameter(xmlCondition, nameof(xmlCondition));
            Progiciel.Data.Connect localConnect;
            string queryString;

            int result = 0;

            var br = new BusinessResult<bool>();

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);
                if (!string.IsNullOrEmpty(xmlCondition.ColumnName))
                {
                    // With a ColumnName the test is path[ColumnName operator value]; NodeType
                    // /Letter, ColumnName @Id and an operator rendered as = give
                    // exist('/Letter[@Id=sql:variable("@XmlConditionValue")]').
                    queryString = string.Format(CultureInfo.InvariantCulture, @"  IF (SELECT {0}.exist('{1}[{2}{3}sql:variable(""@XmlConditionValue"")]')", column, xmlCondition.NodeType, xmlCondition.ColumnName, xmlCondition.RelationalOperator.GetDataValue());
                }
                else
                {
                    // Without a ColumnName the check only asks whether the path matches at least
                    // one node.
                    queryString = string.Format(CultureInfo.InvariantCulture, @"  IF (SELECT {0}.exist('{1}')", column, xmlCondition.NodeType);
                }

                // The exist call runs in a subquery over the table, filtered by domain and by the
                // caller conditions.
                queryString += string.Format(CultureInfo.InvariantCulture, @"                  FROM    {0}
                                            WHERE   {0}.DomainId = @DomainId", table);
                if (queryConditions != null && queryConditions.Any())
                {
                    queryString += " AND " + string.Join(" AND ", queryConditions.ToArray());
                }
                // exist returns 1 for a match, so the batch selects 1 or 0. When no row matches,
                // the subquery is NULL and 0 is selected; when several rows match, SQL Server
                // raises a subquery error, which is caught below and leaves result at 0.
                queryString += @"                 ) = '1'
                                            SELECT 1
                                                ELSE
                                            SELECT 0";

                try
                {
                    SqlCommand command;
                    using (command = localConnect.CreateSqlCommand(queryString))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        // The condition value is always sent as an invariant-culture string; a
                        // null Value becomes an empty string.
                        command.Parameters.Add(new SqlParameter("@XmlConditionValue", string.Format(CultureInfo.InvariantCulture, "{0}", xmlCondition.Value)));
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.Add(param);
                            }
                        }

                        // ExecuteScalar returns the selected 1 or 0, which is cast directly to
                        // int.
                        result = (int)command.ExecuteScalar();
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<object>().Analyze(ex, br);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }

                if (br.HasViolations() == false)
                {
                    scope.Complete();
                }
            }

            // Value is true only when the query returned 1; after a caught SqlException result is
            // still 0, so Value is false next to the violation.
            br.Value = result == 1;
            return br;
        }

        /// <summary>
        /// Get the SQL query to get the selected Xml Node
        /// </summary>
        /// <param name="getQueryParameters">GetQueryParameters</param>
        /// <returns>
        /// BusinessResult with SqlQuery.
        /// </returns>
        public static BusinessResult<string> GetSelectQuery(GetQueryParameters getQueryParameters)
        {
            // Only builds SQL text: it never touches the database and adds no violations to br.
            BusinessResult<string> br = new BusinessResult<string>();

            string queryString;
            string pathWithXmlConditions;
            // The CROSS APPLY shape, one row per matched node, is chosen when row numbers,
            // attributes, more than one condition or an ordering are requested; otherwise a single
            // query() call returns all matching nodes of each table row as one XML fragment.
            if (getQueryParameters.GetRowNumber
                || (getQueryParameters.Attributes.IsNotNullOrEmpty())
                || ((getQueryParameters.XmlConditions != null && getQueryParameters.XmlConditions.Count > 1) || string.IsNullOrEmpty(getQueryParameters.OrderByColumnName) == false))
            {
                // Each node matched by NodePath becomes one row, and query('.') returns that
                // node's own XML as Data.
                queryString = @"          SELECT 
                                    MyTable.MyColumn.query('.') as Data ";

                if (getQueryParameters.GetRowNumber)
                {
                    // ORDER BY (SELECT NULL) numbers the rows without imposing any order, so
                    // RowNumber follows the order in which the server produces them.
                    queryString += @"   , ROW_NUMBER() OVER(ORDER BY (SELECT NULL)) as RowNumber";
                }

                if (getQueryParameters.Attributes != null)
                {
                    foreach (var item in getQueryParameters.Attributes)
                    {
                        // Each entry maps an attribute name to a SQL type; the key gets a leading
                        // "@" when missing, and the alias drops every "@". Key Id with value
                        // nvarchar(50) gives value('@Id[1]', 'nvarchar(50)') as Id.
                        queryString += string.Format(CultureInfo.InvariantCulture, @"   , MyTable.MyColumn.value('{0}[1]', '{1}') as {2}", item.Key.StartsWith("@", StringComparison.OrdinalIgnoreCase) ? item.Key : "@" + item.Key, item.Value, item.Key.Replace("@", ""));
                    }
                }

                // MyTable(MyColumn) holds the nodes matched by NodePath, one row per node for each
                // table row that passes the domain filter.
                queryString += string.Format(CultureInfo.InvariantCulture, @"     FROM    {0}
                                    CROSS APPLY {1}.nodes('{2}') MyTable(MyColumn)
                                    WHERE {0}.DomainId = @DomainId", getQueryParameters.TableName, getQueryParameters.ColumnName, getQueryParameters.NodePath);
                if (getQueryParameters.XmlConditions != null)
                {
                    foreach (var xmlCondition in getQueryParameters.XmlConditions)
                    {
                        // Each condition compares a node's attribute, read as the SQL type given
                        // in NodeType, against a quoted literal with the operator text from
                        // GetDataValue; EscapeSqlLiteral doubles single quotes so a value such as
                        // O'Neil stays inside one literal.
                        queryString += string.Format(CultureInfo.InvariantCulture, @"     AND MyTable.MyColumn.value('{0}[1]', '{1}') {2} '{3}'", xmlCondition.ColumnName.StartsWith("@", StringComparison.OrdinalIgnoreCase) ? xmlCondition.ColumnName : "@" + xmlCondition.ColumnName, xmlCondition.NodeType, xmlCondition.RelationalOperator.GetDataValue(), EscapeSqlLiteral(xmlCondition.Value));
                    }
                }
                if (string.IsNullOrEmpty(getQueryParameters.OrderByColumnName) == false)
                {
                    // Unlike conditions and attributes, OrderByColumnName gets no "@" prefix, so
                    // it must already carry any "@" it needs.
                    queryString += string.Format(CultureInfo.InvariantCulture, @"     ORDER BY MyTable.MyColumn.value('{0}[1]', '{1}')", getQueryParameters.OrderByColumnName, getQueryParameters.OrderByColumnType);
                }
            }
            else
            {
                // Simple shape: the first condition, if any, becomes an XPath predicate on the
                // path; this branch never sees more than one condition, since two or more select
                // the CROSS APPLY shape.
                pathWithXmlConditions = getQueryParameters.NodePath;
                if (getQueryParameters.XmlConditions != null && getQueryParameters.XmlConditions.Any())
                {
                    // The format places {0} attribute, {2} operator and {1} value. The value has
                    // single quotes doubled for the SQL literal around query(), then double quotes
                    // doubled for the XQuery string; path /Letter, column Id, operator = and value
                    // 5 give /Letter[@Id="5"].
                    pathWithXmlConditions += string.Format(CultureInfo.InvariantCulture, "[{0}{2}\"{1}\"]", getQueryParameters.XmlConditions[0].ColumnName.StartsWith("@", StringComparison.OrdinalIgnoreCase) ? getQueryParameters.XmlConditions[0].ColumnName : "@" + getQueryParameters.XmlConditions[0].ColumnName, EscapeSqlLiteral(getQueryParameters.XmlConditions[0].Value).Replace("\"", "\"\""), getQueryParameters.XmlConditions[0].RelationalOperator.GetDataValue());
                }
                // The whole path sits inside the single quotes of query(), which yields one XML
                // value per table row containing every matching node, or an empty value when none
                // match.
                queryString = string.Format(CultureInfo.InvariantCulture, "SELECT {0}.query('{1}') as Data ", getQueryParameters.ColumnName, pathWithXmlConditions);
                queryString += string.Format(CultureInfo.InvariantCulture, @"     FROM    {0}
                                    WHERE {0}.DomainId = @DomainId", getQueryParameters.TableName);
            }
            // Main conditions are plain SQL predicates, joined with AND and appended to the end of
            // the text built so far.
            if (getQueryParameters.MainQueryConditions != null)
            {
                queryString += " AND " + string.Join(" AND ", getQueryParameters.MainQueryConditions.ToArray());
            }

            // GetAttributes and GetXmlNodes strip this trailing ";" before appending their own
            // conditions.
            queryString += " ;";
            br.Value = queryString;
            return br;
        }

        /// <summary>
        /// Add attribute
        /// </summary>
        /// <param name="attributeName">attributeName</param>
        /// <param name="attributeValue">attributeValue</param>
        /// <param name="node">node</param>
        /// <param name="table">table</param>
        /// <param name="column">column</param>
        /// <param name="queryConditions">queryConditions</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="connect">connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult AddAttribute(string attributeName, string attributeValue, string node, string table, string column, List<string> queryConditions, List<SqlParameter> sqlParameters, Progiciel.Data.Connect connect)
        {
            // attributeName, node, table and column are required; a null attributeValue is stored
            // as an empty attribute.
            ParameterHelper.CheckNullParameter(attributeName, nameof(attributeName));
            ParameterHelper.CheckNullParameter(node, nameof(node));
            ParameterHelper.CheckNullParameter(table, nameof(table));
            ParameterHelper.CheckNullParameter(column, nameof(column));
            Progiciel.Data.Connect localConnect;
            string queryString;
            BusinessResult br = new BusinessResult<bool>();

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);

                // The XQuery 'insert attribute name {sql:variable("@AttributeValue")} into
                // (node)[1]' adds the attribute to the first node that node matches in each
                // selected row. The braces are passed as the arguments {3} and {5} because literal
                // braces in the format string would be read as placeholders; attributeName Status
                // and node /Letter give insert attribute Status {sql:variable("@AttributeValue")}
                // into (/Letter)[1].
                queryString = string.Format(CultureInfo.InvariantCulture, @"  UPDATE {0} SET {1}.modify('       
                                        insert attribute {2} {3}sql:variable(""{4}""){5}
                                        into ({6})[1]       
                                        ') 
                                        WHERE DomainId = @DomainId", table, column, attributeName, "{", "@AttributeValue", "}", node);
                // Conditions are joined with AND after the domain filter; their values come from
                // sqlParameters.
                if (queryConditions != null && queryConditions.Any())
                {
                    queryString += " AND " + string.Join(" AND ", queryConditions.ToArray());
                }

                queryString += ";";

                try
                {
                    SqlCommand command;
                    using (command = localConnect.CreateSqlCommand(queryString))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        command.Parameters.Add(new SqlParameter("@AttributeValue", attributeValue ?? string.Empty));
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.Add(param);
                            }
                        }

                        command.ExecuteNonQuery();
                    }

                    // br is only changed in the catch block, so at this point the scope is always
                    // completed.
                    if (br.HasViolations() == false)
                    {
                        scope.Complete();
                    }

                    return br;
                }
                catch (SqlException ex)
                {
                    // On a SqlException the error becomes a violation and the scope is disposed
                    // without Complete.
                    new SqlDataExceptionHandler<object>().Analyze(ex, br);
                    return br;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        /// <summary>
        /// Get attribute
        /// </summary>
        /// <param name="attributeName">attributeName</param>
        /// <param name="nodePath">nodePath</param>
        /// <param name="tableName">tableName</param>
        /// <param name="columnName">columnName</param>
        /// <param name="queryConditions">queryConditions</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="xmlCondition"> Xml condition</param>
        /// <param name="connect">connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult<string> GetAttribute(string attributeName, string nodePath, string tableName, string columnName, List<string> queryConditions, List<SqlParameter> sqlParameters, XmlCondition xmlCondition, Progiciel.Data.Connect connect)
        {
            ParameterHelper.CheckNullParameter(attributeName, nameof(attributeName));
            ParameterHelper.CheckNullParameter(nodePath, nameof(nodePath));
            ParameterHelper.CheckNullParameter(tableName, nameof(tableName));
            ParameterHelper.CheckNullParameter(columnName, nameof(columnName));

            BusinessResult<string> br = new BusinessResult<string>();
            BusinessResult<Dictionary<string, string>> brGetAttributes;

            // Delegates to GetAttributes and keeps only one value: with several matching element
            // names, it is the first value the dictionary enumerates.
            brGetAttributes = GetAttributes(attributeName, nodePath, tableName, columnName, queryConditions, sqlParameters, xmlCondition, connect);
            br.Merge(brGetAttributes);

            // When nothing matches, the dictionary is empty and Value stays null.
            if (br.IsSuccess && brGetAttributes.Value.Values.Any())
            {
                br.Value = brGetAttributes.Value.Values.First();
            }

            return br;
        }

        /// <summary>
        /// Get attributes
        /// </summary>
        /// <param name="attributeName">attributeName</param>
        /// <param name="nodePath">nodePath</param>
        /// <param name="tableName">tableName</param>
        /// <param name="columnName">columnName</param>
        /// <param name="queryConditions">queryConditions</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="xmlCondition"> Xml condition</param>
        /// <param name="connect">connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult<Dictionary<string, string>> GetAttributes(string attributeName, string nodePath, string tableName, string columnName, List<string> queryConditions, List<SqlParameter> sqlParameters, XmlCondition xmlCondition, Progiciel.Data.Connect connect)
        {
            ParameterHelper.CheckNullParameter(attributeName, nameof(attributeName));
            ParameterHelper.CheckNullParameter(nodePath, nameof(nodePath));
            ParameterHelper.CheckNullParameter(tableName, nameof(tableName));
            ParameterHelper.CheckNullParameter(columnName, nameof(columnName));
            string result = null;
            // Value starts as an empty dictionary, so callers can read it even when no node
            // matches.
            var br = new BusinessResult<Dictionary<string, string>>() { Value = new Dictionary<string, string>() };
            BusinessResult<string> brGetSelectQuery = null;
            Progiciel.Data.Connect localConnect = null;
            GetQueryParameters getQueryParameters = null;
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);

                getQueryParameters = new GetQueryParameters()
                {
                    ColumnName = columnName,
                    TableName = tableName,
                    NodePath = nodePath,
                };
                // A single optional condition keeps GetSelectQuery in its simple shape, where one
                // query() call returns all matching nodes of a row as one fragment.
                if (xmlCondition != null)
                {
                    getQueryParameters.XmlConditions = new XmlConditionCollection() { xmlCondition };
                }
                brGetSelectQuery = GetSelectQuery(getQueryParameters);
                br.Merge(brGetSelectQuery);
                if (br.HasViolations())
                {
                    return br;
                }
                if (queryConditions != null && queryConditions.Any())
                {
                    // The trailing ";" is removed before the AND conditions are appended and then
                    // put back; Replace removes every ";" in the text, not just the last one.
                    brGetSelectQuery.Value = brGetSelectQuery.Value.Replace(";", "");
                    brGetSelectQuery.Value += " AND " + string.Join(" AND ", queryConditions.ToArray());
                    brGetSelectQuery.Value += ";";
                }
                try
                {
                    object xmlDataQueryResult;
                    using (SqlCommand command = localConnect.CreateSqlCommand(brGetSelectQuery.Value))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        if (sqlParameters != null && sqlParameters.Any())
                        {
                            // Caller parameters are added by reference, so they belong to this
                            // command's collection from then on.
                            command.Parameters.AddRange(sqlParameters.ToArray());
                        }

                        // The first ExecuteScalar only tests for a missing or NULL value, and the
                        // query runs a second time to read the string. ExecuteScalar returns the
                        // first column of the first row, so only the first matching table row's
                        // fragment is used.
                        xmlDataQueryResult = command.ExecuteScalar();
                        if (xmlDataQueryResult != null && xmlDataQueryResult != DBNull.Value)
                        {
                            // The xml result of query() is returned by ExecuteScalar as a string,
                            // which this cast relies on.
                            result = (string)command.ExecuteScalar();
                        }
                    }

                    if (!string.IsNullOrEmpty(result))
                    {
                        // Construction de la liste
                        // En utilisant la requête Xpath, on obtiens 1 ou plusieurs noeuds du XML (ils sont stockés en paramètre result)
                        // On va donc parcourir les noeuds afin de remplir la liste attendue
                        IEnumerable<XElement> nodes = XElement.Load(XmlReader.Create(new StringReader("<Root>" + result + "</Root>"))).DescendantsAndSelf()
                            .Where(descendant => descendant.Attribute(attributeName) != null);

                        // Boucle sur chaque noeud retourné et remplit la liste avec les infos qu'on est allés chercher
                        foreach (var nodeItem in nodes)
                        {
                            // Keys are element local names, so only the first element of each name
                            // is kept; two Resend elements with Id attributes yield one entry,
                            // Resend mapped to the first Id.
                            if (!br.Value.ContainsKey(nodeItem.Name.LocalName))
                            {
                                br.Value.Add(nodeItem.Name.LocalName, nodeItem.Attribute(attributeName).Value);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<object>().Analyze(ex, br);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
                if (br.HasViolations() == false)
                {
                    scope.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Get nodes XML
        /// </summary>
        /// <param name="attributeName">attributeName</param>
        /// <param name="nodePath">nodePath</param>
        /// <param name="tableName">tableName</param>
        /// <param name="columnName">columnName</param>
        /// <param name="queryConditions">queryConditions</param>
        /// <param name="connect">connect</param>
        /// <param name="br">br</param>
        /// <returns>br</returns>
        public static IEnumerable<XElement> GetXmlNodes(string attributeName, string nodePath, string tableName, string columnName, List<string> queryConditions, Data.ConnectBase connect, Data.BusinessResult br)
        {
            // attributeName, nodePath, tableName and columnName are required; the caller's br
            // receives any handled SQL error, and the method returns only the element list.
            ParameterHelper.CheckNullParameter(attributeName, nameof(attributeName));
            ParameterHelper.CheckNullParameter(nodePath, nameof(nodePath));
            ParameterHelper.CheckNullParameter(tableName, nameof(tableName));
            ParameterHelper.CheckNullParameter(columnName, nameof(columnName));
            var result = new List<XElement>();

            // The caller's br is shared with the session, which records SQL errors on it; the
            // session is completed only when br has no violations.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                GetQueryParameters getQueryParameters = new GetQueryParameters()
                {
                    ColumnName = columnName,
                    TableName = tableName,
                    NodePath = nodePath,
                };
                // No condition is given, so GetSelectQuery uses its simple shape and returns one
                // fragment per table row.
                var query = GetSelectQuery(getQueryParameters).Value;

                if (queryConditions != null && queryConditions.Any())
                {
                    query = query.Replace(";", "");
                    query += " AND " + string.Join(" AND ", queryConditions.ToArray());
                    query += ";";
                }

                using (var command = dataAccessSession.CreateSqlCommand(query))
                {
                    // Only @DomainId is added, so every entry in queryConditions must be a
                    // complete predicate that needs no caller parameter.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));

                    // The result object exposes the value as CommandResultAsString; only the first
                    // row's fragment is read.
                    var queryResult = command.ExecuteScalar();
                    if (!string.IsNullOrEmpty(queryResult.CommandResultAsString))
                    {
                        using (var reader = new StringReader("<Root>" + queryResult.CommandResultAsString + "</Root>"))
                        {
                            // Construction de la liste
                            // En utilisant la requête Xpath, on obtiens 1 ou plusieurs noeuds du XML (ils sont stockés en paramètre result)
                            // On va donc parcourir les noeuds afin de remplir la liste attendue 
                            var nodes = XElement.Load(XmlReader.Create(reader));
                            // nodes is the Root wrapper: Elements() gives the top-level nodes of
                            // the fragment, and Descendants() returns every element nested inside
                            // them but not those top-level nodes. For path /Letter/Resendings
                            // returning <Resendings><Resend/><Resend/></Resendings>, the list
                            // holds the two Resend elements.
                            result.AddRange(nodes.Elements().Descendants());
                        }
                    }
                }

                // Completion depends on the caller's br, so violations it already held before this
                // call also prevent Complete.
                if (!br.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Get existing entity in XML
        /// </summary>
        /// <param name="entityIds">entityIds</param>
        /// <param name="getQueryParameters">getQueryParameters</param>
        /// <param name="attributeName">attributeName</param>
        /// <param name="connect">connect</param>
        /// <typeparam name="TType">Entity id type</typeparam>
        /// <returns>List of existing identifiers</returns>
        public static BusinessResult<List<TType>> GetExisting<TType>(List<TType> entityIds, GetQueryParameters getQueryParameters, string attributeName, Progiciel.Data.Connect connect)
            where TType : struct
        {
            Progiciel.Data.Connect localConnect;
            string xml = string.Empty;
            BusinessResult<List<TType>> br = new BusinessResult<List<TType>>();
            BusinessResult<string> brGetSelectQuery = null;
            br.Value = new List<TType>();
            CommonRule commonRule = new CommonRule();
            var nodePath = getQueryParameters.NodePath;

            string nodePathWithoutLastNode, queryNode, rootNode;

            // Sépare les 2 derniers noeuds
            nodePathWithoutLastNode = nodePath.Substring(0, nodePath.LastIndexOf('/'));
            // The path is split at its last "/": "/Letter/Resendings/Resend" gives
            // nodePathWithoutLastNode "/Letter/Resendings", queryNode "Resend" and rootNode
            // "Resendings". A path with no "/" makes LastIndexOf return -1 and the first Substring
            // throw ArgumentOutOfRangeException. The caller's getQueryParameters keeps the
            // shortened NodePath after the call.
            queryNode = nodePath.Substring(nodePath.LastIndexOf('/') + 1);

            // Avec XDocument.Parse, on rajoute une balise racine nécessaire au parsing correct dans la boucle suivante
            rootNode = nodePathWithoutLastNode.Substring(nodePathWithoutLastNode.LastIndexOf('/') + 1);

            // On ré-affecte la valeur de paramètre service nodePath pour adapter la fonction GetSelectQuery sans avoir à créer un paramètre.
            getQueryParameters.NodePath = nodePathWithoutLastNode;

            // Construction de la requête XQuery
            brGetSelectQuery = GetSelectQuery(getQueryParameters);

            // Exécution de la requête pour sélectionner les records en cours d'insertion/PUT
            if (brGetSelectQuery != null && brGetSelectQuery.IsSuccess)
            {
                // Only the first row's Data column is read. SqlException is not caught here, so it
                // propagates after the finally block releases the local connect.
                using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    localConnect = DalHelper.GetConnectLocal(connect);
                    BusinessResult locBR = new BusinessResult();
                    try
                    {
                        using (SqlCommand command = localConnect.CreateSqlCommand(brGetSelectQuery.Value))
                        {
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));

                            using (var dataReader = command.ExecuteReader())
                            {
                                if (dataReader.Read())
                                {
                                    // Data holds the parent node's XML, for example a Resendings
                                    // element with its Resend children.
                                    xml = SqlQueryService.GetStringFromDataReader(dataReader, "Data");
                                }
                            }
                        }
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(localConnect, connect);
                    }

                    if (locBR.HasViolations() == false)
                    {
                        scope.Complete();
                    }
                }
            }

            // Pas de carnets existants donc on continue simplement la construction de la liste qui sera retournée.
            // S'il existe déjà des carnets, on parcourt la liste entière afin de vérifier les données
            if (!string.IsNullOrEmpty(xml))
            {
                // XDocument.Parse needs exactly one root element, which the parent node provides;
                // Elements(rootNode) matches it by name and Elements(queryNode) its children. Each
                // id attribute has its braces removed and is compared case-insensitively with the
                // ToString form of each requested id, so "{AB-12}" matches AB-12. The regex runs
                // with a 100 ms timeout, and an element without the attribute throws
                // NullReferenceException. The original attribute values are kept, braces included.
                var existingEntities = XDocument.Parse(xml)
                    .Elements(rootNode)
                    .Elements(queryNode)
                    .Where(elem => entityIds.Select(x => x.ToString()).Contains(System.Text.RegularExpressions.Regex.Replace(elem.Attribute(attributeName).Value, "[{}]", "", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(100)), StringComparer.OrdinalIgnoreCase))
                    .Select(elem => elem.Attribute(attributeName).Value)
                    .ToList();

                foreach (var existingEntityString in existingEntities)
                {
                    // Each matching attribute string is converted to TType by ConvertStringTo;
                    // duplicates in the XML produce duplicate entries.
                    br.Value.Add(commonRule.ConvertStringTo<TType>(existingEntityString));
                }
            }

            return br;
        }

        /// <summary>
        /// Get node position in query
        /// </summary>
        /// <param name="getQueryParameters">getQueryParameters</param>
        /// <param name="connect">connect</param>
        /// <returns>BusinessResult</returns>
        public static BusinessResult<long> GetNodePosition(GetQueryParameters getQueryParameters, Progiciel.Data.Connect connect)
        {
            // Query :
            //      ;with CTE as
            //      (
            //          SELECT MyTable.MyColumn.value('@Id[1]', 'nvarchar(max)') as Id, ROW_NUMBER() OVER(ORDER BY (SELECT NULL)) as RowNumber
            //          FROM PV_Letter_IN
            //          CROSS APPLY Data.nodes('/Letter/Resendings/Resend') MyTable(MyColumn)
            //          WHERE PV_Letter_IN.DomainId = @DomainId AND MyTable.MyColumn.exist('.[@RepostingId = "4B32602A-91D7-E311-BDE3-A81E8460D139"]') = 1
            //      ) SELECT * FROM CTE WHERE CTE.Id = '58022A4D-FF7D-E611-BDEE-F8E43B034080' ;
            BusinessResult<long> br = new BusinessResult<long>();
            Progiciel.Data.Connect localConnect;
            long result = 0;
            List<SqlParameter> conditionParameters = new List<SqlParameter>();

            // The CTE lists each condition's attribute as a column named after ColumnName plus a
            // row number, for every node matched by NodePath; the outer query then filters on the
            // conditions. XmlConditions must not be null, because the loop below enumerates it
            // without a check.
            string queryString = @"     ;with CTE as
            (
                SELECT ";
            foreach (XmlCondition xmlCondition in getQueryParameters.XmlConditions)
            {
                // The value path gets "@" prepended when missing, while the alias keeps ColumnName
                // as given so the outer WHERE can refer to CTE.ColumnName; ColumnName Id with
                // NodeType nvarchar(max) gives value('@Id[1]', 'nvarchar(max)') as Id. The
                // trailing comma is needed because ROW_NUMBER follows.
                queryString += string.Format(CultureInfo.InvariantCulture, @"MyTable.MyColumn.value('{0}[1]', '{1}') as {2},", xmlCondition.ColumnName.StartsWith("@", StringComparison.OrdinalIgnoreCase) ? xmlCondition.ColumnName : "@" + xmlCondition.ColumnName, xmlCondition.NodeType, xmlCondition.ColumnName);
            }
            queryString += string.Format(CultureInfo.InvariantCulture, @"     ROW_NUMBER() OVER(ORDER BY (SELECT NULL)) as RowNumber
                                FROM    {0}
                                CROSS APPLY {1}.nodes('{2}') MyTable(MyColumn)
                                WHERE {0}.DomainId = @DomainId", getQueryParameters.TableName, getQueryParameters.ColumnName, getQueryParameters.NodePath);

            // Main conditions are appended inside the CTE, so they limit the table rows before the
            // nodes are numbered.
            if (getQueryParameters.MainQueryConditions != null)
            {
                queryString += " AND " + string.Join(" AND ", getQueryParameters.MainQueryConditions.ToArray());
            }
            // With an ordering column, the window order is replaced so row numbers follow that
            // attribute; @Number with type int gives ROW_NUMBER() OVER(ORDER BY
            // MyTable.MyColumn.value('@Number[1]', 'int')).
            if (string.IsNullOrEmpty(getQueryParameters.OrderByColumnName) == false)
            {
                queryString = queryString.Replace("ROW_NUMBER() OVER(ORDER BY (SELECT NULL))", string.Format(CultureInfo.InvariantCulture, @"ROW_NUMBER() OVER(ORDER BY MyTable.MyColumn.value('{0}[1]', '{1}'))", getQueryParameters.OrderByColumnName, getQueryParameters.OrderByColumnType));
            }

            queryString += " ) SELECT * FROM CTE ";
            // Condition values are sent as parameters named by their position; two conditions on
            // Id and Type produce WHERE CTE.Id = @XmlConditionValue0 AND CTE.Type =
            // @XmlConditionValue1 when their operators render as =.
            if (getQueryParameters.XmlConditions != null && getQueryParameters.XmlConditions.Any())
            {
                queryString += string.Format(CultureInfo.InvariantCulture, " WHERE CTE.{0} {1} @XmlConditionValue0 ", getQueryParameters.XmlConditions[0].ColumnName, getQueryParameters.XmlConditions[0].RelationalOperator.GetDataValue());
                conditionParameters.Add(new SqlParameter("@XmlConditionValue0", string.Format(CultureInfo.InvariantCulture, "{0}", getQueryParameters.XmlConditions[0].Value)));
                for (int i = 1; i < getQueryParameters.XmlConditions.Count; i++)
                {
                    string conditionParameterName = string.Format(CultureInfo.InvariantCulture, "@XmlConditionValue{0}", i);
                    queryString += string.Format(CultureInfo.InvariantCulture, "   AND CTE.{0} {1} {2} ", getQueryParameters.XmlConditions[i].ColumnName, getQueryParameters.XmlConditions[i].RelationalOperator.GetDataValue(), conditionParameterName);
                    conditionParameters.Add(new SqlParameter(conditionParameterName, string.Format(CultureInfo.InvariantCulture, "{0}", getQueryParameters.XmlConditions[i].Value)));
                }
            }
            queryString += " ;";

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);
                try
                {
                    using (SqlCommand command = localConnect.CreateSqlCommand(queryString))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        command.Parameters.AddRange(conditionParameters.ToArray());
                        using (var dataReader = command.ExecuteReader())
                        {
                            // Only the first returned row is read; RowNumber starts at 1, so a
                            // result of 0 means that no node matched. SqlException is not caught
                            // and propagates after the finally block.
                            if (dataReader.Read())
                            {
                                result = SqlQueryService.GetLongFromDataReader(dataReader, "RowNumber");
                            }
                        }
                    }
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }

                if (br.HasViolations() == false)
                {
                    scope.Complete();
                }

                br.Value = result;
                return br;
            }
        }

        /// <summary>
        /// Get node count in query
        /// </summary>
        /// <param name="nodePath">nodePath</param>
        /// <param name="tableName">tableName</param>
        /// <param name="columnName">columnName</param>
        /// <param name="queryConditions">queryConditions</param>
        /// <param name="sqlParameters">sqlParameters</param>
        /// <param name="connect">connect</param>
        /// <returns>count</returns>
        public static BusinessResult<int> GetNodeCount(string nodePath, string tableName, string columnName, List<string> queryConditions, List<SqlParameter> sqlParameters, Progiciel.Data.Connect connect)
        {
            BusinessResult<int> br = new BusinessResult<int>();

            Progiciel.Data.Connect localConnect;
            string queryString;

            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                localConnect = DalHelper.GetConnectLocal(connect);

                // COUNT(*) over the CROSS APPLY counts matched nodes summed across every table row
                // that passes the filters; a row whose column is NULL contributes no nodes.
                queryString = string.Format(CultureInfo.InvariantCulture, @" SELECT 
                                COUNT(*)
                                FROM {0}
                                CROSS APPLY {1}.nodes('{2}') MyTable(MyColumn)
                                WHERE {0}.DomainId = @DomainId", tableName, columnName, nodePath);

                // Conditions are joined with AND after the domain filter; their values come from
                // sqlParameters.
                if (queryConditions != null && queryConditions.Any())
                {
                    queryString += " AND " + string.Join(" AND ", queryConditions.ToArray());
                }
                queryString += " ;";

                try
                {
                    SqlCommand command;
                    using (command = localConnect.CreateSqlCommand(queryString))
                    {
                        // Caller parameters are added before @DomainId; SqlClient binds by name,
                        // so the order does not matter.
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.Add(param);
                            }
                        }
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));

                        var result = command.ExecuteScalar();
                        // COUNT always returns one row, so the scalar is a number that is
                        // converted with the invariant culture.
                        if (result != null)
                        {
                            br.Value = Convert.ToInt32(result, CultureInfo.InvariantCulture);
                        }
                    }

                    if (br.HasViolations() == false)
                    {
                        scope.Complete();
                    }

                    return br;
                }
                catch (SqlException ex)
                {
                    // On a SqlException Value keeps its default and the error becomes a violation.
                    new SqlDataExceptionHandler<object>().Analyze(ex, br);
                    return br;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        /// <summary>
        /// Escape a value written in a SQL string literal
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>escaped value</returns>
        private static string EscapeSqlLiteral(object value)
        {
            // Formats any value with the invariant culture, where null becomes an empty string,
            // and doubles each single quote for use inside a '...' SQL literal; O'Neil becomes
            // O''Neil.
            return string.Format(CultureInfo.InvariantCulture, "{0}", value).Replace("'", "''");
        }
    }
}
