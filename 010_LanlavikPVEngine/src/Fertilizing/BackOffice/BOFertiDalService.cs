/*
 * Reads and writes the formula trees stored in PV_System.FertiVariableDescription, and runs
 * back-office queries over fertilizing methods, crops and chosen descriptions. LoadFormulas builds
 * a SELECT whose columns and filters follow the FertiInfoLevel flags and MethodId, then
 * deserializes each stored JSON tree into a Node root. SaveComputedTrees and DeleteComputedTrees
 * write those trees back or clear them inside a TransactionScope, on a separate SqlConnection
 * built from GetConnectionString. The lookup methods run through a DataAccessSession that uses the
 * caller's Connect when one is given, and complete it only when the BusinessResult reports
 * success. LoadFormulas and SaveComputedTrees catch SqlException and pass it to
 * SqlDataExceptionHandlerComputedTree, which records it in the BusinessResult.
 */
#region USING

using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Parser;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

#endregion USING

namespace Lanlavik.PV.Engine.Fertilizing.BackOffice
{
    /// <summary>
    /// The class has no fields. Each call opens and disposes its own connection or session, so an
    /// instance can be created for a single use.
    /// </summary>
    public class BOFertiDalService
    {
        /// <summary>
        /// Gets the computed trees corresponding to the fertiEngineSettings parameter
        /// </summary>
        /// <param name="fertiEngineFilter">Fertilizing engine filter</param>
        /// <returns>ComputedTreeCollection</returns>
        public ComputedTreeCollection LoadFormulas(FertiEngineFilter fertiEngineFilter, BusinessResult businessResult)
        {
            // A missing filter or info level fails before any connection is opened.
            ParameterHelper.CheckNullParameter(fertiEngineFilter, "fertiFilter");
            ParameterHelper.CheckNullParameter(fertiEngineFilter.FertiInfoLevel, "fertiFilter.FertiInfoLevel");
            // MethodId is required only when main formulas are requested. Otherwise a null
            // MethodId simply leaves out the FertiVarDescChosen join and its condition below.
            if (fertiEngineFilter.MainFormula)
            {
                ParameterHelper.CheckNullParameter(fertiEngineFilter.MethodId, "fertiFilter.MethodId");
            }

            // This stays null if the query throws a SqlException. A database failure therefore
            // returns null rather than an empty collection, and the error is found in
            // businessResult.
            ComputedTreeCollection computedTrees = null;

            // When the caller passes null, errors go into a local result that is dropped on
            // return.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (Connect connect = new Connect())
            {
                connect.Open();

                // These four columns are always selected, and the reader below reads them by these
                // aliases.
                string sqlStatement = "SELECT  \r\n" +
                                      "    PV_System.FertiVariableDescription.Id,\r\n" +
                                      "    PV_System.FertiVariableDescription.Code AS FertiVariableDescriptionCode,\r\n" +
                                      "    PV_System.FertiVariableDescription.FertiVariableId,\r\n" +
                                      "    PV_System.FertiVariable.Code AS FertiVariableCode";

                // Add other columns
                if ((fertiEngineFilter.FertiInfoLevel & FertiInfoLevels.FormulaTextInfo) == FertiInfoLevels.FormulaTextInfo)
                {
                    // FertiInfoLevel is a flag set. The same flag is tested again when rows are
                    // read, because the Formula column exists in the result only when this line
                    // adds it.
                    sqlStatement += ", PV_System.FertiVariableDescription.Formula";
                }

                // Add other columns
                if ((fertiEngineFilter.FertiInfoLevel & FertiInfoLevels.ComputedTree) == FertiInfoLevels.ComputedTree)
                {
                    // The ComputedTree column is added only for this flag, and the read loop tests
                    // the same flag before reading it.
                    sqlStatement += ", PV_System.FertiVariableDescription.ComputedTree";
                }


                // The join matches on both Id and DomainId, so a variable from another domain
                // never pairs with a description.
                sqlStatement += "\r\nFROM PV_System.FertiVariableDescription\r\n" +
                                "    INNER JOIN PV_System.FertiVariable ON (PV_System.FertiVariable.Id = PV_System.FertiVariableDescription.FertiVariableId AND PV_System.FertiVariable.DomainId = PV_System.FertiVariableDescription.DomainId) ";

                // Optional for GOLD runtime, not for V2 PolyVal runtime
                if (fertiEngineFilter.MethodId.HasValue)
                {
                    // This join limits rows to descriptions chosen for a method. Its table is used
                    // by the @MethodId condition further down, so both MethodId branches must stay
                    // in step.
                    sqlStatement +=
                        "\t\r\n    INNER JOIN PV.FertiVarDescChosen ON (PV_System.FertiVariableDescription.Id = PV.FertiVarDescChosen.FertiVariableDescriptionId AND PV.FertiVarDescChosen.DomainId = PV_System.FertiVariableDescription.DomainId) ";
                }

                // Each optional condition ends with AND, and the fixed kind and domain condition
                // is always appended last to close the clause. For example, with MainFormula and
                // MethodId set, the clause reads IsMainFertiVar = 1 AND FertiMethodId = @MethodId
                // AND FertiVariableDescriptionKindId = 3 AND DomainId = @DomainId.
                sqlStatement += "\r\nWHERE ";

                if (fertiEngineFilter.MainFormula)
                {
                    sqlStatement += " PV_System.FertiVariable.IsMainFertiVar = 1 AND ";
                }

                if (fertiEngineFilter.MethodId.HasValue)
                {
                    sqlStatement += " PV.FertiVarDescChosen.FertiMethodId = @MethodId AND";
                }

                if ((fertiEngineFilter.FertiInfoLevel & FertiInfoLevels.ComputedTree) == FertiInfoLevels.ComputedTree)
                {
                    // When trees are requested, rows with no stored tree are excluded, so every
                    // returned row carries a stored tree.
                    sqlStatement += " PV_System.FertiVariableDescription.ComputedTree is not null AND";
                }

                // Only description kind 3 is loaded, and this value is fixed in the SQL text.
                sqlStatement +=
                    " PV_System.FertiVariableDescription.FertiVariableDescriptionKindId = 3 AND \r\n    PV_System.FertiVariableDescription.DomainId = @DomainId;";

                try
                {
                    using (SqlCommand cmd = connect.CreateSqlCommand(sqlStatement))
                    {
                        // @DomainId is always in the SQL, so its parameter is always added.
                        // @MethodId is added only when its condition was emitted above.
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        if (fertiEngineFilter.MethodId.HasValue)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@MethodId", fertiEngineFilter.MethodId));
                        }

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // The collection is created once the reader is open. A query with no
                            // matching rows returns an empty collection, not null.
                            computedTrees = new ComputedTreeCollection();

                            // The serializer options are fetched once per call and reused for
                            // every row.
                            JsonSerializerOptions jsonOptions = NodeJsonSerializerOptions.Get();

                            while (reader.Read())
                            {
                                ComputedTree computedTree = new ComputedTree();

                                computedTree.FertiVariableDescriptionId = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                computedTree.FertiVariableDescriptionCode = SqlQueryService.GetStringFromDataReader(reader, "FertiVariableDescriptionCode");
                                computedTree.FertiVariableCode = SqlQueryService.GetStringFromDataReader(reader, "FertiVariableCode");
                                computedTree.FertiVariableId = SqlQueryService.GetIntFromDataReader(reader, "FertiVariableId");

                                // Gets other info immediately
                                if ((fertiEngineFilter.FertiInfoLevel & FertiInfoLevels.FormulaTextInfo) == FertiInfoLevels.FormulaTextInfo)
                                {
                                    computedTree.FormulaText = SqlQueryService.GetStringFromDataReader(reader, "Formula");
                                    // A NULL Formula column becomes an empty string, so
                                    // FormulaText is non-null whenever this level was requested.
                                    computedTree.FormulaText ??= "";
                                }

                                if ((fertiEngineFilter.FertiInfoLevel & FertiInfoLevels.ComputedTree) == FertiInfoLevels.ComputedTree)
                                {
                                    // The column holds serialized Node JSON. It is read with the
                                    // same options that SaveComputedTrees passes when writing it.
                                    computedTree.RootNode = SqlQueryService.GetJsonObject<Node>(reader, "ComputedTree", jsonOptions);
                                }

                                // Add the computed tree
                                computedTrees.Add(computedTree);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Analyze the error
                    new SqlDataExceptionHandlerComputedTree().Analyze(ex, businessResult);
                }
            }

            return computedTrees;
        }

        /// <summary>
        /// Saves the computed trees.
        /// </summary>
        /// <param name="computedTrees">Array of computed trees</param>
        public void SaveComputedTrees(ComputedTreeCollection computedTrees, BusinessResult businessResult)
        {
            // A null collection is rejected before any transaction is started.
            ParameterHelper.CheckNullParameter(computedTrees, nameof(computedTrees));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // All updates share one ambient transaction. If Complete is skipped, disposing the
            // scope rolls back every update already made.
            using (TransactionScope ts = new TransactionScope())
            {
                // The new SqlConnection is opened inside the scope, so it enlists in the ambient
                // transaction. If the connection string is empty, nothing is written.
                string cnxString = GetConnectionString();
                if (!String.IsNullOrEmpty(cnxString))
                {
                    using SqlConnection cnx = new SqlConnection
                    {
                        ConnectionString = cnxString
                    };
                    cnx.Open();

                    // The update matches Id, FertiVariableId and DomainId together. A tree whose
                    // ids match no row in the current domain updates nothing and raises no error.
                    string sqlStatement = "UPDATE PV_System.FertiVariableDescription\r\n" +
                                          "                                                 SET ComputedTree =@ComputedTree\r\n" +
                                          "                                              WHERE\r\n" +
                                          "                                                 (Id = @FertiVariableDescriptionId) AND\r\n" +
                                          "                                                 (FertiVariableId = @FertiVariableId) AND\r\n" +
                                          "                                                 (DomainId = @DomainId);";

                    JsonSerializerOptions jsonOptions = NodeJsonSerializerOptions.Get();

                    foreach (ComputedTree computedTree in computedTrees)
                    {
                        // Null entries in the collection are skipped.
                        if (computedTree != null)
                        {
                            // On the first SqlException the error is analyzed against the failing
                            // tree and the loop breaks, so later trees are not attempted.
                            try
                            {
                                using (SqlCommand command = cnx.CreateCommand())
                                {
                                    command.CommandText = sqlStatement;
                                    // RootNode is serialized with the same options LoadFormulas
                                    // uses to read it back.
                                    command.Parameters.Add(SqlQueryService.CreateVarBinaryParameter("@ComputedTree", computedTree.RootNode, jsonOptions));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiVariableDescriptionId", computedTree.FertiVariableDescriptionId));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiVariableId", computedTree.FertiVariableId));
                                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                // Analyze the error
                                new SqlDataExceptionHandlerComputedTree().Analyze(ex, computedTree, businessResult);

                                // Stop 
                                break;
                            }
                        }
                    }
                }

                // This checks the whole BusinessResult, so violations already present in a result
                // supplied by the caller also block the commit.
                if (!businessResult.HasViolations())
                {
                    ts.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes all the computed trees.
        /// </summary>
        /// <returns>BusinessResult</returns>
        public BusinessResult DeleteComputedTrees()
        {
            // The result starts empty and is used only to decide the commit.
            BusinessResult result = new BusinessResult();

            using (TransactionScope ts = new TransactionScope())
            {
                // As in SaveComputedTrees, the connection is opened inside the scope so the update
                // enlists in the transaction.
                string cnxString = GetConnectionString();
                if (!String.IsNullOrEmpty(cnxString))
                {
                    using SqlConnection cnx = new SqlConnection
                    {
                        ConnectionString = cnxString
                    };
                    cnx.Open();

                    using (SqlCommand command = cnx.CreateCommand())
                    {
                        // The statement has no WHERE clause, so it clears ComputedTree on every
                        // row of the table, across all domains.
                        string sqlStatement = "Update [PV_System].[FertiVariableDescription]\r\n" +
                                              "                                SET ComputedTree = NULL;";
                        command.CommandText = sqlStatement;
                        command.ExecuteNonQuery();
                    }
                }

                // A SqlException from the update is not caught in this method. It propagates, and
                // disposing the scope without Complete rolls the update back.
                if (!result.HasViolations())
                {
                    ts.Complete();
                }

            }

            return result;
        }

        /// <summary>
        /// Get the fertilizing method Id, from its code
        /// </summary>
        /// <param name="methodCode">Method code</param>
        /// <param name="connect">Current connection</param>
        /// <returns>Method Id</returns>
        public BusinessResult<Guid> GetFertiMethodId(string methodCode, Connect connect = null)
        {
            // A null method code is rejected before any session is opened.
            ParameterHelper.CheckNullParameter(methodCode, nameof(methodCode));

            BusinessResult<Guid> result = null;
            // Because the default is Guid.Empty, an unknown code gives a successful result whose
            // Value is Guid.Empty rather than an error.
            Guid methodId = Guid.Empty;

            try
            {
                result = new BusinessResult<Guid>();
                // DalHelper picks the caller's connection and transaction option when connect is
                // given, or local ones otherwise. The session receives result, and the code checks
                // result.IsSuccess after executing the query.
                using (DataAccessSession<SqlDataExceptionHandler<object>> accessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(DalHelper.GetConnectLocal(connect), DalHelper.GetTransactionScopeOption(connect), result))
                {
                    string sqlStatement = @"SELECT PV.FertiMethod.Id AS FertiMethodId
                                    FROM PV.FertiMethod
                                    WHERE PV.FertiMethod.Code = @methodCode;";

                    using (DataAccessCommand cmd = accessSession.CreateSqlCommand(sqlStatement))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@methodCode", methodCode, false));

                        using (DataAccessReaderResult cmdResult = cmd.ExecuteReader())
                        {
                            if (result.IsSuccess)
                            {
                                // If several rows share the code, the last row read decides the
                                // Id.
                                while (cmdResult.Read())
                                {
                                    methodId = cmdResult.GetGuidValue("FertiMethodId");
                                }
                                result.Value = methodId;
                            }
                        }
                    }

                    if (result.IsSuccess)
                    {
                        // The session is completed only when no error was recorded.
                        accessSession.Complete();
                    }
                }
            }
            catch
            {
                // Any exception is swallowed, and whatever result holds at that point is returned.
                return result;
            }

            return result;
        }

        /**************************************************************/
        /****************** backoffice test methods *******************/
        /**************************************************************/

        /// <summary>
        /// Gets the crops that the associated fertiMethod is not define
        /// </summary>
        /// <param name="connect">Current connection</param>
        /// <returns>List of fertiCrop name that the associated fertiMethod wait for</returns>
        public static BusinessResult<List<string>> GetFertiCropWithoutMethod(Connect connect = null)
        {
            BusinessResult<List<string>> result = null;
            string fertiCropName;

            // This lists the names of crops whose Id never appears in
            // PV.FertiMethod_Crop_Loc_SoilKind.
            string sqlStatement = @"   SELECT PV.FertiCrop.Name AS Name
                                FROM PV.FertiCrop
                                WHERE PV.FertiCrop.Id NOT IN (  SELECT DISTINCT PV.FertiMethod_Crop_Loc_SoilKind.FertiCropId
                                                                FROM PV.FertiMethod_Crop_Loc_SoilKind);";

            try
            {
                result = new BusinessResult<List<string>>();
                using (DataAccessSession<SqlDataExceptionHandler<object>> accessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(DalHelper.GetConnectLocal(connect), DalHelper.GetTransactionScopeOption(connect), result))
                {
                    using (DataAccessCommand cmd = accessSession.CreateSqlCommand(sqlStatement))
                    {
                        using (DataAccessReaderResult cmdResult = cmd.ExecuteReader())
                        {
                            if (result.IsSuccess)
                            {
                                // The list is created only on success. After a failure, Value
                                // keeps its default.
                                result.Value = new List<string>();

                                while (cmdResult.Read())
                                {
                                    fertiCropName = cmdResult.GetStringValue("Name");
                                    result.Value.Add(fertiCropName);
                                }
                            }
                        }
                    }

                    if (result.IsSuccess)
                    {
                        accessSession.Complete();
                    }
                }
            }
            catch
            {
                // Any exception is swallowed, and the partly filled result is returned.
                return result;
            }

            return result;
        }

        /// <summary>
        /// Gets the number of injected backoffice values
        /// </summary>
        /// <param name="connect">Current connection</param>
        /// <returns>List of KeyValuePairs of methodCode and the number of loaded data</returns>
        public static BusinessResult<List<KeyValuePair<string, int>>[]> GetInjectedDataNumber(Connect connect = null)
        {
            BusinessResult<List<KeyValuePair<string, int>>[]> result = new BusinessResult<List<KeyValuePair<string, int>>[]>();
            // For one description kind and the current domain, this counts the chosen descriptions
            // per method code, ordered by code. The query is run once per kind.
            string sqlStatement = @"  SELECT PV.FertiMethod.Code AS Code, COUNT(PV.FertiMethod.Code) AS Count
                                        FROM PV_System.FertiVariableDescription
                                        INNER JOIN PV.FertiVarDescChosen ON (PV_System.FertiVariableDescription.Id = PV.FertiVarDescChosen.FertiVariableDescriptionId AND PV.FertiVarDescChosen.DomainId = PV_System.FertiVariableDescription.DomainId)
                                        INNER JOIN PV.FertiMethod ON (PV.FertiMethod.Id = PV.FertiVarDescChosen.FertiMethodId)
                                        WHERE PV_System.FertiVariableDescription.FertiVariableDescriptionKindId = @FertiVariableDescriptionKindId
                                        AND PV_System.FertiVariableDescription.DomainId = @LanlavikDomainId
                                        GROUP BY PV.FertiMethod.Code
                                        ORDER BY PV.FertiMethod.Code;";

            // Slot i holds the counts for kind i + 1, so slot 0 is kind 1 and slot 2 is kind 3.
            result.Value = new List<KeyValuePair<string, int>>[3];

            string fertiCropName;
            int count;
            using (DataAccessSession<SqlDataExceptionHandler<object>> accessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(DalHelper.GetConnectLocal(connect), DalHelper.GetTransactionScopeOption(connect), result))
            {
                // The three queries run in order on one session. A slot stays null if result is no
                // longer successful when its query returns.
                for (int kind = 0; kind < 3; kind++)
                {
                    
                    using (DataAccessCommand cmd = accessSession.CreateSqlCommand(sqlStatement))
                    {
                        cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        cmd.SetParam("@FertiVariableDescriptionKindId", (kind + 1));

                        using (DataAccessReaderResult cmdResult = cmd.ExecuteReader())
                        {
                            if (result.IsSuccess)
                            {
                                result.Value[kind] = new List<KeyValuePair<string, int>>();

                                while (cmdResult.Read())
                                {
                                    fertiCropName = cmdResult.GetStringValue("Code");
                                    // COUNT is read as an int and paired with the method code.
                                    count = cmdResult.GetValue<int>("Count");
                                    result.Value[kind].Add(new KeyValuePair<string, int>(fertiCropName, count));
                                }
                            }
                        }
                    }
                }

                // The session is completed once, after all three kinds have been read.
                if (result.IsSuccess)
                {
                    accessSession.Complete();
                }
            }

            return result;
        }
        
        /// <summary>
        /// Gets the injected datas codes from a methodCode
        /// </summary>
        /// <param name="connect">Current connection</param>
        /// <param name="methodCode">FertiMethod code</param>
        /// <returns>List of fertiVariableDescription code that wait for</returns>
        public static BusinessResult<List<string>[]> GetInjectedData(Connect connect, string methodCode)
        {
            BusinessResult<List<string>[]> result = new BusinessResult<List<string>[]>();

            // Unlike the count query, the FertiVarDescChosen join here matches on description Id
            // only. The domain is still filtered in the WHERE clause.
            string sqlStatement = @"   SELECT PV_System.FertiVariableDescription.Code AS FertiVariableDescriptionCode
                                FROM PV_System.FertiVariableDescription
                                INNER JOIN PV.FertiVarDescChosen ON (PV.FertiVarDescChosen.FertiVariableDescriptionId = PV_System.FertiVariableDescription.Id)
                                INNER JOIN PV.FertiMethod ON (PV.FertiMethod.Id = PV.FertiVarDescChosen.FertiMethodId)
                                WHERE PV.FertiMethod.Code = @MethodCode
                                AND PV_System.FertiVariableDescription.FertiVariableDescriptionKindId = @FertiVariableDescriptionKindId
                                AND PV_System.FertiVariableDescription.DomainId = @LanlavikDomainId
                                ORDER BY FertiVariableDescriptionCode;";

            // Same slot layout as GetInjectedDataNumber: slot i holds the codes for kind i + 1,
            // ordered by code.
            result.Value = new List<string>[3];

            string fertiCropName;
            using (DataAccessSession<SqlDataExceptionHandler<object>> accessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(DalHelper.GetConnectLocal(connect), DalHelper.GetTransactionScopeOption(connect), result))
            {
                for (int kind = 0; kind < 3; kind++)
                {
                    using (DataAccessCommand cmd = accessSession.CreateSqlCommand(sqlStatement))
                    {
                        cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        cmd.SetParam("@FertiVariableDescriptionKindId", (kind + 1));
                        // methodCode is bound as given, and all three kinds use the same code.
                        cmd.SetParam("@MethodCode", methodCode);

                        using (DataAccessReaderResult cmdResult = cmd.ExecuteReader())
                        {
                            if (result.IsSuccess)
                            {
                                result.Value[kind] = new List<string>();

                                while (cmdResult.Read())
                                {
                                    fertiCropName = cmdResult.GetStringValue("FertiVariableDescriptionCode");
                                    result.Value[kind].Add(fertiCropName);
                                }

                            }
                        }
                    }

                    // Here Complete sits inside the loop, so it is called after each kind that
                    // succeeds, up to three times on the same session.
                    if (result.IsSuccess)
                    {
                        accessSession.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the DB connection string
        /// </summary>
        /// <returns>the database's connection string</returns>
        private static string GetConnectionString()
        {
            string result = String.Empty;

            // A Connect is created only to read its connection string, and it is disposed before
            // that string is used.
            using (Connect connect = new Connect())
            {
                // Appending Trusted_Connection=Yes makes the separate SqlConnection use Windows
                // integrated authentication.
                result = connect.CurrentConnection.ConnectionString + ";Trusted_Connection=Yes";
            }

            return result;
        }
    }
}
