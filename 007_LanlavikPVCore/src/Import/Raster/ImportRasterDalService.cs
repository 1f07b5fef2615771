/*
 * Finds the Id of the raster import parameters for the current domain, falling back to the row of
 * the Lanlavik domain, inside its own new transaction. SQL errors become violations on the
 * supplied BusinessResult, and the method then returns null.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Import.Raster;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Import.Raster
{
    public class ImportRasterDalService
    {
        public ImportRasterParameter LoadImportRasterParameters(BusinessResult businessResult)
        {
            // A null businessResult is replaced by a local one, so violations raised in that case
            // are not visible to the caller.
            if(businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            ImportRasterParameter result = null;

            // RequiresNew keeps this read in a transaction independent of any ambient one; it is
            // completed only when no violation was recorded.
            using (TransactionScope mainTransactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connectAccess = new Connect())
                {
                    // Rows of the current domain sort last (key 1), after those of the Lanlavik
                    // domain (key 0), and the loop below keeps overwriting result, so the domain's
                    // own row wins. With both present the order is Lanlavik, then domain, and the
                    // domain's Id is returned. With no rows the result stays null.
                    string sqlCommandText = "SELECT PV.ImportRaster.Id as Id " +
                                               "FROM PV.ImportRaster " +
                                               "WHERE (PV.ImportRaster.DomainId = @DomainId OR PV.ImportRaster.DomainId = @LanlavikDomainId) " +
                                               "ORDER BY CASE WHEN PV.ImportRaster.DomainId = @DomainId THEN 1 ELSE 0 END;";

                    try
                    {
                        connectAccess.Open();

                        using (SqlCommand cmd = connectAccess.CreateSqlCommand(sqlCommandText))
                        {
                            cmd.Parameters.Clear();

                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    result = new ImportRasterParameter();
                                    result.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                }
                            }
                        }

                        if (!businessResult.HasViolations())
                            mainTransactionScope.Complete();
                    }
                    catch (SqlException ex)
                    {
                        SqlDataExceptionHandlerImportParameters importParametersExceptionHandler = new SqlDataExceptionHandlerImportParameters();
                        importParametersExceptionHandler.Analyze(ex, businessResult);
                        return null;
                    }
                }
            }

            return result;
        }

    }
}
