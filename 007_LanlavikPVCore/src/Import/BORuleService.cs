/*
 * Checks that an import's name is not already used by another import task visible to the current
 * domain or to the shared Lanlavik domain. The single static method opens a data access session,
 * runs one IF EXISTS query and turns a match into a unicity error on the returned result. The
 * session is completed only when no error was recorded, so callers read the result instead of
 * catching an exception for a duplicate name.
 */
using System.Diagnostics.CodeAnalysis;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Core.Import
{
    [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
    [SuppressMessage("Microsoft.Security", "CA5122:P/Invoke"), SuppressMessage("Microsoft.Security", "CA5122:P/Invoke")]
    [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
    [SuppressMessage("Microsoft.Security", "CA5122:P/Invoke")]
    public static class BORuleService
    {
        /// <summary>
        /// Check name unicity
        /// </summary>
        /// <param name="importParameters">Import parameters</param>
        /// <param name="connect">Database connection</param>
        /// <returns>List of errors</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static BusinessResult CheckImportNameUnicity(ImportParameters importParameters, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            // Name is validated before any session or command is created, so a missing name fails
            // without touching the database.
            ParameterHelper.CheckNullParameter(importParameters.Name, "Name");
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Matches tasks of kind 'IMP' with IEKindId 1 whose stored name or resource-string
                // name equals @Name; excluding @Id lets an existing import be re-saved under its
                // own name, and the domain clause also counts names in the shared Lanlavik domain.
                string queryString = @"   IF EXISTS ( SELECT  PV.TaskPV.Name

                                                    FROM    PV.TaskPV
                                                    INNER JOIN PV.IE ON PV.TaskPV.Id = PV.IE.Id

                                                    WHERE   PV.TaskPV.TaskPVKindCode = 'IMP' 
                                                        AND PV.IE.IEKindId = 1 
                                                        AND (PV.TaskPV.Name = @Name OR " + SqlQueryService.GetResourceStringFromTarget("PV.TaskPV.NameResourceId")+ @" = @Name)
                                                        AND PV.TaskPV.Id <> @Id 
                                                        AND (PV.TaskPV.DomainId = @DomainId OR PV.TaskPV.DomainId = @LanlavikDomainId))
                                            SELECT 1
                                        ELSE
                                            SELECT 0;";

                using (DataAccessCommand sqlCommand = dataAccessSession.CreateSqlCommand(queryString))
                {
                    sqlCommand.SetParam("@Name", importParameters.Name);
                    sqlCommand.SetParam("@Id", importParameters.Id);
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    // A result of 1 means a clash: another import in the current domain already
                    // named "Stock" with a different Id makes the query return 1, and the error
                    // carries that name as its message argument.
                    if (sqlCommand.ExecuteScalar().CommandResultAsInt == 1)
                    {
                        businessResult.AddError(()=>importParameters.Name, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Import.Message.ImportNameUnicity", new object[] {importParameters.Name});
                    }
                }
                // The session is marked complete only when no error was recorded.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return businessResult;
        }   
    }
}
