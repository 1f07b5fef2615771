/*
 * Finds and lists "other" supplies in the database, on top of the generic supply helper.
 * GetRecognizedId runs the base check first, then looks a supply up by name within a farm group
 * and a domain picked from the data kind, and writes any match's id into the result. The static
 * GetOtherSupplyNames gathers the distinct names of other supplies linked to any of the given farm
 * groups in the current domain. Both methods open a data access session tied to the business
 * result and call Complete only when the result looks successful.
 */
using System;
using System.Data.Common;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply;
using Lanlavik.Security;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.Rules;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    public class OtherSupplyHelperService : SupplyHelperService<Lanlavik.PV.Common.Supply.OtherSupply.OtherSupply>
    {
        /// <summary>
        /// Hands the base helper an OtherSupplyRuleService, so the rule service is specific to
        /// other supplies.
        /// </summary>
        protected override SupplyRuleService<Lanlavik.PV.Common.Supply.OtherSupply.OtherSupply> MakeRuleService()
        {
            return new OtherSupplyRuleService();
        }

        public override BusinessResult<Guid> GetRecognizedId(Lanlavik.PV.Common.Supply.OtherSupply.OtherSupply supply, DataKinds dataKind)
        {
            // If the base check already reports violations, the database lookup is skipped and
            // that result is returned as it is.
            BusinessResult<Guid> businessResult = base.GetRecognizedId(supply, dataKind);

            if (!businessResult.HasViolations())
            {
                using (DataAccessSession<SqlDataExceptionHandlerSupply> transaction = new DataAccessSession<SqlDataExceptionHandlerSupply>(businessResult))
                {
                    // The join matches on both SupplyId and DomainId. The CI_AI collation makes
                    // the name match ignore case and accents, so "Cafe" finds "café". Rows whose
                    // FarmGroupId is NULL match any requested farm group.
                    var query = @"SELECT PV.OtherSupply.SupplyId
                                   FROM PV.OtherSupply 
                                   INNER JOIN PV.Supply ON (PV.OtherSupply.SupplyId = PV.Supply.Id AND PV.OtherSupply.DomainId = PV.Supply.DomainId)
                                   WHERE PV.Supply.Name COLLATE Latin1_General_CI_AI = @SupplyName COLLATE Latin1_General_CI_AI
                                   AND (PV.OtherSupply.FarmGroupId = @FarmGroupId OR PV.OtherSupply.FarmGroupId IS NULL)
                                   AND PV.Supply.DomainId = @DomainId;";

                    using (DataAccessCommand command = transaction.CreateSqlCommand(query))
                    {
                        try
                        {
                            command.SetParam("@SupplyName", supply.SupplyDescription.Name);
                            command.SetParam("@FarmGroupId", supply.OtherSupplyDescription.FarmGroupId);

                            // Default data lives in the Lanlavik reference domain; any other kind
                            // is looked up in the caller's current domain.
                            if (dataKind == DataKinds.Default)
                            {
                                command.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                            }
                            else
                            {
                                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            }

                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {
                                // Only the first row is read; with no ORDER BY, which match wins
                                // among several is not fixed. With no row, Value keeps whatever
                                // the base call set.
                                if (reader.Read())
                                {
                                    businessResult.Value = reader.GetGuidValue("SupplyId");
                                }
                            }    
                        }
                        catch (SqlException e)
                        {
                            // The handler records the SQL error as violations on businessResult,
                            // so the check below then leaves the session uncompleted.
                            SqlDataExceptionHandlerSupply exceptionHandlerSupply = new SqlDataExceptionHandlerSupply();

                            exceptionHandlerSupply.Analyze(e, supply, businessResult);
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
            }

            return businessResult;
        }

       
        /// <summary>
        /// When farmGroupIds is null or empty, no query runs and Value is null. A query that finds
        /// no rows gives an empty set instead.
        /// </summary>
        public static BusinessResult<HashSet<string>> GetOtherSupplyNames(HashSet<Guid> farmGroupIds)
        {
            HashSet<string> supplyNames = null;
            string supplyName;

            BusinessResult<HashSet<string>> businessResult = new BusinessResult<HashSet<string>>();

            if (!farmGroupIds.IsNullOrEmpty())
            {
                using (var transaction = new DataAccessSession<SqlDataExceptionHandlerSupply>(businessResult))
                {
                    string sqlQuery = @"SELECT 
                                                PV.Supply.Name
                                            FROM PV.Supply
                                            INNER JOIN PV.OtherSupply
                                                ON PV.Supply.Id = PV.OtherSupply.SupplyId
                                                AND PV.Supply.DomainId = PV.OtherSupply.DomainId
                                            WHERE PV.Supply.DomainId = @DomainId
                                                AND PV.OtherSupply.FarmGroupId IN (SELECT Id FROM @FarmGroupIds);";

                    using (var command = transaction.CreateSqlCommand(sqlQuery))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        // The farm group ids go in as a table-valued parameter, which the IN
                        // subquery reads as rows with an Id column.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));

                        using (var reader = command.ExecuteReader())
                        {
                            // A HashSet drops duplicate names. Its default comparer is
                            // case-sensitive, so "Urea" and "urea" are both kept.
                            supplyNames = new HashSet<string>();
                            while (reader.Read())
                            {
                                supplyName = reader.GetStringValue("Name");
                                supplyNames.Add(supplyName);
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        transaction.Complete();
                    }
                }
            }
            // Value is set even if the session was not completed, so callers should check the
            // result's violations before using it.
            businessResult.Value = supplyNames;
            return businessResult;
        }
    }
}
