/*
 * Validates rootstocks before they are written. CheckRootstocks runs the name uniqueness check,
 * which first flags names repeated inside the given collection and then names already used by
 * another rootstock of the domain. CheckRootstockUsed reports whether a rootstock is referenced by
 * planted grapes. Both database checks open their own DataAccessSession with
 * TransactionScopeOption.RequiresNew, so they run in a new transaction rather than in any ambient
 * one, and record Unicity or UsingError violations in the BusinessResult.
 */
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Lanlavik.PV.Common;
using System.Transactions;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List.Rootstock
{
    public static class RootstockRuleService
    {
        /// <summary>
        /// Checks the validity of a rootstock unit
        /// </summary>
        /// <param name="rootstocks">Rootstocks to check</param>
        /// <param name="businessResult">Business result that receives the violations, it can be null</param>
        public static void CheckRootstocks(RootstockCollection rootstocks, BusinessResult businessResult)
        {

            ParameterHelper.CheckNullParameter(rootstocks, "rootstocks");

            // A null result is replaced by a local one; the violations then stay inside this call
            // and the caller gets no report.
            if (businessResult is null)
                businessResult = new BusinessResult();

            CheckRootstocksUnicity(rootstocks, businessResult);
        }

        public static void CheckRootstocksUnicity(RootstockCollection rootstocks, BusinessResult businessResult)
        {
            // Holds the first rootstock for each name; only these are checked against the
            // database.
            RootstockCollection rootstocksList = new RootstockCollection();
            ParameterHelper.CheckNullParameter(rootstocks, "rootstocks");

            if (businessResult is null)
                businessResult = new BusinessResult();

            // On commence par tester les doublons dans la collection passée en paramètre
            foreach (var rootstock in rootstocks)
            {
                // The in-list comparison is exact and case-sensitive on untrimmed names, while the
                // database check trims; a null name matches no other name.
                if (rootstocksList.Find(rs => rs != null && rs.Name != null && rs.Name.Equals(rootstock?.Name)) == null)
                    rootstocksList.Add(rootstock);
                else
                    businessResult.AddError(() => rootstock.Name,
                                            BusinessErrorKindsPV.FieldRef.Unicity,
                                            "Core.List.Rootstock.Message.RootstockUnicityError",
                                            new string[] { rootstock.Name });
            }

            // On continue à contrôler la cohérence entre les rootstock de la liste et ceux déjà existant
            using (DataAccessSession<SqlDataExceptionHandler<object>> dal = new DataAccessSession<SqlDataExceptionHandler<object>>(null, TransactionScopeOption.RequiresNew, businessResult))
            {
                // Only first occurrences are queried, since repeats were already flagged above.
                // Example: names {Riparia, Riparia, Gravesac} flag the second Riparia in memory
                // and send one query each for Riparia and Gravesac.
                foreach (var rootstock in rootstocksList)
                {
                    // Null entries, which the in-list pass adds without flagging, and null or
                    // empty names are not queried; a name made only of spaces is still queried, as
                    // an empty string after Trim.
                    if (rootstock != null && rootstock.Name != "" && rootstock.Name != null)
                    {
                        // Id <> @RootstockId keeps a stored rootstock from matching itself when an
                        // existing row is checked for update; the batch returns 1 or 0.
                        string query = @"IF EXISTS (SELECT Id
                                            FROM PV.Rootstock
                                            WHERE Name = @Name
                                            AND DomainId = @DomainId
                                            AND Id <> @RootstockId)
                                    SELECT 1
                                ELSE
                                    SELECT 0;";

                        using (DataAccessCommand cmd = dal.CreateSqlCommand(query))
                        {
                            try
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@RootstockId", rootstock.Id));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", rootstock.Name.Trim()));
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                // A null result is not greater than 0, so it adds no error.
                                int? id = cmd.ExecuteScalar().CommandResultAsInt;

                                if (id > 0)
                                    businessResult.AddError(() => rootstock.Name,
                                                            BusinessErrorKindsPV.FieldRef.Unicity,
                                                            "Core.List.Rootstock.Message.RootstockUnicityError",
                                                            new string[] { rootstock.Name });
                            }
                            catch (SqlException ex)
                            {
                                SqlDataExceptionHandler<Common.List.Rootstock.Rootstock> expHandler = new SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>();
                                expHandler.Analyze(ex, rootstock, businessResult);
                                // The SQL error is recorded and then rethrown, so the check ends
                                // with an exception and Complete is never reached.
                                throw;
                            }
                        }
                    }
                }

                // The in-list duplicates found before the session opened also count here and skip
                // Complete.
                if (!businessResult.HasViolations())
                    dal.Complete();
            }
        }

        public static void CheckRootstockUsed(Common.List.Rootstock.Rootstock rootstock, BusinessResult businessResult)
        {
            if (businessResult is null)
                businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(rootstock, "rootstock");

            // A rootstock with a null or empty name returns without any check, even though the
            // query below uses only the Id.
            if (string.IsNullOrEmpty(rootstock.Name))
                return;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dal = new DataAccessSession<SqlDataExceptionHandler<object>>(null, TransactionScopeOption.RequiresNew, businessResult))
            {
                // Returns 1 when any PV.PlantedGrape row of the domain references the Id, 0
                // otherwise.
                string query = @"IF EXISTS (SELECT RootstockId
                                                        FROM PV.PlantedGrape
                                                        WHERE RootstockId = @RootstockId
                                                        AND DomainId = @DomainId)
                                SELECT 1
                            ELSE
                                SELECT 0;";

                using (DataAccessCommand cmd = dal.CreateSqlCommand(query))
                {
                    try
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@RootstockId", rootstock.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        int? id = cmd.ExecuteScalar().CommandResultAsInt;

                        // Reported as UsingError, the same kind DeleteRootstocks records for
                        // referenced rootstocks.
                        if (id > 0)
                            businessResult.AddError(() => rootstock.Name,
                                                    BusinessErrorKindsPV.EntityRef.UsingError,
                                                    "Core.List.Rootstock.Message.RootstockUsed",
                                                    new string[] { rootstock.Name });
                    }
                    catch (SqlException ex)
                    {
                        SqlDataExceptionHandler<Common.List.Rootstock.Rootstock> expHandler = new SqlDataExceptionHandler<Common.List.Rootstock.Rootstock>();
                        expHandler.Analyze(ex, rootstock, businessResult);
                        throw;
                    }
                }
                if (!businessResult.HasViolations())
                    dal.Complete();
            }
        }
    }
}
