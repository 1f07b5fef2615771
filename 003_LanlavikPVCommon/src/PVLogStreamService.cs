/*
 * Hands back, then clears, the trace data stored for the current third in the current domain.
 * GetFertiTrace reads every TraceData row for that domain and third, joins them in read order into
 * one byte array and exposes it as a MemoryStream. It then calls DeleteFertiTrace, so the rows are
 * removed after each read. Each method finds the third through PVContextService.GetCurrentThird on
 * its own Connect and runs in its own RequiresNew scope. SQL errors are analyzed into a
 * BusinessResult and are not rethrown.
 */
using System.Linq;
using System.IO;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel.Streaming;
using System.Transactions;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Service d'envoi/réception de fichier de trace
    /// </summary>
    public class PVLogStreamService : ServiceBase, IPVLogStreamService
    {
        /// <summary>
        /// Retourne le fichier de trace fertilia envoyé par l'utilisateur
        /// </summary>
        public PVLogStreamResponse GetFertiTrace(PVLogStreamParameters pvLogParameters)
        {
            ParameterHelper.CheckNullParameter(pvLogParameters, "PVLogParameters");

            PVLogStreamResponse response = new PVLogStreamResponse();
            response.Br = new BusinessResult();
            // Starts empty, so a zero-length stream is returned when no row exists.
            byte[] ts = new byte[] { };
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    string query = string.Empty;

                    query = @"SELECT [TraceData]
                                        FROM [PV].[FertiTraceData]
                                        WHERE
                                            [DomainId] = @DomainId
                                            AND [ThirdId] = @ThirdId";

                    try
                    {
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // GetCurrentThird runs on this same connection and writes its errors
                            // into response.Br; it returns Guid.Empty when the user has no third.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId",
                                PVContextService.GetCurrentThird(connect, response.Br)));

                            using (SqlDataReader dr = sqlCommand.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    var temp = SqlQueryService.GetSqlBytesFromDataReader(dr, "TraceData");

                                    // Each row's bytes are added after those already read, so rows
                                    // of 3 and 5 bytes give one 8-byte array.
                                    ts = ts.Concat(temp).ToArray();
                                }
                                if (ts != null)
                                {
                                    response.Stream = new MemoryStream(ts);
                                }
                            }
                        }

                        if (!response.Br.HasViolations())
                        {
                            // The read scope completes before the delete. DeleteFertiTrace opens
                            // its own RequiresNew scope and its own Connect, so its commit does
                            // not depend on this scope.
                            scope.Complete();
                        }

                        // suppression systematique de la trace envoyée par l'utilisateur

                        BusinessResult br = new BusinessResult();

                        // Errors from the delete go into a separate result and are merged
                        // afterwards, so the trace already read is still returned if deletion
                        // fails.
                        DeleteFertiTrace(pvLogParameters, br);

                        response.Br.Merge(br);
                    }
                    catch (SqlException sqlEx)
                    {
                        // A SqlException raised here, including one rethrown by GetCurrentThird,
                        // is recorded in response.Br and the response is still returned.
                        new SqlDataExceptionHandler<object>().Analyze(sqlEx, response.Br);
                    }
                }
            }


            return response;
        }

        /// <summary>
        /// Supprime les traces fertilia envoyées par l'utilisateur
        /// </summary>
        public void DeleteFertiTrace(PVLogStreamParameters pvLogParameters, BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(pvLogParameters, "PVLogParameters");
            // br must not be null, because its violations decide whether the delete commits.
            ParameterHelper.CheckNullParameter(br, "br");

            string sqlCmd;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    sqlCmd = @"DELETE FROM PV.FertiTraceData
                                        WHERE
                                            PV.FertiTraceData.DomainId = @DomainId
                                            AND PV.FertiTraceData.ThirdId = @thirdId";
                    try
                    {
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlCmd))
                        {
                            sqlCommand.Parameters.Clear();

                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId",
                                PVContextService.GetCurrentThird(connect, br)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // Removes every row for the current domain and third, however many
                            // trace pieces were stored.
                            sqlCommand.ExecuteNonQuery();

                            // With violations in br, the scope is disposed without completing and
                            // the rows stay.
                            if (!br.HasViolations())
                            {
                                scope.Complete();
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        // The error is recorded in br and not rethrown.
                        new SqlDataExceptionHandler<object>().Analyze(sqlEx, br);
                    }
                }
            }
        }
    }
}
