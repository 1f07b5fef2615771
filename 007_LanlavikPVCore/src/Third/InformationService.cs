/*
 * Assembles the header information for the current user: the user record, domain, company, farm
 * group and country details, the harvest year, an optional farm name and the last synchronization
 * date. GetInformation runs every SQL step on one data-access session built around its result.
 * Each step therefore records its problems in that same BusinessResult, and later steps check
 * IsSuccess before copying values. The sync-date query lives in a private static helper that takes
 * an open session. GetInformation reuses its own session for it, while the public GetLastSyncDate
 * opens a separate one.
 */
namespace Lanlavik.PV.Core.Third;

using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;

public class InformationService : Lanlavik.ServiceModel.ServiceBase, IInformationService
{
    /// <summary>
    /// Value is always created, even on failure, so callers receive a partly filled
    /// TitleInformations along with any violations; a null farmId skips the farm-name lookup.
    /// </summary>
    public BusinessResult<TitleInformations> GetInformation(Guid harvestYearId, Guid? farmId)
    {
        BusinessResult<TitleInformations> result = new BusinessResult<TitleInformations>();
        result.Value = new TitleInformations();

        result.Value.ApplicationInformation = new ApplicationInformation();
        // The context holds the user id as a string; new Guid throws on a malformed one, and the
        // parsed id keys both the directory lookup and the two user-based queries below.
        Guid userId = new Guid(ServiceContext.Current.UserId);
        BusinessResult userDirectoryResult;
        result.Value.ApplicationInformation.User = UserDirectoryManager.DirectoryService.GetUser(userId, out userDirectoryResult);
        result.Merge(userDirectoryResult);

        // Returning before the session is opened means a failed user lookup causes no database
        // work, and ApplicationInformation holds only what the lookup returned.
        if (result.HasViolations())
        {
            return result;
        }

        // One session serves every query below and the shared sync-date helper; whether it is
        // completed is decided once, at the end.
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            #region Domain Count

            // Counts initialized domains other than the Lanlavik domain itself; with no such domain
            // the count row still comes back as 0.
            string sqlText = @"
                                SELECT COUNT(PV.Domain.Id) AS DomainCount
                                    FROM PV.Domain
                                    WHERE PV.Domain.Id <> @LanlavikDomainId
                                    AND PV.Domain.IsInitialized = 1;";
            using (DataAccessCommand command = session.CreateSqlCommand(sqlText))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result.Value.ApplicationInformation.DomainCount = reader.GetValue<int>("DomainCount");
                    }
                }
            }

            #endregion

            #region CurrentDomainName

            BusinessResult domainDirectoryResult;
            // The lookup result is merged before the domain is read, so a missing domain is
            // reported as a violation and leaves the name unset.
            Progiciel.Data.Domain.Domain domain = UserDirectoryManager.DirectoryService.GetDomain(ServiceContext.Current.DomainId, out domainDirectoryResult);
            result.Merge(domainDirectoryResult);
            result.Value.ApplicationInformation.CurrentDomainName = domain?.Name;

            #endregion

            #region CompanyName
            FunctionManager functionManager = new FunctionManager();
            CustomerKind solutionCustomerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
            // The user kind is computed over this session's connection and is given result, so its
            // problems sit beside the other steps' violations.
            UserKind userKind = ComputeRightDalService.GetUserKind(functionManager, session.Connection as Connect, result);

            sqlText = @"
                                SELECT ThirdCompany.Name AS CompanyName
                                    FROM PV.Third ThirdUser";
            // Only an adviser in an OA solution reaches the company directly through CompanyLabor;
            // every other pair, for example a non-adviser in an OA solution, goes through
            // FarmLabor and its FarmGroup.
            if (solutionCustomerKind == CustomerKind.OA && userKind == UserKind.Adviser)
            {
                sqlText += @" INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyLaborId = ThirdUser.Id AND PV.CompanyLabor.DomainId = ThirdUser.DomainId)
                                        INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.CompanyLabor.CompanyId AND PV.Company.DomainId = ThirdUser.DomainId)";
            }
            else
            {
                sqlText += @" INNER JOIN PV.FarmLabor ON (PV.FarmLabor.FarmLaborId = ThirdUser.Id AND PV.FarmLabor.DomainId = ThirdUser.DomainId)
                                        INNER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = PV.FarmLabor.FarmGroupId AND PV.FarmGroup.DomainId = ThirdUser.DomainId)
                                        INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.FarmGroup.CompanyId AND PV.Company.DomainId = ThirdUser.DomainId)";
            }

            // Both branches leave PV.Company in scope, and this shared tail joins it back to
            // PV.Third to read the company's name; every join also matches DomainId, so rows from
            // different domains never pair up.
            sqlText += @" INNER JOIN PV.Third ThirdCompany ON (ThirdCompany.Id = PV.Company.CompanyId AND ThirdCompany.DomainId = ThirdUser.DomainId)
                                    WHERE ThirdUser.DomainId = @DomainId
                                    AND ThirdUser.UserId = @UserId;";

            using (DataAccessCommand companyCommand = session.CreateSqlCommand(sqlText))
            {
                companyCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                companyCommand.SetParam("@UserId", userId);

                using (DataAccessReaderResult companyReader = companyCommand.ExecuteReader())
                {
                    // Only the first row is read: a user with several company links gets whichever
                    // row comes back first, and no row leaves CompanyName unset.
                    if (companyReader.Read())
                    {
                        result.Value.ApplicationInformation.CompanyName = companyReader.GetStringValue("CompanyName");
                    }
                }
            }
            #endregion

            #region FarmGroupName

            sqlText = @"
                                SELECT FarmGroup.Name AS FarmGroupName,
                                               FarmGroup.Id AS FarmGroupId
                                    FROM PV.Third ThirdUser
                                    INNER JOIN PV.FarmLabor ON (PV.FarmLabor.FarmLaborId = ThirdUser.Id AND PV.FarmLabor.DomainId = ThirdUser.DomainId)
                                    INNER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = PV.FarmLabor.FarmGroupId AND PV.FarmGroup.DomainId = ThirdUser.DomainId)
                                    WHERE ThirdUser.DomainId = @DomainId
                                    AND ThirdUser.UserId = @UserId;";

            using (DataAccessCommand farmGroupCommand = session.CreateSqlCommand(sqlText))
            {
                farmGroupCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                farmGroupCommand.SetParam("@UserId", userId);

                using (DataAccessReaderResult farmGroupReader = farmGroupCommand.ExecuteReader())
                {
                    // Id and Name come from the same first row, so they always describe the same
                    // farm group; with no row both stay unset.
                    if (farmGroupReader.Read())
                    {
                        result.Value.ApplicationInformation.FarmGroupId = farmGroupReader.GetGuidValue("FarmGroupId");
                        result.Value.ApplicationInformation.FarmGroupName = farmGroupReader.GetStringValue("FarmGroupName");
                    }
                }
            }

            #endregion

            #region CountryName

            // The resource-string helper supplies the selected name expression, which the reader
            // below reads back under the name CountryName.
            sqlText = @"
                                SELECT " + SqlQueryService.GetResourceString("NameResourceId", "CountryName") + @" FROM PV.Location
                                    INNER JOIN PV_System.Country ON (PV_System.Country.LocationId = PV.Location.Id AND PV_System.Country.DomainId = PV.Location.DomainId)
                                    WHERE PV.Location.DomainId = @DomainId
                                    AND PV_System.Country.Code = @CountryCode;";

            using (DataAccessCommand countryCommand = session.CreateSqlCommand(sqlText))
            {
                // Unlike the company and farm-group queries, this one binds the Lanlavik domain id
                // helper, and the country code comes from the solution settings rather than from
                // the user.
                countryCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                countryCommand.SetParam("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode());

                using (DataAccessReaderResult countryReader = countryCommand.ExecuteReader())
                {
                    if (countryReader.Read())
                    {
                        result.Value.ApplicationInformation.CountryName = countryReader.GetStringValue("CountryName");
                    }
                }
            }

            #endregion

            #region HarvestYear

            BusinessResult<Common.List.HarvestYear.HarvestYear> harvestYearResult = HarvestYearDalService.GetHarvestYear(harvestYearId);

            result.Merge(harvestYearResult);

            // IsSuccess reflects every merge so far, so a violation from any earlier step also
            // leaves HarvestYear unset; the check also avoids reading Value from a failed lookup.
            if (result.IsSuccess)
            {
                result.Value.HarvestYear = harvestYearResult.Value.YearId;
            }

            #endregion

            #region FarmName
            if (farmId.HasValue)
            {
                // GetName records its problems directly in result, so the following IsSuccess
                // check covers this call and all earlier steps.
                string farmName = FarmDalService.GetName(farmId.Value, session.Connection, result);
                if (result.IsSuccess)
                {
                    result.Value.FarmName = farmName;
                }
            }
            #endregion

            #region GetLastSyncDate

            // The helper runs on this method's session rather than opening a second one.
            BusinessResult<DateTime> syncDateResult = GetLastSyncDate(session);

            result.Merge(syncDateResult);

            if (result.IsSuccess)
            {
                result.Value.LastSyncDate = syncDateResult.Value;
            }

            #endregion

            // Complete is skipped when any step recorded a violation, including directory lookups
            // that never touched the database.
            if (!result.HasViolations())
            {
                session.Complete();
            }
        }

        return result;
    }

    /// <summary>
    /// Standalone entry point for callers that need only the sync date; it opens and completes its
    /// own session.
    /// </summary>
    public BusinessResult<DateTime> GetLastSyncDate()
    {
        BusinessResult<DateTime> result = new BusinessResult<DateTime>();

        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
        {
            // The shared query's result is merged into the result handed to the session
            // constructor, so the session's exception handler reports into the returned object.
            BusinessResult<DateTime> syncDateResult = GetLastSyncDate(session);
            result.Merge(syncDateResult);
            // Value is copied even when violations were merged, so a failed or empty query returns
            // whatever the helper left in Value.
            result.Value = syncDateResult.Value;

            if (!result.HasViolations())
            {
                session.Complete();
            }
        }

        return result;
    }

    private static BusinessResult<DateTime> GetLastSyncDate(DataAccessSession<SqlDataExceptionHandler<object>> session)
    {
        BusinessResult<DateTime> result = new BusinessResult<DateTime>();

        // Picks the synchronization row whose Id matches a TaskPV of the given kind in the current
        // domain.
        string sqlText = @"SELECT Synchronization.LastSyncDate AS LastSyncDate
                                FROM PV.Synchronization Synchronization
                                INNER JOIN PV.TaskPV TaskPV ON (TaskPV.DomainId = Synchronization.DomainId
					                                AND TaskPV.Id = Synchronization.Id)
                                WHERE TaskPV.TaskPVKindCode = @TaskPVKindCode
                                AND TaskPV.DomainId = @DomainId";

        using DataAccessCommand command = session.CreateSqlCommand(sqlText);
        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        // The code sent to SQL is the DataValue of the EnumValueDescription attribute on
        // LocalDatabaseBeforeExport, not the enum's numeric value.
        command.SetParam("@TaskPVKindCode", EnumHelperPV.GetAttribute<Lanlavik.Data.EnumValueDescriptionAttribute>(Lanlavik.PV.Common.TaskPVKind.LocalDatabaseBeforeExport).DataValue);

        using (DataAccessReaderResult reader = command.ExecuteReader())
        {
            // Only the first row is read; with no matching row, Value keeps whatever the new
            // BusinessResult started with, and no violation is added.
            if (reader.Read())
            {
                result.Value = reader.GetValue<DateTime>("LastSyncDate");
            }
        }

        return result;
    }
}
