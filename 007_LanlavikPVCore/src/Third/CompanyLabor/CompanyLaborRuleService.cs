/*
 * Checks company labor records against other data in the current domain. CheckCompanyLaborUsed
 * runs one query across several tables to find which of the given labor ids are still referenced,
 * returns those ids and flags each one with a non-blocking usage violation. CheckFarmGroupRights
 * loads, for each labor that has farm group rights and a company, the farm groups of that company.
 * It then strips from the labor every right that points to a group outside that set and flags each
 * one as a non-blocking consistency violation, so it changes the labors passed in.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    using CompanyLabor = Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor;

    /// <summary>
    /// Manages pre and post attribute validation for CompanyLabor methods
    /// </summary>
    public class CompanyLaborRuleService : ThirdRuleService<CompanyLabor>
	{
        /// <summary>
        /// Check if companyLaborIds is used in a table.
        /// </summary>
        /// <param name="companyLaborIds">List of company labor identifiers to check.</param>
        /// <param name="connect">A connection to access to the database.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>List of companyLabors Ids using this kind.</returns>
        public List<Guid> CheckCompanyLaborUsed(List<Guid> companyLaborIds, Connect connect, BusinessResult businessResult)
	    {
		    // Both arguments are required here; unlike CheckFarmGroupRights, a null result is
		    // rejected rather than replaced.
		    ParameterHelper.CheckNullParameter(companyLaborIds, "companyLaborIds");
			ParameterHelper.CheckNullParameter(businessResult, "businessResult");

			string queryText = string.Empty;
            // Each UNION branch returns the labor ids found in one referencing column: advice, OAD
            // validation, Farmstar code, phyto validation technician, IE settings launching, the
            // start and end labor of a benefit kind, and the main and second OAD technician. UNION
            // removes duplicates, so an id referenced in several places comes back once.
            queryText =
				@"  SELECT  Distinct PV.Advice.ThirdId
						From    PV.Advice
						Where   PV.Advice.ThirdId in (SELECT id FROM @companyLaborIds) AND
							    PV.Advice.DomainId = @DomainId
                    UNION 
                        SELECT  DISTINCT PV.OADValidating.ThirdId 
                        FROM    PV.OADValidating 
                        WHERE   PV.OADValidating.ThirdId IN (SELECT id FROM @companyLaborIds) 
                            AND PV.OADValidating.DomainId = @DomainId 
                    UNION 
                        SELECT  DISTINCT PV.FarmstarCode.ThirdId 
                        FROM    PV.FarmstarCode 
                        WHERE   PV.FarmstarCode.ThirdId IN (SELECT id FROM @companyLaborIds) 
                            AND PV.FarmstarCode.DomainId = @DomainId
                    UNION 
                        SELECT  DISTINCT PV.OADPhytoValidating.TechnicianId as ThirdId 
                        FROM    PV.OADPhytoValidating 
                        WHERE   PV.OADPhytoValidating.TechnicianId IN (SELECT id FROM @companyLaborIds) 
                            AND PV.OADPhytoValidating.DomainId = @DomainId
                    UNION 
                        SELECT  DISTINCT PV.IESettings.LaunchingId as ThirdId 
                        FROM    PV.IESettings 
                        WHERE   PV.IESettings.LaunchingId IN (SELECT id FROM @companyLaborIds) 
                            AND PV.IESettings.DomainId = @DomainId
                    UNION 
                        SELECT  DISTINCT StartCompanyLaborId as ThirdId 
                        FROM    PV.Farm_HarvestYear_BenefitKind 
                        WHERE   StartCompanyLaborId IN (SELECT id FROM @companyLaborIds) 
                            AND DomainId = @DomainId
                    UNION 
                        SELECT  DISTINCT EndCompanyLaborId as ThirdId 
                        FROM    PV.Farm_HarvestYear_BenefitKind 
                        WHERE   EndCompanyLaborId IN (SELECT id FROM @companyLaborIds) 
                            AND DomainId = @DomainId
                    UNION 
                        SELECT  DISTINCT MainTechnicianId as ThirdId 
                        FROM    PV.FarmOAD
                        WHERE   MainTechnicianId IN (SELECT id FROM @companyLaborIds) 
                            AND DomainId = @DomainId
                    UNION 
                        SELECT  DISTINCT SecondTechnicianId as ThirdId 
                        FROM    PV.FarmOAD
                        WHERE   SecondTechnicianId IN (SELECT id FROM @companyLaborIds) 
                            AND DomainId = @DomainId";

            List<Guid> usedIds = new List<Guid>();
	        // The connection is obtained through DalHelper from the supplied one, and the finally
	        // block passes both to DisposeConnectLocal on every exit path, including a SQL error.
	        Connect connectLocal = DalHelper.GetConnectLocal(connect);
	        try
	        {
	            using (SqlCommand cmd = connectLocal.CreateSqlCommand(queryText))
	            {
	                cmd.Parameters.Clear();
	                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					// The ids are sent as one table-valued parameter, so the length of the list
					// does not change the query text.
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@companyLaborIds", companyLaborIds));
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A new entity holding only the id is built so that the violation can
                            // be keyed on that labor in businessResult.
                            CompanyLabor companyLabor = new CompanyLabor(); // Entité uniquement utilisée par le businessResult
                            companyLabor.Id = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                            usedIds.Add(companyLabor.Id);
                            // Usage is reported as non-blocking, and the returned list lets the
                            // caller act on the used ids.
                            businessResult.EntitiesRef[companyLabor].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.NonBlocking);
                        }
                    }
                }
	        }
	        catch (SqlException)
	        {
	            // SQL errors propagate unchanged to the caller.
	            throw;
	        }
	        finally
	        {
	            DalHelper.DisposeConnectLocal(connectLocal, connect);
	        }

		    return usedIds;
	    }


        /// <summary>
        /// Check CompanyLabors FarmGroupRights
        /// </summary>
        /// <param name="companyLabors">list of CompanyLabors</param>
        /// <param name="businessResult">the business result</param>
        public void CheckFarmGroupRights(List<CompanyLabor> companyLabors, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companyLabors, "companyLabors");

            // A null result is replaced by a local one, so the violation writes below never
            // dereference null.
            if (businessResult == null)
                businessResult = new BusinessResult();

            List<Guid> farmGroups = null;
            ThirdFarmGroupRightCollection thirdFarmGroupRightToDelete = null;

            foreach (CompanyLabor companyLabor in companyLabors)
            {
                // This is reset for each labor, so a group list loaded for an earlier labor is
                // never applied to this one; null means this labor is left untouched.
                farmGroups = null;
                // Labors without rights or without a company id skip the lookup and keep their
                // rights unchanged.
                if (companyLabor.FarmGroupRights != null && companyLabor.FarmGroupRights.Any() && !GuidHelper.IsNullOrEmpty(companyLabor.Description.CompanyId))
                {
                    using (Connect connectLocal = new Connect())
                    {
                        connectLocal.Open();
                        try
                        {
                            // Loads the ids of every farm group of the labor's company in the
                            // current domain.
                            using (SqlCommand cmd = connectLocal.CreateSqlCommand("SELECT Id " +
                                                                  "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tFROM PV.FarmGroup\r\n" +
                                                                  "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHERE CompanyId = @CompanyId \r\n" +
                                                                  "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND DomainId = @DomainId;"))
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CompanyId", companyLabor.Description.CompanyId));
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    // The list is created only after the query runs, so an empty
                                    // list means the company has no farm groups, which makes every
                                    // right of this labor invalid.
                                    farmGroups = new List<Guid>();
                                    while (reader.Read())
                                    {
                                        farmGroups.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                                    }
                                }
                            }
                        }
                        catch (SqlException ex)
                        {
                            SqlDataExceptionHandlerThird<CompanyLabor> sqlDataExceptionHandler = new SqlDataExceptionHandlerThird<CompanyLabor>();
                            sqlDataExceptionHandler.Analyze(ex, businessResult);
                            // After a SQL error, the error is analyzed into businessResult and the
                            // method returns, leaving the remaining labors unchecked and
                            // unmodified.
                            return;
                        }
                    }
                }

                if (farmGroups != null)
                {
                    thirdFarmGroupRightToDelete = new ThirdFarmGroupRightCollection();
                    foreach (ThirdFarmGroupRight thirdFarmGroupRight in companyLabor.FarmGroupRights)
                    {
                        // Example: with company groups A and B and labor rights A and C, only C is
                        // flagged and queued for removal.
                        if (farmGroups.Count == 0 || farmGroups.Contains(thirdFarmGroupRight.Id) == false)
                        {
                            thirdFarmGroupRightToDelete.Add(thirdFarmGroupRight);
                            // The violation is keyed on the Id property of the offending right
                            // within FarmGroupRights.
                            businessResult.EntitiesRef[companyLabor].PropertiesRef["FarmGroupRights"].EntityChildRef[thirdFarmGroupRight].PropertiesRef["Id"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.NonBlocking);
                        }
                    }

                    if (thirdFarmGroupRightToDelete != null && thirdFarmGroupRightToDelete.Any())
                    {
                        // Removal happens after the loop rather than inside it, so the rights
                        // collection is not changed while it is being enumerated.
                        companyLabor.FarmGroupRights.RemoveAll(item => thirdFarmGroupRightToDelete.Contains(item));
                    }
                }
            }
        }
	}
}
