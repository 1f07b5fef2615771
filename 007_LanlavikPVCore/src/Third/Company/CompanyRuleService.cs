/*
 * Runs business checks on companies before they are saved. CheckCompanies applies a series of
 * kind-based usage checks from the third-party rule base. Some of them write straight into the
 * caller's BusinessResult, and the others return a result that is merged in. CheckUnicity walks
 * the collection and, for each company, queries the database for another company in the same
 * domain with the same trimmed name, then for one with the same national identification, and
 * records a blocking unicity violation on the matching property. Each database check opens its own
 * connection inside a new transaction scope.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Third.Company
{
    /// <summary>
	/// Services rule companies
	/// </summary>
	public class CompanyRuleService : ThirdRuleService<Common.Third.Company.Company>
	{
        /// <summary>
        /// Check company list who can be used on a input section
        /// </summary>
        /// <param name="companies">list of companies to check</param>
        /// <param name="businessResult">result of business analysis</param>
        internal void CheckCompanies(CompanyCollection companies, BusinessResult businessResult)
        {
            // A null collection is rejected before any check runs.
            ParameterHelper.CheckNullParameter(companies, "companies");
            // The laboratory, work provider and farm labor team checks write their violations
            // directly into businessResult. The checks after them return their own result, which
            // is merged in right after each call.
            CheckLaboratoryKind(companies, "Core.Third.Company.Message.LaboratoryCompanyUsedError", businessResult);
            CheckWorkProviderKind(companies, "Core.Third.Company.Message.WorkProviderUsedError", businessResult);
            CheckFarmLaborTeamWorkProviderKind(companies, "Core.Third.Company.Message.WorkProviderFarmLaborTeamUsedError", businessResult);
            BusinessResult br = CheckSupplierKind(companies, "Core.Third.Company.Message.SupplierCompanyUsedError");
            businessResult.Merge(br);
            br = CheckOwnerKind(companies, "Core.Third.Company.Message.OwnerCompanyUsedError");
            businessResult.Merge(br);
            // CheckClientKind is called twice with different tables, both matched on the ThirdId
            // column and each with its own resource key: here against
            // PV.ActionSupport_HarvestMovement, and below against PV.HarvestInvoice.
            br = CheckClientKind(companies, "PV.ActionSupport_HarvestMovement", "ThirdId", "Core.Third.Company.%Activity%.Message.ClientCompanyUsedError");
            businessResult.Merge(br);
            br = CheckEffluentProducerReceiverKind(companies, "Core.Third.Company.Message.EffluentProducerReceiverUsedError");
            businessResult.Merge(br);
            br = CheckClientKind(companies, "PV.HarvestInvoice", "ThirdId", "Core.Third.Company.Message.ClientUsedInHarvestInvoiceError");
            businessResult.Merge(br);
            // The equipment maintenance supplier and service provider checks get null as their
            // second argument, and their results are merged directly.
            businessResult.Merge(CheckEquipmentMaintenanceSupplierChangedKind(companies, null));
            businessResult.Merge(CheckServiceProviderChangedKind(companies, null));
        }

        /// <summary>
        /// Check that input company name is unique.
        /// </summary>
        /// <param name="company">Company to check.</param>
        /// <param name="businessResult">The business result to update if the check fails.</param>
        private void CheckNameUnicity(Common.Third.Company.Company company, BusinessResult businessResult)
        {
            // Both the company and its ThirdDescription are required, since the name is read from
            // the description.
            ParameterHelper.CheckNullParameter(company, "company");
            ParameterHelper.CheckNullParameter(company.ThirdDescription, "company.ThirdDescription");

            // A missing result is replaced by a local one, so the violation and SQL error writes
            // below never dereference null.
            if (businessResult == null)
                businessResult = new BusinessResult();

            // check name
            if (!string.IsNullOrEmpty(company.ThirdDescription.Name))
            {
                // RequiresNew gives the lookup its own transaction, independent of any ambient
                // one. The scope is completed only when the query succeeds, because an exception
                // leaves the using block before Complete is reached.
                using (System.Transactions.TransactionScope trs = Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    using (Lanlavik.Progiciel.Data.Connect connectLocal = new Lanlavik.Progiciel.Data.Connect())
                    {
                        connectLocal.Open();
                        try
                        {
                            // The query selects 1 when another company in the current domain
                            // already has this name, and 0 otherwise. Both the PV.Third row and
                            // the PV.Company row must belong to that domain.
                            Microsoft.Data.SqlClient.SqlCommand cmd = connectLocal.CreateSqlCommand("IF EXISTS (SELECT PV.Third.Id as ThirdId\r\n"
                                                                  + "                                                FROM PV.Third\r\n"
                                                                  + "                                                JOIN PV.Company ON PV.Company.CompanyId = PV.Third.Id\r\n"
                                                                  + "                                                WHERE PV.Third.Name = @Name\r\n"
                                                                  + "                                                AND PV.Third.DomainId = @DomainId\r\n"
                                                                  + "                                                AND PV.Company.DomainId = @DomainId \r\n"
                                                                  + "                                                AND PV.Company.CompanyId <> @Id)\r\n"
                                                                  + "                                        SELECT 1\r\n"
                                                                  + "                                    ELSE\r\n"
                                                                  + "                                        SELECT 0; ");
                            // The name is trimmed before comparison, so a name typed with a
                            // trailing space is looked up without it. The stored names are
                            // compared exactly as they are.
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", company.ThirdDescription.Name.Trim(), false));
                            // Excluding the company's own Id lets an existing company be updated
                            // with its unchanged name without matching itself.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", company.Id));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // ExecuteScalar yields the single 1 or 0 selected by the IF EXISTS
                            // branch.
                            if ((int)cmd.ExecuteScalar() == 1)
                            {
                                // The blocking violation is attached to ThirdDescription.Name of
                                // this company and passes the name as a message argument.
                                businessResult.EntitiesRef[company].PropertiesRef["ThirdDescription"].EntityChildRef[company.ThirdDescription].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Blocking, "Core.Third.Company.Message.NameUnicityError", company.ThirdDescription.Name);
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException ex)
                        {
                            // The SQL error is translated into violations on businessResult before
                            // being rethrown, so those violations are recorded as the exception
                            // propagates.
                            SqlDataExceptionHandlerThird<Common.Third.Company.Company> sqlDataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Company.Company>();
                            sqlDataExceptionHandler.Analyze(ex, company, businessResult);
                            throw;
                        }
                        // This line is reached only when no exception was thrown; disposing the
                        // scope without Complete rolls it back.
                        trs.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Check if input company name and national identification are unique.
        /// </summary>
        /// <param name="companies">List of companies to check.</param>
        /// <param name="businessResult">The business result to update if the check fails.</param>
        internal void CheckUnicity(CompanyCollection companies, BusinessResult businessResult)
        {
            // Only the collection is checked for null here; each company in it is checked for null
            // by the per-company checks below.
            ParameterHelper.CheckNullParameter(companies, "companies");

            // Each company costs two separate database round trips, each with its own connection
            // and transaction.
            foreach (Common.Third.Company.Company company in companies)
            {
                // The name is checked before the national identification, and both checks run for
                // every company even when the first one records a violation.
                CheckNameUnicity(company, businessResult);
                CheckNationalIdentificationUnicity(company, "Core.Third.Company.Message", businessResult);
            }
        }

        /// <summary>
        /// Check that input company national identification is unique.
        /// </summary>
        /// <param name="company">Company to check.</param>
        /// <param name="resourceContext">The resource context (used to get the error resource key in the resource file.</param>
        /// <param name="businessResult">The business result to update if the check fails.</param>
        private void CheckNationalIdentificationUnicity(Common.Third.Company.Company company, string resourceContext, BusinessResult businessResult)
        {
            // The description is required because the identification and the postal address are
            // both read from it.
            ParameterHelper.CheckNullParameter(company, "company");
            ParameterHelper.CheckNullParameter(company.ThirdDescription, "company.ThirdDescription");

            if (businessResult == null)
                businessResult = new BusinessResult();

            // The trimmed value is written back onto the company itself, so the caller's entity
            // changes even when no violation is found.
            if (company.ThirdDescription.NationalIdentification != null)
                company.ThirdDescription.NationalIdentification = company.ThirdDescription.NationalIdentification.Trim();

            // An identification that is null, empty or only whitespace (empty after trimming)
            // skips the lookup entirely.
            if (!string.IsNullOrEmpty(company.ThirdDescription.NationalIdentification))
            {
                using (System.Transactions.TransactionScope trs = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
                {
                    using (Lanlavik.Progiciel.Data.Connect connectLocal = new Lanlavik.Progiciel.Data.Connect())
                    {
                        connectLocal.Open();
                        try
                        {
                            // The query text is built in three parts because the WHERE clause
                            // depends on whether the postal address carries an ISO country code.
                            string check = "IF EXISTS (\r\n"
                                                                  + "                                                SELECT PV.Company.CompanyId as CompanyId\r\n"
                                                                  + "                                                FROM PV.Company\r\n"
                                                                  + "                                                INNER JOIN PV.Third ON PV.Third.Id = PV.Company.CompanyId ";

                            // With a country code, the identification is matched in both its
                            // prefixed and unprefixed forms. Without one, only an exact match is
                            // sought.
                            if (company.ThirdDescription.PostalAddress != null && !string.IsNullOrEmpty(company.ThirdDescription.PostalAddress.CountryCodeISO))
                                check += "WHERE (PV.Third.NationalIdentification = @NationalIdentificationWithoutCountryCode\r\n" + "                                    OR PV.Third.NationalIdentification = @NationalIdentificationWithCountryCode) ";
                            else
                                check += "WHERE PV.Third.NationalIdentification = @NationalIdentification ";

                            // The same domain and self-exclusion rules as in the name check apply:
                            // only other companies in the current domain can match.
                            check += " AND PV.Company.DomainId = @DomainId   \r\n"
                                + "                                        AND PV.Third.DomainId = @DomainId                             \r\n"
                                                                  + "                                            AND PV.Company.CompanyId <> @Id)\r\n"
                                                                  + "                                        SELECT 1\r\n"
                                                                  + "                                    ELSE\r\n"
                                                                  + "                                        SELECT 0; ";
                            Microsoft.Data.SqlClient.SqlCommand cmd = connectLocal.CreateSqlCommand(check);
                            // This condition must match the one used to build the query text, so
                            // that the parameters added here are exactly the ones the WHERE clause
                            // names.
                            if (company.ThirdDescription.PostalAddress != null && !string.IsNullOrEmpty(company.ThirdDescription.PostalAddress.CountryCodeISO))
                            {
                                string nationalIdentificationWithCountryCode = string.Empty;
                                string nationalIdentificationWithoutCountryCode = string.Empty;
                                // The prefix test ignores case under the current culture. With
                                // country code "FR", identification "fr123" gives "fr123" with the
                                // code and "123" without it, while identification "123" gives
                                // "FR123" and "123".
                                if (company.ThirdDescription.NationalIdentification.StartsWith(company.ThirdDescription.PostalAddress.CountryCodeISO, true, System.Globalization.CultureInfo.CurrentCulture))
                                {
                                    nationalIdentificationWithCountryCode = company.ThirdDescription.NationalIdentification;
                                    nationalIdentificationWithoutCountryCode = company.ThirdDescription.NationalIdentification.Remove(0, company.ThirdDescription.PostalAddress.CountryCodeISO.Length);
                                }
                                else
                                {
                                    nationalIdentificationWithCountryCode = company.ThirdDescription.PostalAddress.CountryCodeISO + company.ThirdDescription.NationalIdentification;
                                    nationalIdentificationWithoutCountryCode = company.ThirdDescription.NationalIdentification;
                                }

                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentificationWithCountryCode", nationalIdentificationWithCountryCode, false));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentificationWithoutCountryCode", nationalIdentificationWithoutCountryCode, false));
                            }
                            else
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@NationalIdentification", company.ThirdDescription.NationalIdentification, false));

                            // The company's own Id and the current domain complete the parameters
                            // used by the shared tail of the query.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", company.Id));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // A result of 1 means another company in the domain already holds one
                            // of the searched forms.
                            if ((int)cmd.ExecuteScalar() == 1)
                            {
                                // The resource key is built from the resourceContext argument, and
                                // the trimmed identification is passed as the message argument.
                                businessResult.EntitiesRef[company].PropertiesRef["ThirdDescription"].EntityChildRef[company.ThirdDescription].PropertiesRef["NationalIdentification"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Blocking, resourceContext + ".NationalIdentificationUnicityError", company.ThirdDescription.NationalIdentification);
                            }
                        }
                        catch (Microsoft.Data.SqlClient.SqlException ex)
                        {
                            // Here the company-specific exception handler analyzes the error,
                            // whereas the name check uses the generic third handler.
                            SqlDataExceptionHandlerCompany sqlDataExceptionHandler = new SqlDataExceptionHandlerCompany();
                            sqlDataExceptionHandler.Analyze(ex, company, businessResult);
                            throw;
                        }
                        // The independent transaction is committed only after a successful lookup.
                        trs.Complete();
                    }
                }
            }
        }

	}
}
