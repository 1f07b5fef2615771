/*
 * Loads lookup lists of thirds and farm reference data, and checks whether a third is referenced
 * elsewhere. Each provider loader first gets external thirds from LoadExternalThirds. It then
 * reads farms whose third has the requested kind from the database and appends the external
 * entries after those rows. The two reference loaders read from the Lanlavik domain through a
 * DataAccessSession, and they complete it only when the result reports success.
 * CheckThirdUseInAction counts harvest movement action rows in the current domain, while
 * CheckIsUserUsed asks a rule service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Lanlavik;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Third.ExternalThird;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// Represents a service to manage contacts.
	/// </summary>
	public partial class LoadThirdService
    {
        #region ILoadThirdService Members

        /// <summary>
        /// Builds the work provider list in two passes: database farms of the WorkProvider kind,
        /// then external thirds of the same kind. Messages from both passes end up in
        /// businessResult. On a SqlException it returns null, not an empty collection, so callers
        /// must check for null as well as for errors.
        /// </summary>
        public LookupWorkProviderCollection LoadWorkProviders(
            LookupWorkProviderFilter lookupWorkProviderFilter,
            out BusinessResult businessResult)
        {
            LookupWorkProvider lookupWorkProvider;
            LookupWorkProviderCollection lookupWorkProviderCollection;
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader;
            Connect connect = null;
            string sqlSentence;
            businessResult = new BusinessResult();

            // This overwrites the kind on the caller's filter object, so the external lookup below
            // only returns work providers. The filter leaves this method set to WorkProvider.
            lookupWorkProviderFilter.ThirdKinds = ThirdKinds.WorkProvider;
            // External thirds are loaded before the early return below, and their messages are
            // merged into businessResult either way. The null second argument is passed through as
            // is.
            LookupExternalThirdCollection externalThirdCollection = this.LoadExternalThirds(lookupWorkProviderFilter, null, out var localResult);
            businessResult.Merge(localResult);

            // An id-filtered load with no ids returns an empty collection at once. The external
            // thirds already loaded are then dropped, and the database query is skipped.
            if (lookupWorkProviderFilter.LoadingLevel == LoadingLevel.ListWithChildrenWithIdFilter && lookupWorkProviderFilter.IdsToLoad.Count == 0)
            {
                return new LookupWorkProviderCollection();
            }

            // The scope is declared with using var, so it is disposed at method exit, after the
            // external entries have been appended. Complete below must run first or the scope ends
            // uncommitted.
            using var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(null));
            try
            {
                connect = DalHelper.GetConnectLocal(null);
                // The third is joined on both Id and DomainId, so a farm only matches its own
                // domain's third. FarmName repeats the third's Name, IsVisible is always 1, and
                // the company columns are always NULL for farm rows. The WHERE test on ThirdKindId
                // drops rows where the left join found no kind, so only farms carrying the
                // requested kind come back.
                sqlSentence = @"SELECT 
                                            FarmId as Id
                                            ,PV.Third.Name as Name
                                            ,PV.Third.FirstName as FirstName
                                            ,PV.Third_ThirdKind.ThirdKindId
                                            ,CAST(1 as smallint) as IsVisible
                                            ,PV.Farm.FarmGroupId as FarmGroupId
                                            ,PV.Third.Name as FarmName
                                            ,NULL as CompanyName
                                            ,NULL as CompanyId
                                        FROM PV.Farm
                                            INNER JOIN PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)
                                            LEFT OUTER JOIN PV.Third_ThirdKind ON PV.Third.Id = PV.Third_ThirdKind.ThirdId AND PV.Third.DomainId = PV.Third_ThirdKind.DomainId
                                        WHERE 
                                            PV.Farm.DomainId = @DomainId
                                            AND PV.Third_ThirdKind.ThirdKindId = @ThirdKindId";

                // The FarmGroupId clause and its parameter further down are guarded by the same
                // test. Both must change together or the command will reference an undeclared
                // parameter.
                if (!lookupWorkProviderFilter.FarmGroupId.IsNullOrEmpty())
                {
                    sqlSentence += " AND PV.Farm.FarmGroupId = @FarmGroupId";
                }
                sqlSentence += ";";

                using (sqlCommand = connect.CreateSqlCommand(sqlSentence))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The enum's string value is converted to an int with the invariant culture,
                    // because the kind column is stored as an integer.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(ThirdKinds.WorkProvider), CultureInfo.InvariantCulture)));
                    if (!lookupWorkProviderFilter.FarmGroupId.IsNullOrEmpty())
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", lookupWorkProviderFilter.FarmGroupId));
                    }
                    lookupWorkProviderCollection = new LookupWorkProviderCollection();
                    using (sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        lookupWorkProvider = new LookupWorkProvider();
                        while (sqlDataReader.Read())
                        {
                            lookupWorkProvider = new LookupWorkProvider();
                            lookupWorkProvider.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                            lookupWorkProvider.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
                            lookupWorkProvider.FirstName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FirstName");
                            // This is the reverse of the parameter conversion: the stored int
                            // becomes an invariant string and is mapped back through EnumHelperPV.
                            // The kind therefore round-trips through the enum's string value.
                            lookupWorkProvider.ThirdKind = EnumHelperPV.EnumValueOf<ThirdKinds>(SqlQueryService.GetIntFromDataReader(sqlDataReader, "ThirdKindId").ToString(CultureInfo.InvariantCulture));
                            lookupWorkProvider.FarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "FarmGroupId");
                            lookupWorkProvider.FarmName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FarmName");
                            lookupWorkProvider.CompanyId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "CompanyId");
                            lookupWorkProvider.CompanyName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "CompanyName");
                            // IsVisible is read as a small int to match the CAST in the query.
                            lookupWorkProvider.IsVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsVisible");

                            lookupWorkProviderCollection.Add(lookupWorkProvider);
                        }
                    }
                }
                // Completing here commits the scope once reading has finished. An exception before
                // this point leaves the scope uncompleted.
                transactionScope.Complete();
            }
            catch (SqlException ex)
            {
                // Only SqlException is handled: it is analysed into businessResult and null is
                // returned, and the external thirds are not added. Other exceptions propagate, and
                // the finally block still releases the connection in both cases.
                new SqlDataExceptionHandlerExternalThird().Analyze(ex, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connect, null);
            }

            // Each external third is copied field by field into a new LookupWorkProvider and added
            // after all database rows. There is no check for an Id that is already present, so a
            // third found by both passes appears twice.
            foreach (var externalThird in externalThirdCollection)
            {
                lookupWorkProvider = new LookupWorkProvider();
                lookupWorkProvider.Id = externalThird.Id;
                lookupWorkProvider.Name = externalThird.Name;
                lookupWorkProvider.FirstName = externalThird.FirstName;
                lookupWorkProvider.ThirdKind = externalThird.ThirdKind;
                lookupWorkProvider.FarmGroupId = externalThird.FarmGroupId;
                lookupWorkProvider.FarmName = externalThird.FarmName;
                lookupWorkProvider.CompanyId = externalThird.CompanyId;
                lookupWorkProvider.CompanyName = externalThird.CompanyName;
                lookupWorkProvider.IsVisible = externalThird.IsVisible;

                lookupWorkProviderCollection.Add(lookupWorkProvider);
            }

            return lookupWorkProviderCollection;
        }

        /// <summary>
        /// Mirrors LoadWorkProviders with the ServiceProvider kind throughout. It uses the same
        /// farm query and the same null return on a SqlException, and it also appends external
        /// thirds after the database rows.
        /// </summary>
        public LookupServiceProviderCollection LoadServiceProviders(LookupServiceProviderFilter lookupServiceProviderFilter, out BusinessResult businessResult)
        {
            LookupServiceProvider lookupServiceProvider;
            LookupServiceProviderCollection lookupServiceProviderCollection;
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader;
            Connect connect = null;
            string sqlSentence;
            businessResult = new BusinessResult();

            // This mutates the caller's filter to ServiceProvider so that LoadExternalThirds
            // returns only that kind.
            lookupServiceProviderFilter.ThirdKinds = ThirdKinds.ServiceProvider;
            LookupExternalThirdCollection externalThirdCollection = this.LoadExternalThirds(lookupServiceProviderFilter, null, out var localResult);
            businessResult.Merge(localResult);

            // An id-filtered request with no ids gives an empty collection. Any external thirds
            // loaded above are discarded, though their messages stay merged in businessResult.
            if (lookupServiceProviderFilter.LoadingLevel == LoadingLevel.ListWithChildrenWithIdFilter && lookupServiceProviderFilter.IdsToLoad.Count == 0)
            {
                return new LookupServiceProviderCollection();
            }

            using var transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(null));
            try
            {
                connect = DalHelper.GetConnectLocal(null);
                sqlSentence = @"SELECT 
                                            FarmId as Id
                                            ,PV.Third.Name as Name
                                            ,PV.Third.FirstName as FirstName
                                            ,PV.Third_ThirdKind.ThirdKindId
                                            ,CAST(1 as smallint) as IsVisible
                                            ,PV.Farm.FarmGroupId as FarmGroupId
                                            ,PV.Third.Name as FarmName
                                            ,NULL as CompanyName
                                            ,NULL as CompanyId
                                        FROM PV.Farm
                                            INNER JOIN PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)
                                            LEFT OUTER JOIN PV.Third_ThirdKind ON PV.Third.Id = PV.Third_ThirdKind.ThirdId AND PV.Third.DomainId = PV.Third_ThirdKind.DomainId
                                        WHERE 
                                            PV.Farm.DomainId = @DomainId
                                            AND PV.Third_ThirdKind.ThirdKindId = @ThirdKindId";

                if (!lookupServiceProviderFilter.FarmGroupId.IsNullOrEmpty())
                {
                    sqlSentence += " AND PV.Farm.FarmGroupId = @FarmGroupId";
                }
                sqlSentence += ";";

                using (sqlCommand = connect.CreateSqlCommand(sqlSentence))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The kind parameter is derived from the enum's string value, as in the work
                    // provider query. Only the ThirdKinds member differs between the two methods.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ThirdKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(ThirdKinds.ServiceProvider), CultureInfo.InvariantCulture)));
                    if (!lookupServiceProviderFilter.FarmGroupId.IsNullOrEmpty())
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", lookupServiceProviderFilter.FarmGroupId));
                    }
                    lookupServiceProviderCollection = new LookupServiceProviderCollection();
                    using (sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            lookupServiceProvider = new LookupServiceProvider();
                            lookupServiceProvider.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                            lookupServiceProvider.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
                            lookupServiceProvider.FirstName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FirstName");
                            lookupServiceProvider.ThirdKind = EnumHelperPV.EnumValueOf<ThirdKinds>(SqlQueryService.GetIntFromDataReader(sqlDataReader, "ThirdKindId").ToString(CultureInfo.InvariantCulture));
                            lookupServiceProvider.FarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "FarmGroupId");
                            lookupServiceProvider.FarmName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FarmName");
                            lookupServiceProvider.CompanyId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "CompanyId");
                            lookupServiceProvider.CompanyName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "CompanyName");
                            lookupServiceProvider.IsVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsVisible");

                            lookupServiceProviderCollection.Add(lookupServiceProvider);
                        }
                    }
                }
                transactionScope.Complete();
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerExternalThird().Analyze(ex, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connect, null);
            }

            // External service providers are appended after the farm rows in their load order,
            // copied into new LookupServiceProvider instances.
            foreach (var externalThird in externalThirdCollection)
            {
                lookupServiceProvider = new LookupServiceProvider();
                lookupServiceProvider.Id = externalThird.Id;
                lookupServiceProvider.Name = externalThird.Name;
                lookupServiceProvider.FirstName = externalThird.FirstName;
                lookupServiceProvider.ThirdKind = externalThird.ThirdKind;
                lookupServiceProvider.FarmGroupId = externalThird.FarmGroupId;
                lookupServiceProvider.FarmName = externalThird.FarmName;
                lookupServiceProvider.CompanyId = externalThird.CompanyId;
                lookupServiceProvider.CompanyName = externalThird.CompanyName;
                lookupServiceProvider.IsVisible = externalThird.IsVisible;

                lookupServiceProviderCollection.Add(lookupServiceProvider);
            }

            return lookupServiceProviderCollection;
        }

        /// <summary>
        /// Reports whether the rule service finds the third in use by anything it checks. Value is
        /// true when the returned sequence has any element, false otherwise.
        /// </summary>
        public BusinessResult<bool> CheckIsUserUsed(Guid thirdId)
        {
            var businessResult = new BusinessResult<bool>();
            // The single id is wrapped in a one-element set for the set-based rule check. The same
            // businessResult is handed over, so whatever the rule service records there is what
            // the caller receives.
            if (new ThirdRuleService<Common.Third.Third>().CheckScheduledIEThirdUsed(new HashSet<Guid>() { thirdId }, null, businessResult).Any())
            {
                businessResult.Value = true;
            }
            else
            {
                businessResult.Value = false;
            }

            return businessResult;
        }

        /// <summary>
        /// Check if the Third is use in an action
        /// </summary>
        /// <param name="thirdId"></param>
        /// <returns></returns>
        public BusinessResult<bool> CheckThirdUseInAction(Guid thirdId)
        {
            // The client's call: the service opens its own connection.
            return CheckThirdUseInAction(thirdId, null);
        }

        /// <summary>
        /// Check if the Third is use in an action
        /// </summary>
        /// <param name="thirdId"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult<bool> CheckThirdUseInAction(Guid thirdId, ConnectBase connect)
        {
            // Value starts false and is only set to true by a positive count.
            BusinessResult<bool> businessResult = new BusinessResult<bool>();

            // An empty or null-like Guid skips the query entirely and returns a successful result
            // with Value false.
            if (!thirdId.IsNullOrEmpty())
            {
                // Counts harvest movement action rows for the third within one domain, so the
                // scalar is zero when the third has no such rows.
                string sqlSentence = @"SELECT count(1)
                                 FROM PV.ActionSupport_HarvestMovement
                                 WHERE PV.ActionSupport_HarvestMovement.ThirdId = @ThirdId
                                 AND PV.ActionSupport_HarvestMovement.DomainId = @DomainId;";

                // When connect is null the session opens its own connection. Otherwise it runs on
                // the caller's connection, which lets this check share a caller's unit of work.
                using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlSentence))
                    {
                        dataAccessCommand.SetParam("@ThirdId", thirdId); // NOSONAR
                        // The filter uses the current domain. Compare this with the reference
                        // lists below, which use the Lanlavik domain.
                        dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        // Any positive count, such as 3 rows, sets Value to true; a count of 0
                        // leaves it false.
                        if (dataAccessCommand.ExecuteScalar().CommandResultAsInt.Value > 0)
                        {
                           businessResult.Value = true;
                        }
                    }
                    // The session is completed only when no error has been recorded. On failure it
                    // is disposed uncompleted, and businessResult carries the handler's messages.
                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
            return businessResult;
        }
        #endregion

        #region Farm

        /// <summary>
        /// Returns the benefit kind lookup list, with its names taken from the resource string
        /// column, ordered by that name.
        /// </summary>
        public BusinessResult<Common.Third.Farm.LookupFarmBenefitKindCollection> LoadFarmBenefitKinds()
        {
            BusinessResult<Common.Third.Farm.LookupFarmBenefitKindCollection> result = new BusinessResult<Common.Third.Farm.LookupFarmBenefitKindCollection>();
            using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.LookupFarmBenefitKind>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.LookupFarmBenefitKind>>(result))
			{
				// The resource fragment from SqlQueryService is spliced into the select list. The
				// reader reads a column called Name and the ORDER BY uses Name, so the fragment
				// must produce a column with that alias.
				string sqlSentence = @"SELECT PV_System.BenefitKind.Id, " + SqlQueryService.GetResourceString() + @" 
FROM PV_System.BenefitKind
WHERE PV_System.BenefitKind.DomainId = @DomainId
ORDER BY Name ;";

                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlSentence))
                {
                    // Reference data is read from the Lanlavik domain, not the caller's current
                    // domain.
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        // The collection is created only after the reader opens. A query with no
                        // rows therefore yields an empty collection rather than an unassigned
                        // Value.
                        result.Value = new Common.Third.Farm.LookupFarmBenefitKindCollection();
                        while (dataAccessReaderResult.Read())
                        {
                            var lookupFarmBenefitKind = new Common.Third.Farm.LookupFarmBenefitKind();

                            // Id is read as int here, while the certification loader reads its Id
                            // as short; each type argument follows its own lookup's Id property.
                            lookupFarmBenefitKind.Id = dataAccessReaderResult.GetValue<int>("Id");
                            lookupFarmBenefitKind.Name = dataAccessReaderResult.GetStringValue("Name");

                            result.Value.Add(lookupFarmBenefitKind);
                        }
                    }
                }

                // As in the other reference loader, completion depends on no error having been
                // added to result during reading.
                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns environmental certifications sorted by name from the Lanlavik domain. The list is
        /// empty when no rows are found.
        /// </summary>
        public BusinessResult<List<Common.Third.Farm.LookupEnvironmentalCertification>> LoadEnvironmentalCertifications()
        {
            BusinessResult<List<Common.Third.Farm.LookupEnvironmentalCertification>> result = new BusinessResult<List<Common.Third.Farm.LookupEnvironmentalCertification>>();
            using (DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.LookupEnvironmentalCertification>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.LookupEnvironmentalCertification>>(result))
            {
                // Unlike benefit kinds, Name is read straight from the table rather than through
                // the resource fragment, so the names are not localised by this query.
                string sqlSentence = @"SELECT Id
      ,Name
FROM PV_System.EnvironmentalCertification
WHERE PV_System.EnvironmentalCertification.DomainId = @DomainId
ORDER BY Name;";

                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlSentence))
                {
                    // This uses the Lanlavik domain, as the benefit kind list does.
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        // The list is created once the reader is open, so an empty table gives an
                        // empty list.
                        result.Value = new List<Common.Third.Farm.LookupEnvironmentalCertification>();
                        while (dataAccessReaderResult.Read())
                        {
                            // Id is read as short, matching the short-typed Id of
                            // LookupEnvironmentalCertification.
                            var lookupFarmEnvironmentalCertification = new Common.Third.Farm.LookupEnvironmentalCertification
                            {
                                Id = dataAccessReaderResult.GetValue<short>("Id"),
                                Name = dataAccessReaderResult.GetStringValue("Name")
                            };

                            result.Value.Add(lookupFarmEnvironmentalCertification);
                        }
                    }
                }

                // An error recorded by the session's exception handler leaves the session
                // uncompleted, and result still carries the partial list or no list at all.
                if (result.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }
        #endregion
    }
}
