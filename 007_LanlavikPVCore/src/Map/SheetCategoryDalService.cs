/*
 * Reads and writes rows of PV.SheetCategory with parameterised SQL for the current domain. Add and
 * update run one command per category inside a RequiresNew transaction scope. A SQL error is
 * turned into violations by SqlDataExceptionHandler and stops the loop, and the scope is completed
 * only when no violation was recorded. Delete first looks up categories still referenced from
 * PV.MapCategory and marks each one with a blocking UsingError. It then deletes the remaining ids
 * and commits even when UsingError is the only kind of violation. Load returns null on a SQL
 * error, and on a sync delete it fills only the Id of each row.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Map
{
    public class SheetCategoryDalService
    {
        /// <summary>
        /// Passed with every write command to SyncSqlQueryService.UseContextInQuery.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.MapSheetCategories; }
        }

        /// <summary>
        /// Adds a set of SheetCategories, persists them in DB.
        /// </summary>
        /// <param name="sheetCategoryFilter">Indicates the filter in use.</param>
        /// <param name="sheetCategories">SheetCategories to add.</param>
        /// <param name="businessResult">Error report.</param>
        /// <exception cref="SqlException">An exception has occurred on DB.</exception>
        public void AddSheetCategories(SheetCategoryFilter sheetCategoryFilter, SheetCategoryCollection sheetCategories, BusinessResult businessResult)
        {
            // Both arguments are checked before anything else; neither may be null.
            ParameterHelper.CheckNullParameter(sheetCategories, "sheetCategories");
            ParameterHelper.CheckNullParameter(sheetCategoryFilter, "sheetCategoryFilter");
            // Sync only
            SyncSqlQueryService.CheckSyncNullParameter(sheetCategoryFilter.FilterInfoLevels == FilterInfoLevels.None);

            // A result created here is local to this method, so the caller never sees its
            // violations; it only decides whether the transaction commits.
            if (businessResult == null)
                businessResult = new BusinessResult();

            string query;
            SqlCommand cmd;
            // Leaving the scope without Complete rolls back every insert made in it, so the batch
            // is all or nothing.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (ConnectBase pvCnx = new Connect())
                {
                    pvCnx.Open();

                    query = @"INSERT INTO PV.SheetCategory (Id,Name,DomainId)
                                            VALUES (@SheetCategoryId,@Name,@DomainId);";

                    // Null entries are skipped, so an all-null or empty collection commits an
                    // empty transaction.
                    foreach (var sheetCategory in sheetCategories)
                    {
                        if (sheetCategory == null)
                            continue;

                        try
                        {
                            // A fresh command is built for each category on the shared open
                            // connection, reusing the same query text.
                            using (cmd = pvCnx.CreateSqlCommand(query))
                            {
                                cmd.Parameters.Clear();
                                // @DomainId stores the row in the current domain, which the
                                // update, delete and unicity queries later filter on.
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetCategoryId", sheetCategory.Id));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", sheetCategory.Name, false));

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            // After the handler analyses the error, the loop breaks. The remaining
                            // categories are not attempted, and if a violation was recorded the
                            // earlier inserts are rolled back.
                            new SqlDataExceptionHandler<SheetCategory>().Analyze(sqlEx, sheetCategory, businessResult);
                            break;
                        }

                    }

                    // Commit happens only when no violation is present, including any recorded
                    // before this call in a caller-supplied result.
                    if (!businessResult.HasViolations())
                        ts.Complete();
                }
            }

        }

        /// <summary>
        /// Loads a collection of sheetCategories.
        /// </summary>
        /// <param name="sheetCategoryFilter">Indicates the filter in use.</param>
        /// <param name="businessResult">Report of business violation.</param>
        /// <returns>A collection of SheetCategory.</returns>
        /// <exception cref="SqlException">An exception has occurred on DB.</exception>
        public SheetCategoryCollection LoadSheetCategories(SheetCategoryFilter sheetCategoryFilter, BusinessResult businessResult)
        {
            // Only the filter is mandatory; businessResult may be null.
            ParameterHelper.CheckNullParameter(sheetCategoryFilter, "sheetCategoryFilter");
            // Sync only
            SyncSqlQueryService.CheckSyncNullParameter(sheetCategoryFilter.FilterInfoLevels == FilterInfoLevels.None);

            // Stays null if the command fails before the collection is created.
            SheetCategoryCollection sheetCategories = null;
            SheetCategory sheetCategory;

            string query;
            SqlCommand cmd;
            SqlDataReader rdr;

            // Get action off sync
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // A locally created result is not visible to the caller.
            if (businessResult == null)
                businessResult = new BusinessResult();

            using (ConnectBase pvCnx = new Connect())
            {
                pvCnx.Open();

                // The name comes from the filter resource string when one exists, falling back to
                // the stored Name through ISNULL. IsSystem is 1 for rows of the Lanlavik domain and
                // 0 otherwise.
                query = @"@SELECT 
                                                    PV.SheetCategory.Id,
                                                    ISNULL(" + SqlQueryService.GetFilterResourceString() + @", PV.SheetCategory.Name) as SheetCategoryName,
                                                    PV.SheetCategory.DomainId,
                                                    CASE PV.SheetCategory.DomainId WHEN @LanlavikDomainId THEN 1 ELSE 0 END as IsSystem
                                            @FROM PV.SheetCategory";

                // With a level other than None, rows are limited to the Lanlavik domain plus the
                // current one and sorted by the resolved name.
                if (sheetCategoryFilter.FilterInfoLevels != FilterInfoLevels.None)
                {
                    query += @"  @WHERE PV.SheetCategory.DomainId IN (@LanlavikDomainId, @DomainId)
                                                    @ORDER BY SheetCategoryName";
                }

                // The terminator is appended after the optional clause so that both forms of the
                // query end correctly.
                query += ";";

                try
                {
                    using (cmd = pvCnx.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The out argument replaces businessResult with the result produced by
                        // GetLanlavikDomain. Any later violations, including those from the catch
                        // below, go into that object instead of the one passed in.
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                        SqlQueryService.CompleteQuery(cmd, "PV.SheetCategory", "Id");
                        // Created only once the command is ready, so a successful query with no
                        // rows yields an empty collection, not null.
                        sheetCategories = new SheetCategoryCollection();

                        using (rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                sheetCategory = new SheetCategory();
                                // The Id is read for every sync action, so deletions can still be
                                // identified.
                                sheetCategory.Id = (Guid)SyncSqlQueryService.GetEntityId<Guid>(rdr, "Id");

                                // For a sync Delete only the Id is needed. Name, DomainId and
                                // IsSystem keep their default values.
                                if (syncAction != SyncAction.Delete)
                                {
                                    sheetCategory.Name = SqlQueryService.GetStringFromDataReader(rdr, "SheetCategoryName");
                                    sheetCategory.DomainId = SqlQueryService.GetIntFromDataReader(rdr, "DomainId");
                                    // The CASE column yields 1 or 0, which fits in a short. For
                                    // example, a row whose DomainId equals the Lanlavik domain
                                    // gets IsSystem 1.
                                    sheetCategory.IsSystem = (short)SqlQueryService.GetIntFromDataReader(rdr, "IsSystem");
                                }
                                sheetCategories.Add(sheetCategory);
                            }
                        }
                    }
                }
                catch (SqlException eSql)
                {
                    // Any partially read rows are discarded, and callers receive null.
                    new SqlDataExceptionHandler<SheetCategory>().Analyze(eSql, businessResult);
                    return null;
                }
            }

            return sheetCategories;
        }

        /// <summary>
        /// Updates a set of SheetCategories, persists them in DB.
        /// </summary>
        /// <param name="sheetCategoryFilter">Indicates the filter in use.</param>
        /// <param name="sheetCategories">SheetCategories to update.</param>
        /// <param name="businessResult">Error report.</param>
        /// <exception cref="SqlException">An exception has occurred on DB.</exception>
        public void UpdateSheetCategories(SheetCategoryFilter sheetCategoryFilter, SheetCategoryCollection sheetCategories, BusinessResult businessResult)
        {
            // Same null and sync checks as AddSheetCategories, with identical behaviour.
            ParameterHelper.CheckNullParameter(sheetCategories, "sheetCategories");
            ParameterHelper.CheckNullParameter(sheetCategoryFilter, "sheetCategoryFilter");
            // Sync only
            SyncSqlQueryService.CheckSyncNullParameter(sheetCategoryFilter.FilterInfoLevels == FilterInfoLevels.None);

            if (businessResult == null)
                businessResult = new BusinessResult();

            string query;
            SqlCommand cmd;
            // All updates share one new transaction, so a failure part way through undoes the
            // earlier ones.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (ConnectBase pvCnx = new Connect())
                {
                    pvCnx.Open();

                    // The DomainId condition means rows of another domain, such as Lanlavik system
                    // categories, match nothing and are left unchanged.
                    query = @"UPDATE PV.SheetCategory
                                                    SET 
                                                        Name = @Name
                                                    WHERE Id = @SheetCategoryId AND DomainId = @DomainId;";

                    foreach (var sheetCategory in sheetCategories)
                    {
                        if (sheetCategory == null)
                            continue;

                        try
                        {
                            using (cmd = pvCnx.CreateSqlCommand(query))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetCategoryId", sheetCategory.Id));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", sheetCategory.Name, false));

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                // Execution goes through ExecuteUpdateQuery with businessResult
                                // rather than through ExecuteNonQuery.
                                SqlQueryService.ExecuteUpdateQuery(cmd, businessResult);
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            // On a SQL error, the remaining categories are skipped after analysis,
                            // as in AddSheetCategories.
                            new SqlDataExceptionHandler<SheetCategory>().Analyze(sqlEx, sheetCategory, businessResult);
                            break;
                        }

                    }

                    // A violation added by ExecuteUpdateQuery also blocks the commit.
                    if (!businessResult.HasViolations())
                        ts.Complete();
                }
            }
        }

        /// <summary>
        /// Delete SheetCategories
        /// </summary>
        /// <param name="sheetCategoryIds">ID liste of SheetCategories</param>
        /// <param name="businessResult">Business Result</param>
        public void DeleteSheetCategories(SheetCategoryFilter sheetCategoryFilter, List<Guid> sheetCategoryIds, BusinessResult businessResult)
        {
            // The id list and the filter must both be non-null; the list may be empty.
            ParameterHelper.CheckNullParameter(sheetCategoryIds, "sheetCategoryIds");
            ParameterHelper.CheckNullParameter(sheetCategoryFilter, "sheetCategoryFilter");
            // Sync only
            SyncSqlQueryService.CheckSyncNullParameter(sheetCategoryFilter.FilterInfoLevels == FilterInfoLevels.None);

            if (businessResult == null)
                businessResult = new BusinessResult();

            // An empty list returns at once without opening a connection or a transaction.
            if (sheetCategoryIds.Count > 0)
            {
                string query;
                List<Guid> usedSheetCategoryIds;
                List<Guid> allowedSheetCategoryIds;
                SqlCommand cmd;
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    try
                    {
                        using (ConnectBase pvCnx = new Connect())
                        {
                            pvCnx.Open();

                            // The ids travel as a table-valued parameter, so one query checks the
                            // whole list against map categories of the current domain.
                            query = @"SELECT SheetCategoryId 
                                                            FROM PV.MapCategory
                                                            WHERE MapCategory.SheetCategoryId IN (SELECT Id FROM @sheetCategoryIds)
                                                            AND DomainId = @DomainId;";

                            using (cmd = pvCnx.CreateSqlCommand(query))
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@sheetCategoryIds", sheetCategoryIds));

                                using (var rdr = cmd.ExecuteReader())
                                {
                                    usedSheetCategoryIds = new List<Guid>();
                                    while (rdr.Read())
                                    {
                                        // A throwaway SheetCategory carrying only the Id is used
                                        // as the key for recording the violation.
                                        var sheetCategory = new SheetCategory();
                                        sheetCategory.Id = SqlQueryService.GetGuidFromDataReader(rdr, "SheetCategoryId");
                                        // Each referencing MapCategory row adds a blocking
                                        // UsingError, so a category used twice is reported twice.
                                        businessResult.EntitiesRef[sheetCategory].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Blocking);
                                        usedSheetCategoryIds.Add(sheetCategory.Id);
                                    }
                                }
                            }

                            // Keeps the requested ids that no map category references. For
                            // example, with ids {A, B, C} and only B in use, {A, C} remain.
                            allowedSheetCategoryIds = new List<Guid>();
                            foreach (var sheetCategoryId in sheetCategoryIds)
                            {
                                if (!usedSheetCategoryIds.Contains(sheetCategoryId))
                                    allowedSheetCategoryIds.Add(sheetCategoryId);
                            }

                            query = @"DELETE PV.SheetCategory 
														FROM PV.SheetCategory 
														WHERE PV.SheetCategory.Id IN (SELECT Id FROM @sheetCategoryIds) 
														AND DomainId = @DomainId;";
                            // When every id is in use, the DELETE is skipped, but the transaction
                            // may still commit.
                            if (allowedSheetCategoryIds.Count > 0)
                            {
                                using (cmd = pvCnx.CreateSqlCommand(query))
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@sheetCategoryIds", allowedSheetCategoryIds));

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // The scope commits when the only violations are UsingError, so the
                            // deletable ids are removed while the used ones are reported. A null
                            // result from AllViolationsExcept prevents the commit.
                            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                                ts.Complete();
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        // The scope is disposed without Complete, which rolls back anything
                        // deleted before the error.
                        new SqlDataExceptionHandler<SheetCategory>().Analyze(sqlEx, businessResult);
                        return;
                    }
                }
            }
        }
    }
}
