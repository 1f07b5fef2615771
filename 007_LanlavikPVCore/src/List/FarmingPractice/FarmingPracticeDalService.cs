/*
 * Loads every farming practice of the Lanlavik domain into a list wrapped in a business result,
 * using a new transaction scope and its own connection. The filter is checked for null, and its
 * delete-only info level goes to a sync check; nothing else in it reaches the query. A SQL error
 * is analysed into the result, which is returned at once with no value set and the scope left
 * uncompleted. Otherwise the list, possibly empty, becomes the result's value.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Transactions;
using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.List.FarmingPractice
{
    /// <summary>
    /// Service DAL des pratiques agricoles
    /// </summary>
    public static class FarmingPracticeDalService
    {
        /// <summary>
        /// Charge la liste des pratiques agricoles
        /// </summary>
        public static BusinessResult<List<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice>> Load(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.DeleteOnly);            
    
            BusinessResult<List<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice>> businessResult = new BusinessResult<List<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice>>();

            List<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice> farmingPracticeList = new List<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice>();
            Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice farmingPractice;

            // RequiresNew gives this read its own transaction, apart from any ambient transaction
            // of the caller, so completing or rolling it back affects only this load.
            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connectLocal = new Connect())
                {
                    connectLocal.Open();
                    try
                    {
                        // Only rows of the Lanlavik domain are read; the name column comes from the
                        // resource string chosen for the current target.
                        string queryCommand =
                            @"    
SELECT PV_System.FarmingPractice.Id, " + SqlQueryService.GetResourceStringFromTarget() +
@"    
FROM PV_System.FarmingPractice
WHERE PV_System.FarmingPractice.DomainId = @LanlavikDomainId;";

                        using (SqlCommand commandLoad = connectLocal.CreateSqlCommand(queryCommand))
                        {
                            commandLoad.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                            using (SqlDataReader dataReader = commandLoad.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    farmingPractice = new Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice();
                                    // The SELECT builds its second column from the resource-string
                                    // expression, and that column is read back as Name, so the
                                    // expression must yield a column with that name.
                                    farmingPractice.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                    farmingPractice.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");

                                    farmingPracticeList.Add(farmingPractice);
                                }
                            }
                        }

                        // The scope completes only when the result still reports success; an
                        // exception jumps past this line, so disposing the scope rolls it back.
                        if (businessResult.IsSuccess)
                        {
                            scope.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The handler turns the SQL exception into errors on businessResult, which
                        // is how the caller learns of the failure instead of seeing an exception.
                        SqlDataExceptionHandler<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice> sqlExceptionHandleServices = new SqlDataExceptionHandler<Lanlavik.PV.Common.List.FarmingPractice.FarmingPractice>();
                        sqlExceptionHandleServices.Analyze(ex, businessResult);
                        // On a SQL error the caller gets the business result, so the analysed
                        // error is passed back through the return value.
                        return businessResult;
                    }
                }
            }

            // on retourne le résultat
            businessResult.Value = farmingPracticeList;

            // A domain with no rows gives a successful result holding an empty list.
            return businessResult;
        }

    }
}
