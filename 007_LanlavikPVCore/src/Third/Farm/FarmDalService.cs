/*
 * Loads farms from SQL Server for a FarmFilter by building one SELECT over PV.Farm joined with
 * PV.Third, PV.FarmGroup and PV.City. Its WHERE clause depends on the loading level: a single farm
 * id, a list of ids, a search limited by company, sync basket, user rights and text criteria, or a
 * set of farm groups for AgroSmartPower and farm-group merge loads. The text chain and the later
 * parameter chain test the same conditions in the same order, and the finished command goes
 * through SqlQueryService.CompleteQuery with the list-size threshold before it runs. Each row
 * becomes a Farm. Outside synchronization, the FarmInfoLevels flags add third details and per-farm
 * labor, crop and PLVH queries, each on its own connection. After the reader closes, aspects, sync
 * basket counts, benefits, characteristics, cuaderno info, specifications and OADs are loaded on
 * the main connection, some of them gated by br.HasViolations, and problems are gathered in the
 * caller's BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.FarmLabor;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Third.Farm
{
    public partial class FarmDalService : ThirdDalService, IFarmDataAccess
    {
        #region load methodes
        /// <summary>
        /// Get farms matching the filter
        /// </summary>
        public static FarmCollection LoadFarms([NotNull] FarmFilter farmFilter, BusinessResult br)
        {
            // ParameterHelper is handed the filter, the result holder and the two levels that
            // steer the rest of the method before any settings, rights or database work begins.
            ParameterHelper.CheckNullParameter(farmFilter, "farmFilter");
            ParameterHelper.CheckNullParameter(br, "businessResult");
            // LoadingLevel picks both the WHERE branch and the parameter branch. FarmInfoLevels
            // picks the extra FarmThird columns and every optional per-farm load further down.
            // FilterInfoLevels, read just below, is not passed to these checks.
            ParameterHelper.CheckNullParameter(farmFilter.LoadingLevel, "farmFilter.LoadingLevel");
            ParameterHelper.CheckNullParameter(farmFilter.FarmInfoLevels, "farmFilter.FarmInfoLevels");

            // The result of the AgroSmartPower flag test is handed to the sync parameter check
            // before any query text is built, so that check runs on every call, whatever the
            // loading level.
            SyncSqlQueryService.CheckSyncNullParameter(farmFilter.FilterInfoLevels.HasFlag(BusinessFilter.FilterInfoLevels.AgroSmartPower));

            // Instance and List are two values of one field, so at most one of these two extra
            // checks runs. Any other loading level reaches the search or farm-group branches with
            // no extra check here.
            if (farmFilter.LoadingLevel == LoadingLevel.Instance)
            {
                // FarmId is later bound as @Id through CreateNullableGuidParameter and matched
                // with PV.Farm.FarmId = @Id.
                ParameterHelper.CheckNullParameter(farmFilter.FarmId, "farmFilter.FarmId");
            }
            if (farmFilter.LoadingLevel == LoadingLevel.List)
            {
                // Ids is later bound as the table-valued @FarmIds and read by the IN subquery of
                // the List branch.
                ParameterHelper.CheckNullParameter(farmFilter.Ids, "farmFilter.Ids");
            }
            // Sync settings stay null unless the organism is in syncable mode. Every later use of
            // the sync basket tests both the mode and this null, so a non-syncable caller never
            // filters by basket.
            SyncSettings syncSettings = null;
            // The mobility mode is read again where the sync-basket clause and its parameter are
            // built. Each time it is paired with the null test on syncSettings, so the two places
            // agree as long as the mode does not change during the call.
            if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Syncable)
            {
                BusinessResult syncSettingsBr;
                // The settings are loaded at session level. Their own errors arrive in the
                // separate syncSettingsBr, not directly in br.
                syncSettings = new SettingsService().LoadSyncSettings(PVContextLevel.Session, out syncSettingsBr);
                // Errors from loading the sync settings are merged into the caller's result, but
                // loading goes on. Later steps that check br.HasViolations() will then skip their
                // extra loads.
                if (syncSettingsBr != null)
                {
                    // Because the method merges instead of returning, the load goes on even when
                    // syncSettings came back null. A null syncSettings simply turns off the basket
                    // clause and its parameter.
                    br.Merge(syncSettingsBr);
                }
            }
            // The sync action decides whether the empty early return happens and whether rows are
            // filled beyond their Id. Example: an AgroSmartPower load with no farm groups skips
            // the early return while synchronizing. Its query then runs with only the domain
            // conditions, plus the harvest-year condition if one applies.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            // returnValue stays null until the reader opens. After the loop it holds the farms
            // read, or null again if the threshold was exceeded, and every later step receives it
            // in that state.
            FarmCollection returnValue = null;
            // The text is built by plain concatenation in a fixed order. That order is the
            // optional harvest-year table, the SELECT list, the optional FarmThird columns, FROM
            // and WHERE, the branch-specific conditions, the harvest-year condition, and the
            // terminating semicolon.
            string queryString = String.Empty;
            // Both rights values are read before the connection opens, on their own calls with a
            // null connection. Their problems are merged into br, the same as errors from the main
            // query.
            short currentThirdHasAllFarmGroupRightsValue = ComputeRightDalService.GetCurrentThirdHasAllFarmGroupRightsValue(null, br);
            // The kind is used twice. It decides whether an empty CompanyIds list adds CompanyId
            // IS NULL, and it picks the case of the rights switch.
            MoralThirdKind currentUserAttachedMoralThirdKind = ComputeRightDalService.GetCurrentUserAttachedMoralThirdKind(null, br);
            // This stays 0 unless RespectThreshold is set. It is also the value passed to
            // SaveLastEntityId on the early empty returns.
            int intNumberQueryAccepted = 0;
            // Connect is disposed when this using block ends, including on the early returns
            // inside it. The per-farm queries further down open their own Connect instances while
            // this one stays open.
            using (Connect conn = new Connect())
            {
                // Open is called before the try. A failure while opening is therefore not turned
                // into an empty collection by the SqlException catch at the end, which covers only
                // the work inside the try.
                conn.Open();
                try
                {

                    // The table variable is declared ahead of the SELECT because the filter that
                    // reads it is appended only after the WHERE clause is complete. The same two
                    // conditions guard that filter below, so the table exists exactly when it is
                    // referenced. Change both places together.
                    if (farmFilter.ContainsKind != ContainsOperatorKind.None && !farmFilter.HarvestYearId.IsNullOrEmpty())
                    {
                        // The table collects each farm id that has at least one plot in the given
                        // harvest year, and DISTINCT removes repeats for farms with several plots.
                        // It relies on @DomainId, which is always bound, and on @HarvestYear,
                        // which is bound whenever HarvestYearId is set, a condition this block
                        // also requires.
                        queryString += " DECLARE @FarmsWithPlotInHarvestYear TABLE (Id UNIQUEIDENTIFIER)\r\n" +
                                        "                                         INSERT INTO @FarmsWithPlotInHarvestYear \r\n" +
                                        "                                         SELECT DISTINCT FarmId\r\n" +
                                        "                                         FROM PV.Plot P \r\n" +
                                        "                                         WHERE P.DomainId=@DomainId AND P.HarvestYearId=@HarvestYear\r\n" +
                                        "                                         ";
                    }

                    // The @SELECT, @FROM and @WHERE markers are kept in place of plain keywords.
                    // The command goes through SqlQueryService.CompleteQuery before it runs, so
                    // any change to these markers must stay in line with that call.
                    queryString += " @SELECT\r\n" +
                                    "                                        PV.Farm.FarmId as FarmId,\r\n" +
                                    "                                        PV.Farm.Code as Code,\r\n" +
                                    "                                        PV.FarmGroup.CompanyId as CompanyId,\r\n" +
                                    "                                        PV.Farm.FarmGroupId as FarmGroupId,\r\n" +
                                    "                                        PV.Farm.AspectId as FarmAspectId,\r\n" +
                                    "                                        PV.Farm.SupportId,\r\n" +
                                    "                                        PV.FarmGroup.Name as FarmGroupName,\r\n" +
                                    "                                        PV.Third.Name as Name,\r\n" +
                                    "                                        PV.Farm.JuridicalStatusId as JuridicalStatusId,\r\n" +
                                    "                                        PV.Farm.PACIdentification as PACIdentification,\r\n" +
                                    "                                        PV.Farm.NationalRegisterNumber as NationalRegisterNumber,\r\n" +
                                    "                                        PV.Farm.ProvincialRegisterNumber as ProvincialRegisterNumber,\r\n" +
                                    "                                        PV.Farm.RegionalOfficeKindId,\r\n" +
                                    "                                        PV.Farm.OrganicFarmingControlsOrganism,\r\n" +
                                    "                                        PV.Farm.IntegratedProdControlsOrganism,\r\n" +
                                    "                                        PV.Farm.OrganicFarmingControlsThird,\r\n" +
                                    "                                        PV.Farm.IntegratedProdControlsThird,\r\n" +
                                    "                                        PV.Farm.IrrigationClassKindId,\r\n" +
                                    "                                        PV.Farm.IrrigationControlsOrganism,\r\n" +
                                    "                                        PV.Farm.IrrigationCertificateNumber,\r\n" +
                                    "                                        PV.Farm.IsBioProduction,\r\n" +
                                    "                                        PV.FarmGroup.CustomerId,\r\n" +
                                    "                                        PV.FarmGroup.OrganismClientKindId,\r\n" +
                                    "                                        PV.Farm.PurchaseFarmId,\r\n" +
                                    "                                        PV.Farm.PurchaseFarmIdLastChange,\r\n" +
                                    "                                        PV.Farm.IsOADPaperOption,\r\n" +
                                    "                                        PV.Farm.EnvironmentalCertificationId";

                    // The contact and address columns are selected only with the FarmThird flag.
                    // The reader reads them under the same flag test, so a column added here must
                    // also be read inside that block.
                    if (farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.FarmThird))
                    {
                        // The city name comes from the outer-joined PV.City, so it is null when
                        // the third has no CityId or no matching city. The region and country
                        // codes come from scalar subqueries keyed on the third's location ids and
                        // are null when nothing matches.
                        queryString += ",\r\n" +
                        "                            PV.Third.NationalIdentification as NationalIdentification,\r\n" +
                        "                            PV.Third.Address as Address,\r\n" +
                        "                            PV.Third.AddressComplement as AddressComplement,\r\n" +
                        "                            PV.Third.Region as Region,\r\n" +
                        "                            (SELECT PV.RegionLevel2.Code\r\n" +
                        "                                FROM PV.RegionLevel2\r\n" +
                        "                                WHERE PV.RegionLevel2.LocationId = PV.Third.RegionLevel2LocationId\r\n" +
                        "                            ) as RegionLevel2Code,\r\n" +
                        "                            (SELECT PV_System.Country.Code\r\n" +
                        "                                FROM PV_System.Country\r\n" +
                        "                                WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId\r\n" +
                        "                            ) as CountryCode,\r\n" +
                        "                            PV.City.Name as City,\r\n" +
                        "                            PV.Third.CityId as CityId,\r\n" +
                        "                            PV.Third.CityCode as CityCode,\r\n" +
                        "\r\n" +
                        "                            PV.Third.PostalCode as PostalCode,\r\n" +
                        "                            PV.Third.PostalCodeCityId as PostalCodeCityId,\r\n" +
                        "\r\n" +
                        "                            PV.Third.PostOfficePostalCode as PostOfficePostalCode,\r\n" +
                        "                            PV.Third.PostOfficePostalCodeCityId as PostOfficePostalCodeCityId,\r\n" +
                        "\r\n" +
                        "                            PV.Third.PostOfficeCity as PostOfficeCity,\r\n" +
                        "                            PV.Third.PostOfficeCityId as PostOfficeCityId,\r\n" +
                        "                            " +
                        "                            PV.Third.PostOfficeNumber as PostOfficeNumber,\r\n" +
                        "                            PV.Third.PostOfficeCedex as PostOfficeCedex,\r\n" +
                        "                            PV.Third.Telephone as Telephone, \r\n" +
                        "                            PV.Third.MobilePhone as MobilePhone, \r\n" +
                        "                            PV.Third.Fax as Fax, \r\n" +
                        "                            PV.Third.EmailAddress as EmailAddress, \r\n" +
                        "                            PV.Third.UrlAddress as UrlAddress, \r\n" +
                        "                            PV.Third.Comment as Comment,\r\n" +
                        "                            PV.Third.AspectId as AspectId,\r\n" +
                        "                            PV.Third.ImageId as ImageId";
                    }

                    // The city join is an outer join so that farms whose third has no city are
                    // still returned, with a null City.
                    queryString += " @FROM PV.Farm \r\n" +
                                    "                            INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId\r\n" +
                                    "                            INNER JOIN PV.FarmGroup ON PV.Farm.FarmGroupId = PV.FarmGroup.Id\r\n" +
                                    "                            LEFT OUTER JOIN PV.City  ON (PV.City.Id = PV.Third.CityId)\r\n" +
                                    "                            @WHERE PV.Farm.DomainId = @DomainId\r\n" +
                                    "                            AND PV.Third.DomainId = @DomainId ";
                    // The branches of this chain decide which parameters the command needs. The
                    // parameter chain after CreateSqlCommand repeats the same tests in the same
                    // order, and the two must stay aligned.
                    if (farmFilter.LoadingLevel == LoadingLevel.Instance)
                    {
                        // @Id is bound from FarmId in the first branch of the parameter chain. No
                        // rights, company, text or sync-basket condition is added for a single
                        // farm, only the domain conditions and the optional harvest-year test.
                        queryString += " AND PV.Farm.FarmId = @Id";
                    }
                    else if (farmFilter.LoadingLevel == LoadingLevel.List)
                    {
                        // As with a single farm, the id list bypasses every rights, company, text
                        // and sync-basket condition. Only the ids, the domain and the optional
                        // harvest-year test restrict the result.
                        queryString += " AND PV.Farm.FarmId IN (SELECT Id FROM @FarmIds) ";
                    }
                    else if (farmFilter.FilterInfoLevels != BusinessFilter.FilterInfoLevels.AgroSmartPower && farmFilter.MergeLevel != MergeLevel.FarmGroup)
                    {
                        // When DefaultFilterSettings is null, no company condition is added at
                        // all. Example: CompanyIds holding two ids gives CompanyId IN
                        // @companyIdList. An empty list for a Coop user gives CompanyId IS NULL,
                        // and the same empty list for a FarmLabor user adds nothing.
                        if (farmFilter.DefaultFilterSettings != null)
                        {
                            // Company rules: a non-empty CompanyIds list restricts to those
                            // companies. A null list, or an empty list for a user who is not
                            // attached to a FarmLabor, keeps only farm groups with no company. An
                            // empty list for a FarmLabor user adds no company restriction.
                            if (farmFilter.DefaultFilterSettings.CompanyIds != null)
                            {
                                // The same Count test is repeated in the parameter chain, which
                                // binds @companyIdList only for a non-empty list, so the clause
                                // and its parameter always appear together.
                                if (farmFilter.DefaultFilterSettings.CompanyIds.Count > 0)
                                {
                                    queryString += " AND PV.FarmGroup.CompanyId IN (SELECT id FROM @companyIdList)";
                                }
                                else if (currentUserAttachedMoralThirdKind != MoralThirdKind.FarmLabor && farmFilter.FilterInfoLevels != BusinessFilter.FilterInfoLevels.AgroSmartPower)
                                {
                                    // Within this branch FilterInfoLevels is already known to
                                    // differ from AgroSmartPower, so only the user's attached kind
                                    // decides whether this clause is added.
                                    queryString += " AND PV.FarmGroup.CompanyId IS NULL";
                                }
                            }
                            else
                            {
                                // This clause is ANDed with whichever sync-basket or rights
                                // condition follows, so a farm must satisfy both to be returned.
                                queryString += " AND PV.FarmGroup.CompanyId IS NULL";
                            }
                        }
                        // A non-empty sync basket takes precedence over the user's rights. Farms
                        // are limited to the basket's farm groups, and the rights subqueries are
                        // not added.
                        if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Syncable && syncSettings != null && !syncSettings.SyncBasketFarmGroupIds.IsNullOrEmpty())
                        {
                            // The basket ids are bound as @FarmGroupIds under the same three-part
                            // test in the parameter chain. The farm-group branch further down uses
                            // the same parameter name, but only one of those branches runs per
                            // call.
                            queryString += " AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
                        }
                        else if (currentThirdHasAllFarmGroupRightsValue == 1)
                        {
                            // This switch applies when the rights value is 1. Each kind scopes
                            // farms through the third linked to the current user: a Coop through
                            // its company labor, a Company through every company in the domain,
                            // and a FarmLabor through its own farm group. Any other kind adds no
                            // restriction.
                            switch (currentUserAttachedMoralThirdKind)
                            {
                                // If the user's third has no CompanyLabor row, the subquery yields
                                // no value. The comparison is then with NULL, and no farm passes
                                // it.
                                case MoralThirdKind.Coop:
                                    // The subquery is compared with "=", so it must return at most
                                    // one company for the user. SQL Server raises an error if it
                                    // returns more, and that error is handled by the SqlException
                                    // catch below.
                                    queryString += " AND PV.FarmGroup.CompanyId = \r\n" +
                                                    "                                (SELECT PV.CompanyLabor.CompanyId\r\n" +
                                                    "                                 FROM PV.CompanyLabor\r\n" +
                                                    "                                 INNER JOIN PV.Third ON PV.Third.Id = PV.CompanyLabor.CompanyLaborId\r\n" +
                                                    "                                 WHERE PV.Third.UserId = @UserId\r\n" +
                                                    "                                 AND PV.CompanyLabor.DomainId = @DomainId \r\n" +
                                                    "                                 AND PV.Third.DomainId = @DomainId ) ";
                                    break;
                                // Farm groups whose CompanyId is NULL never satisfy this IN test.
                                // A Company user therefore sees only farms whose groups are
                                // attached to some company of the domain.
                                case MoralThirdKind.Company:
                                    queryString += " AND PV.FarmGroup.CompanyId IN \r\n" +
                                                    "                                (SELECT PV.Company.CompanyId\r\n" +
                                                    "                                 FROM PV.Company\r\n" +
                                                    "                                 WHERE PV.Company.DomainId = @DomainId) ";
                                    break;
                                // If no FarmLabor row is linked to the user's third, the
                                // comparison is with NULL and no farm is returned.
                                case MoralThirdKind.FarmLabor:
                                    // This also uses "=", so the user's third must map to at most
                                    // one farm-group labor row.
                                    queryString += " AND PV.Farm.FarmGroupId = \r\n" +
                                                    "                                (SELECT PV.FarmLabor.FarmGroupId\r\n" +
                                                    "                                 FROM PV.FarmLabor\r\n" +
                                                    "                                 INNER JOIN PV.Third ON PV.Third.Id = PV.FarmLabor.FarmLaborId\r\n" +
                                                    "                                 WHERE PV.Third.UserId = @UserId\r\n" +
                                                    "                                 AND PV.FarmLabor.DomainId = @DomainId \r\n" +
                                                    "                                 AND PV.Third.DomainId = @DomainId ) ";
                                    break;
                            }
                        }
                        else
                        {
                            // Without full farm-group rights, only farms whose farm group is
                            // linked to the user's third through Third_FarmGroup are kept.
                            queryString += " AND PV.Farm.FarmId IN \r\n" +
                                            "                            (SELECT PV.Farm.FarmId\r\n" +
                                            "                             FROM PV.Farm\r\n" +
                                            "                             INNER JOIN PV.Third_FarmGroup ON PV.Third_FarmGroup.FarmGroupId = PV.Farm.FarmGroupId\r\n" +
                                            "                             INNER JOIN PV.Third ON PV.Third.Id = PV.Third_FarmGroup.ThirdId\r\n" +
                                            "                             WHERE PV.Third.UserId = @UserId\r\n" +
                                            "                             AND PV.Third_FarmGroup.DomainId = @DomainId \r\n" +
                                            "                             AND PV.Third.DomainId = @DomainId) ";
                        }

                        // City ids arrive as strings. They are turned into Guids only when the
                        // parameter is built.
                        if (farmFilter.FarmFilterSettings != null && farmFilter.FarmFilterSettings.CityIds != null && farmFilter.FarmFilterSettings.CityIds.Count > 0)
                        {
                            // The same null and count tests are made again when @CityIds is bound,
                            // so the clause and its parameter appear together.
                            queryString += " AND PV.Third.CityId IN (SELECT Id FROM @CityIds)";
                        }

                        // Each text criterion is matched with LIKE. The value bound to it comes
                        // from CreateContainsStringParameter.
                        if (!String.IsNullOrEmpty(farmFilter.Name))
                        {
                            // Name is matched against the third's name, not the farm group's. The
                            // farm group name has its own criterion below.
                            queryString += " AND PV.Third.Name LIKE @FilterName";
                        }

                        if (!String.IsNullOrEmpty(farmFilter.Code))
                        {
                            // Code is the farm code from PV.Farm, matched against @Code as it is
                            // bound after accent removal.
                            queryString += " AND PV.Farm.Code LIKE @Code";
                        }

                        if (!String.IsNullOrEmpty(farmFilter.FarmGroupName))
                        {
                            // The farm group name is bound as a parameter outside this branch as
                            // well, but only here is it referenced in the text, so only normal
                            // list loads are filtered by it.
                            queryString += " AND PV.FarmGroup.Name LIKE @FarmGroupName";
                        }

                        if (!String.IsNullOrEmpty(farmFilter.PACIdentification))
                        {
                            queryString += " AND PV.Farm.PACIdentification LIKE @PACIdentification";
                        }

                        if (!String.IsNullOrEmpty(farmFilter.NationalIdentification))
                        {
                            // NationalIdentification is read from PV.Third in the WHERE clause.
                            // This filter therefore works even when the FarmThird columns are not
                            // in the SELECT list.
                            queryString += " AND PV.Third.NationalIdentification LIKE @NationalIdentification";
                        }

                        // This count test matches the one used when @SpecificationIds is bound, so
                        // an empty or null list adds neither the clause nor the parameter.
                        if (farmFilter.SpecificationIds != null && farmFilter.SpecificationIds.Count > 0)
                        {
                            // A correlated EXISTS keeps a farm if any of its plots carries one of
                            // the requested specifications. A farm with several matching plots
                            // still appears only once.
                            queryString += " AND EXISTS (\r\n" +
                            "    SELECT 1\r\n" +
                            "	FROM PV.Plot P\r\n" +
                            "	INNER JOIN PV.Specification_Plot SP ON P.Id = SP.PlotId AND P.DomainId = SP.DomainId\r\n" +
                            "	WHERE P.DomainId = @DomainId AND P.FarmId = PV.Farm.FarmId AND SP.SpecificationId IN (SELECT Id FROM @SpecificationIds)\r\n" +
                            ")";
                        }
                    }
                    else if ((farmFilter.SyncFilter != null && farmFilter.SyncFilter.FarmGroupIds != null && farmFilter.SyncFilter.FarmGroupIds.Count > 0) || (farmFilter.MergeLevel == MergeLevel.FarmGroup && !EnumerableHelper.IsNullOrEmpty(farmFilter.DefaultFilterSettings.FarmGroupIds)))
                    {
                        // This branch serves AgroSmartPower loads and loads merged at farm-group
                        // level. They skip all rights, company and text criteria and are limited
                        // only to the given farm groups and the domain.
                        queryString += " AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
                    }
                    else if (syncAction != SyncAction.Synchronize)
                    {
                        // This is reached when such a load has no farm groups and no
                        // synchronization is running. Nothing is queried, and none of the later
                        // loads, such as aspects, benefits or cuaderno info, run.
                        returnValue = new FarmCollection();
                        returnValue.SaveLastEntityId(item => { return item.Id; }, intNumberQueryAccepted);
                        // Returning from inside the try and the using block still disposes conn.
                        return returnValue;
                    }

                    // This is the same test as the one that declared @FarmsWithPlotInHarvestYear.
                    // NotContains keeps farms with no plot in the harvest year, and Contains keeps
                    // farms with at least one.
                    if (farmFilter.ContainsKind != ContainsOperatorKind.None && !farmFilter.HarvestYearId.IsNullOrEmpty())
                    {
                        // Example: with ContainsKind set to NotContains, the appended text reads
                        // AND PV.Farm.FarmId NOT IN (SELECT Id from @FarmsWithPlotInHarvestYear).
                        // With Contains, the NOT is left out.
                        queryString += " AND PV.Farm.FarmId ";
                        if (farmFilter.ContainsKind == ContainsOperatorKind.NotContains)
                            queryString += "NOT ";
                        queryString += "IN (SELECT Id from @FarmsWithPlotInHarvestYear)";
                    }

                    queryString += ";";

                    // The command is created on conn and disposed at the end of this using block,
                    // after the reader has closed and LoadFarmAspect has run.
                    using (SqlCommand command = conn.CreateSqlCommand(queryString))
                    {
                        // The parameter chain below mirrors the query-text chain. A parameter the
                        // text does not use is harmless to SQL Server, but a referenced parameter
                        // left unbound makes the command fail.
                        command.Parameters.Clear();
                        if (farmFilter.LoadingLevel == LoadingLevel.Instance)
                        {
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@Id", farmFilter.FarmId));
                        }
                        else if (farmFilter.LoadingLevel == LoadingLevel.List)
                        {
                            // Ids is sent as one table-valued parameter rather than as one
                            // parameter per id.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmFilter.Ids));
                        }
                        else if (farmFilter.FilterInfoLevels != BusinessFilter.FilterInfoLevels.AgroSmartPower && farmFilter.MergeLevel != MergeLevel.FarmGroup)
                        {
                            // The null-conditional here gives the same outcome as the explicit
                            // DefaultFilterSettings null test in the text chain: without settings,
                            // @companyIdList is not bound.
                            if (farmFilter.DefaultFilterSettings?.CompanyIds != null && farmFilter.DefaultFilterSettings.CompanyIds.Count > 0)
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@companyIdList", farmFilter.DefaultFilterSettings.CompanyIds));
                            }

                            // The user id is bound on every normal list load, even when no rights
                            // subquery ends up referencing @UserId.
                            command.Parameters.Add(SqlQueryService.CreateCurrentUserIdParameter());

                            if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Syncable && syncSettings != null && !syncSettings.SyncBasketFarmGroupIds.IsNullOrEmpty())
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", syncSettings.SyncBasketFarmGroupIds));
                            }

                            if (farmFilter.FarmFilterSettings != null && farmFilter.FarmFilterSettings.CityIds != null && farmFilter.FarmFilterSettings.CityIds.Count > 0)
                            {
                                // A malformed city id makes the Guid constructor throw a
                                // FormatException. That is not a SqlException, so it escapes the
                                // catch blocks of this method.
                                List<Guid> cityIds = new List<Guid>();
                                // Each string is converted in list order. One malformed entry
                                // stops the whole load before the command runs.
                                foreach (string cityId in farmFilter.FarmFilterSettings.CityIds)
                                {
                                    cityIds.Add(new Guid(cityId));
                                }

                                // The converted list is bound under @CityIds, the name used by the
                                // IN subquery in the text.
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CityIds", cityIds));
                            }

                            if (!String.IsNullOrEmpty(farmFilter.Name))
                            {
                                // Accents are stripped from Name and Code before binding. The
                                // other text criteria are bound as given.
                                command.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterName", new CommonRule().RemoveAccents(farmFilter.Name)));
                            }

                            if (!String.IsNullOrEmpty(farmFilter.Code))
                            {
                                command.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@Code", new CommonRule().RemoveAccents(farmFilter.Code)));
                            }
                        }
                        else if (farmFilter.SyncFilter != null && farmFilter.SyncFilter.FarmGroupIds != null && farmFilter.SyncFilter.FarmGroupIds.Count > 0)
                        {
                            // SyncFilter ids are checked first. When both SyncFilter and
                            // DefaultFilterSettings supply farm groups, the text is the same, but
                            // @FarmGroupIds holds the SyncFilter ones.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmFilter.SyncFilter.FarmGroupIds));
                        }
                        else if (farmFilter.MergeLevel == MergeLevel.FarmGroup && !EnumerableHelper.IsNullOrEmpty(farmFilter.DefaultFilterSettings.FarmGroupIds))
                        {
                            // This is reached only when the SyncFilter has no ids and the merge
                            // level is FarmGroup, which mirrors the second half of the text-chain
                            // condition.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmFilter.DefaultFilterSettings.FarmGroupIds));
                        }
                        else if (syncAction != SyncAction.Synchronize)
                        {
                            returnValue = new FarmCollection();
                            returnValue.SaveLastEntityId(item => { return item.Id; }, intNumberQueryAccepted);
                            return returnValue;
                        }

                        // @HarvestYear is bound whenever a harvest year is set, even if
                        // ContainsKind is None and the text never uses it.
                        if (!farmFilter.HarvestYearId.IsNullOrEmpty())
                        {
                            // @HarvestYear feeds only the DECLARE and INSERT block at the top of
                            // the text. The main WHERE tests the table variable, not the year
                            // itself.
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYear", farmFilter.HarvestYearId));
                        }

                        // These criteria, and the specification ids below, are bound outside the
                        // normal-list branch. The matching text is only added inside that branch,
                        // so in the other cases the parameters are simply unused.
                        if (!String.IsNullOrEmpty(farmFilter.FarmGroupName))
                        {
                            command.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FarmGroupName", farmFilter.FarmGroupName));
                        }

                        if (!String.IsNullOrEmpty(farmFilter.PACIdentification))
                        {
                            command.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@PACIdentification", farmFilter.PACIdentification));
                        }

                        if (!String.IsNullOrEmpty(farmFilter.NationalIdentification))
                        {
                            command.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@NationalIdentification", farmFilter.NationalIdentification));
                        }

                        if (farmFilter.SpecificationIds != null && farmFilter.SpecificationIds.Count > 0)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", farmFilter.SpecificationIds));
                        }

                        // @DomainId is bound on every path that reaches this point. The main
                        // WHERE, the harvest-year fill, the rights subqueries and the
                        // specification EXISTS all use it.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // With RespectThreshold, the list-size threshold is read on the open
                        // connection. A violation while reading it returns an empty collection
                        // before the query runs.
                        if (farmFilter != null && farmFilter.RespectThreshold)
                        {
                            // br.HasViolations covers everything merged so far, not only the
                            // threshold result. A violation recorded earlier by the sync settings
                            // or rights lookups also returns an empty collection here.
                            BusinessResult brThreshold = new BusinessResult();
                            // The threshold replaces the 0 set at the start. It is passed to
                            // CompleteQuery, used in the per-row test, and saved with the last
                            // entity id for AgroSmartPower.
                            intNumberQueryAccepted = ThresholdService.GetThresholdValue(ThresholdConcept.SizeForAttachedObjectList, conn, brThreshold);
                            br.Merge(brThreshold);
                            if (br.HasViolations())
                                return new FarmCollection();
                        }

                        // The command is completed with the farm table, its key column, the
                        // threshold and the filter before it runs. This is why the @-markers must
                        // stay in the text.
                        SqlQueryService.CompleteQuery(command, "PV.Farm", "FarmId", intNumberQueryAccepted, farmFilter);

                        // The reader stays open on conn for the whole loop. Every nested per-farm
                        // query therefore opens its own Connect.
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // The collection is created only after ExecuteReader succeeds. A
                            // SqlException from ExecuteReader leaves returnValue null until the
                            // catch returns an empty one.
                            returnValue = new FarmCollection();
                            // Each row either becomes a farm, ends the loop with the
                            // too-many-items warning, or ends it after a SQL error in one of the
                            // per-farm loads.
                            while (reader.Read())
                            {
                                // AgroSmartPower rows are always kept. Other rows are kept without
                                // a threshold, or while the count before adding is within it.
                                // Example: with a threshold of 10, counts 0 to 10 admit 11 rows. A
                                // 12th row then sends the loop to the too-many-items branch.
                                if (farmFilter.FilterInfoLevels != BusinessFilter.FilterInfoLevels.AgroSmartPower && ((farmFilter != null && !farmFilter.RespectThreshold) || returnValue.Count <= intNumberQueryAccepted) || (farmFilter.FilterInfoLevels.HasFlag(BusinessFilter.FilterInfoLevels.AgroSmartPower)))
                                {
                                    // The full type name is needed because, inside this namespace,
                                    // the simple name Farm resolves to the namespace itself.
                                    Lanlavik.PV.Common.Third.Farm.Farm resultItem = new Lanlavik.PV.Common.Third.Farm.Farm();
                                    // Only the Id is read through SyncSqlQueryService. It is the
                                    // one column filled in every mode, including synchronization.
                                    resultItem.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "FarmId");

                                    // During a synchronization only the Id is filled.
                                    // Descriptions, labor, crops and PLVH are skipped, but
                                    // CuadernoInfo is still created.
                                    if (syncAction != SyncAction.Synchronize)
                                    {
                                        // These columns belong to the base SELECT list, so they
                                        // can be read whatever the FarmInfoLevels.
                                        resultItem.Description.FarmCode = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                        resultItem.Description.FarmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                        resultItem.Description.SupportId = SqlQueryService.GetGuidFromDataReader(reader, "SupportId");
                                        resultItem.Description.FarmGroupName = SqlQueryService.GetStringFromDataReader(reader, "FarmGroupName");
                                        resultItem.ThirdDescription.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                        resultItem.Description.CompanyId = SqlQueryService.GetGuidFromDataReader(reader, "CompanyId");
                                        resultItem.Description.FarmGroupCustomerId = SqlQueryService.GetStringFromDataReader(reader, "CustomerId");

                                        // Example: a stored value of 3 is read as the int 3,
                                        // turned into the text "3" and handed to EnumValueOf.
                                        int? juridicalStatusCode = SqlQueryService.GetIntFromDataReader(reader, "JuridicalStatusId");
                                        // A null juridical status maps to JuridicalStatusKinds.N.
                                        // Any other value is converted through its
                                        // invariant-culture text.
                                        resultItem.ThirdDescription.JuridicalStatusId = !juridicalStatusCode.HasValue ? JuridicalStatusKinds.N : EnumHelperPV.EnumValueOf<JuridicalStatusKinds>(juridicalStatusCode.Value.ToString(CultureInfo.InvariantCulture));
                                        resultItem.Description.PACIdentification = SqlQueryService.GetStringFromDataReader(reader, "PACIdentification");
                                        resultItem.Description.NationalRegisterNumber = SqlQueryService.GetStringFromDataReader(reader, "NationalRegisterNumber");
                                        resultItem.Description.ProvincialRegisterNumber = SqlQueryService.GetStringFromDataReader(reader, "ProvincialRegisterNumber");
                                        // PurchaseFarmId and its change date are read as nullable
                                        // values. The date is tagged DateTimeKind.Unspecified, so
                                        // it is marked neither local nor UTC.
                                        resultItem.Description.PurchaseFarmId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PurchaseFarmId");
                                        resultItem.Description.PurchaseFarmIdLastChange = SqlQueryService.GetNullableDateFromDataReader(reader, "PurchaseFarmIdLastChange",DateTimeKind.Unspecified);
                                        // A null client kind maps to OrganismClientKinds.N. The
                                        // column is read twice: once to test for null and once for
                                        // the value.
                                        resultItem.Description.FarmGroupOrganismClientKind = SqlQueryService.GetNullableIntFromDataReader(reader, "OrganismClientKindId").HasValue ? (OrganismClientKinds)SqlQueryService.GetIntFromDataReader(reader, "OrganismClientKindId") : OrganismClientKinds.N;
                                        resultItem.Description.RegionalOfficeKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "RegionalOfficeKindId");
                                        resultItem.Description.OrganicFarmingControlsOrganism = SqlQueryService.GetStringFromDataReader(reader, "OrganicFarmingControlsOrganism");
                                        resultItem.Description.IntegratedProductionControlsOrganism = SqlQueryService.GetStringFromDataReader(reader, "IntegratedProdControlsOrganism");
                                        resultItem.Description.OrganicFarmingControlsThird = SqlQueryService.GetStringFromDataReader(reader, "OrganicFarmingControlsThird");
                                        resultItem.Description.IntegratedProductionControlsThird = SqlQueryService.GetStringFromDataReader(reader, "IntegratedProdControlsThird");
                                        resultItem.Description.IrrigationClassKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "IrrigationClassKindId");
                                        resultItem.Description.IrrigationControlsOrganism = SqlQueryService.GetStringFromDataReader(reader, "IrrigationControlsOrganism");
                                        resultItem.Description.IrrigationCertificateNumber = SqlQueryService.GetStringFromDataReader(reader, "IrrigationCertificateNumber");
                                        // IsBioProduction, like IsOADPaperOption below, is read as
                                        // a small integer rather than a boolean.
                                        resultItem.Description.IsBioProduction = SqlQueryService.GetSmallIntFromDataReader(reader, "IsBioProduction");
                                        resultItem.Description.EnvironmentalCertificationId = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "EnvironmentalCertificationId");

                                        // The postal address is created even without FarmThird, so
                                        // it is never null, though it is left empty in that case.
                                        resultItem.ThirdDescription.PostalAddress = new PostalAddress();

                                        resultItem.Description.IsOADPaperOption = SqlQueryService.GetSmallIntFromDataReader(reader, "IsOADPaperOption");

                                        // Description.Aspect is always created here, even when
                                        // FarmAspectId holds an empty Guid. The third's aspect
                                        // below is set only for a non-empty id.
                                        resultItem.Description.Aspect = new Aspect();
                                        resultItem.Description.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "FarmAspectId");

                                        // This test must match the one that added the FarmThird
                                        // columns, because these column names exist in the result
                                        // only when that block ran.
                                        if (farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.FarmThird))
                                        {
                                            resultItem.ThirdDescription.NationalIdentification = SqlQueryService.GetStringFromDataReader(reader, "NationalIdentification");
                                            resultItem.ThirdDescription.Telephone = SqlQueryService.GetStringFromDataReader(reader, "Telephone");
                                            resultItem.ThirdDescription.MobilePhone = SqlQueryService.GetStringFromDataReader(reader, "MobilePhone");
                                            resultItem.ThirdDescription.Fax = SqlQueryService.GetStringFromDataReader(reader, "Fax");
                                            resultItem.ThirdDescription.Email = SqlQueryService.GetStringFromDataReader(reader, "EmailAddress");
                                            resultItem.ThirdDescription.UrlAddress = SqlQueryService.GetStringFromDataReader(reader, "UrlAddress");
                                            resultItem.ThirdDescription.Comment = SqlQueryService.GetStringFromDataReader(reader, "Comment");
                                            resultItem.ThirdDescription.ImageId = SqlQueryService.GetNullableGuidFromDataReader(reader, "ImageId");

                                            // The address columns fill the PostalAddress created
                                            // above instead of a new instance.
                                            resultItem.ThirdDescription.PostalAddress.Address = SqlQueryService.GetStringFromDataReader(reader, "Address");
                                            resultItem.ThirdDescription.PostalAddress.AddressComplement = SqlQueryService.GetStringFromDataReader(reader, "AddressComplement");
                                            resultItem.ThirdDescription.PostalAddress.Region = SqlQueryService.GetStringFromDataReader(reader, "Region");
                                            resultItem.ThirdDescription.PostalAddress.RegionCode = SqlQueryService.GetStringFromDataReader(reader, "RegionLevel2Code");
                                            resultItem.ThirdDescription.PostalAddress.CountryCodeISO = SqlQueryService.GetStringFromDataReader(reader, "CountryCode");
                                            resultItem.ThirdDescription.PostalAddress.City = SqlQueryService.GetStringFromDataReader(reader, "City");
                                            resultItem.ThirdDescription.PostalAddress.CityCode = SqlQueryService.GetStringFromDataReader(reader, "CityCode");

                                            // ToString on a null Guid? gives an empty string, so a
                                            // missing city id becomes "" rather than null. The
                                            // same holds for the other city ids below.
                                            resultItem.ThirdDescription.PostalAddress.CityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "CityId").ToString();

                                            resultItem.ThirdDescription.PostalAddress.PostalCodeCityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PostalCodeCityId").ToString();

                                            resultItem.ThirdDescription.PostalAddress.PostalCode = SqlQueryService.GetStringFromDataReader(reader, "PostalCode");

                                            resultItem.ThirdDescription.PostalAddress.PostOfficeNumber = SqlQueryService.GetStringFromDataReader(reader, "PostOfficeNumber");
                                            resultItem.ThirdDescription.PostalAddress.PostOfficePostalCode = SqlQueryService.GetStringFromDataReader(reader, "PostOfficePostalCode");

                                            resultItem.ThirdDescription.PostalAddress.PostOfficeCity = SqlQueryService.GetStringFromDataReader(reader, "PostOfficeCity");

                                            resultItem.ThirdDescription.PostalAddress.PostOfficeCityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PostOfficeCityId").ToString();

                                            resultItem.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PostOfficePostalCodeCityId").ToString();

                                            resultItem.ThirdDescription.PostalAddress.PostOfficeCedex = SqlQueryService.GetStringFromDataReader(reader, "PostOfficeCedex");

                                            //Thirdkind
                                            resultItem.ThirdDescription.ThirdKind = LoadThirdKinds(resultItem.Id, br,null);

                                            // An empty aspect Guid leaves ThirdDescription.Aspect
                                            // as it was, instead of setting an aspect with an
                                            // empty id.
                                            Guid aspectId = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                                            if (!aspectId.IsNullOrEmpty())
                                            {
                                                resultItem.ThirdDescription.Aspect = new Aspect
                                                {
                                                    Id = aspectId
                                                };
                                            }
                                        }

                                        // Labor loading sits inside the non-synchronizing branch,
                                        // so a synchronization never fills FarmerIds.
                                        if (farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.Labor))
                                        {
                                            // The list is created only if the Farm came without
                                            // one. Otherwise the ids are appended to the list it
                                            // already has.
                                            if (resultItem.FarmerIds == null)
                                                resultItem.FarmerIds = new List<Farmer>();

                                            // A second connection is needed because the main
                                            // reader still occupies conn. A connection without
                                            // multiple active result sets allows only one open
                                            // reader at a time.
                                            using (Connect connFarmLabor = new Connect())
                                            {
                                                // This Open is inside the using but outside the
                                                // inner try. A SqlException while opening skips the
                                                // labor handler and reaches the outer catch, which
                                                // returns an empty collection.
                                                connFarmLabor.Open();
                                                try
                                                {
                                                    // Domain and farm are fixed by the WHERE, so the
                                                    // ORDER BY effectively sorts by labor id, and
                                                    // FarmerIds are appended in ascending labor-id
                                                    // order.
                                                    string stringQueryLaborerIds = " SELECT PV.Farm_FarmLabor.FarmLaborId as FarmLaborId\r\n" +
                                                                                    "                              FROM PV.Farm_FarmLabor\r\n" +
                                                                                    "                              WHERE PV.Farm_FarmLabor.FarmId = @FarmId\r\n" +
                                                                                    "                              AND PV.Farm_FarmLabor.DomainId = @DomainId\r\n" +
                                                                                    "                              ORDER BY " +
                                                                                    "  PV.Farm_FarmLabor.DomainId ASC, PV.Farm_FarmLabor.FarmId ASC, " +
                                                                                    " PV.Farm_FarmLabor.FarmLaborId ASC;";
                                                    SqlCommand commandLaborerIds = connFarmLabor.CreateSqlCommand(stringQueryLaborerIds);
                                                    commandLaborerIds.Parameters.Clear();
                                                    // Parameters are cleared and bound fresh for each
                                                    // farm, with @FarmId taken from the id just read
                                                    // from the main reader.
                                                    commandLaborerIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                                    commandLaborerIds.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", resultItem.Id));
                                                    using (SqlDataReader laborerIdsReader = commandLaborerIds.ExecuteReader())
                                                    {
                                                        // Each row adds a Farmer that carries only its Id.
                                                        // No other farmer data is loaded here.
                                                        while (laborerIdsReader.Read())
                                                        {
                                                            Farmer farmer = new Farmer();
                                                            farmer.Id = SqlQueryService.GetGuidFromDataReader(laborerIdsReader, "FarmLaborId");
                                                            resultItem.FarmerIds.Add(farmer);
                                                        }
                                                    }
                                                }
                                                catch (SqlException exception)
                                                {
                                                    // All three per-farm loads use the FarmLabor
                                                    // exception handler. The main query uses the Farm
                                                    // handler instead.
                                                    SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandlerFarmLabor = new SqlDataExceptionHandlerFarmLabor();
                                                    sqlDataExceptionHandlerFarmLabor.Analyze(exception, br);
                                                    // This break leaves the outer reader loop, not just
                                                    // the labor load. The current farm is not added,
                                                    // farms already read are kept, and later rows are
                                                    // not read.
                                                    break;
                                                }
                                            }
                                        }
                                        else if (farmFilter.FilterInfoLevels.HasFlag(BusinessFilter.FilterInfoLevels.AgroSmartPower))
                                        {
                                            // This runs only when the Labor flag is absent and
                                            // AgroSmartPower is set. It replaces FarmerIds with a
                                            // fresh list filled from GetFarmFarmerIds, which
                                            // receives only the farm id.
                                            resultItem.FarmerIds = new List<Farmer>();
                                            foreach (Guid farmerId in GetFarmFarmerIds(resultItem.Id))
                                            {
                                                Farmer farmer = new Farmer();
                                                farmer.Id = farmerId;
                                                resultItem.FarmerIds.Add(farmer);
                                            }
                                        }

                                        // Each per-farm load opens its own connection for every
                                        // farm. Example: 50 farms with Labor, Crop and PLVH set
                                        // open 150 extra connections, one per farm and per load.
                                        if (farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.Crop))
                                        {
                                            // FarmPERs is set before the query, so a farm with no
                                            // crop rows ends up with an empty collection rather
                                            // than null.
                                            resultItem.FarmPERs = new FarmPERCollection();
                                            using (Connect connFarmLabor = new Connect())
                                            {
                                                connFarmLabor.Open();
                                                try
                                                {
                                                    // Crop records are returned in harvest-year order.
                                                    // The join to HarvestYear exists for that ordering
                                                    // and also drops records whose year is missing from
                                                    // the domain.
                                                    string stringQueryLaborerIds =
                                                                                 " SELECT    P.[Id]\r\n" +
                                                                                  "                                                                                  ,P.[FarmId]\r\n" +
                                                                                  "                                                                                  ,P.[DomainId]\r\n" +
                                                                                  "                                                                                  ,P.[HarvestYearId]\r\n" +
                                                                                  "                                                                                  ,P.[AdvisorId]\r\n" +
                                                                                  "                                                                                  ,P.[Elevation]\r\n" +
                                                                                  "                                                                                  ,P.[HasSpecialCrop]\r\n" +
                                                                                  "                                                                                  ,P.[HasLinearCorrection]\r\n" +
                                                                                  "                                                                                  ,P.[HasIEBalance]\r\n" +
                                                                                  "                                                                                  ,P.[HasFertiplot]\r\n" +
                                                                                  "                                                                                  ,P.[HasDigestate]\r\n" +
                                                                                  "                                                                                  ,P.[SolidProductNMethanisation]\r\n" +
                                                                                  "                                                                                  ,P.[SolidProductPMethanisation]\r\n" +
                                                                                  "                                                                                  ,P.[LiquidProductNMethanisation]\r\n" +
                                                                                  "                                                                                  ,P.[LiquidProductPMethanisation]\r\n" +
                                                                                  "                                                                                  ,P.[ConservationLoss]\r\n" +
                                                                                  "                                                                                  ,P.[DryMatterBalanceMarginError]\r\n" +
                                                                                  "                                                                                  ,P.[VegetablesFamilyNumber]\r\n" +
                                                                                  "                                                                                  ,P.[VegetablesWasteMethanisation]\r\n" +
                                                                                  "                                                                                  FROM [PV].[FarmPER] AS P\r\n" +
                                                                                  "                                                                                  INNER JOIN [PV].[HarvestYear] AS H ON P.[HarvestYearId]=H.[Id] AND P.[DomainId] = H.[DomainId]\r\n" +
                                                                                  "                                                                                  WHERE P.[DomainId] = @DomainId                                                                                 \r\n" +
                                                                                  "                                                                                  AND P.[FarmId] = @FarmId\r\n" +
                                                                                  "                                                                                  ORDER BY H.YearId ASC";
                                                    SqlCommand commandLaborerIds = connFarmLabor.CreateSqlCommand(stringQueryLaborerIds);
                                                    commandLaborerIds.Parameters.Clear();
                                                    commandLaborerIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                                    commandLaborerIds.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", resultItem.Id));
                                                    using (SqlDataReader laborerIdsReader = commandLaborerIds.ExecuteReader())
                                                    {
                                                        while (laborerIdsReader.Read())
                                                        {
                                                            // Each row becomes a FarmPER with every selected
                                                            // column copied. Flags are read as small integers,
                                                            // and the methanisation and balance figures as
                                                            // nullable decimals.
                                                            FarmPER item = new FarmPER();
                                                            item.Id = SqlQueryService.GetGuidFromDataReader(laborerIdsReader, "Id");
                                                            item.FarmId = SqlQueryService.GetGuidFromDataReader(laborerIdsReader, "FarmId");
                                                            item.DomainId = SqlQueryService.GetIntFromDataReader(laborerIdsReader, "DomainId");
                                                            item.HarvestYearId = SqlQueryService.GetGuidFromDataReader(laborerIdsReader, "HarvestYearId");
                                                            item.AdvisorId = SqlQueryService.GetNullableGuidFromDataReader(laborerIdsReader, "AdvisorId");
                                                            item.Elevation = SqlQueryService.GetNullableIntFromDataReader(laborerIdsReader, "Elevation");
                                                            item.HasSpecialCrop = SqlQueryService.GetSmallIntFromDataReader(laborerIdsReader, "HasSpecialCrop");
                                                            item.HasLinearCorrection = SqlQueryService.GetSmallIntFromDataReader(laborerIdsReader, "HasLinearCorrection");
                                                            item.HasIEBalance = SqlQueryService.GetSmallIntFromDataReader(laborerIdsReader, "HasIEBalance");
                                                            item.HasFertiplot = SqlQueryService.GetSmallIntFromDataReader(laborerIdsReader, "HasFertiplot");
                                                            item.HasDigestate = SqlQueryService.GetSmallIntFromDataReader(laborerIdsReader, "HasDigestate");
                                                            item.SolidProductNMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(laborerIdsReader, "SolidProductNMethanisation");
                                                            item.SolidProductPMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(laborerIdsReader, "SolidProductPMethanisation");
                                                            item.LiquidProductNMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(laborerIdsReader, "LiquidProductNMethanisation");
                                                            item.LiquidProductPMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(laborerIdsReader, "LiquidProductPMethanisation");
                                                            item.ConservationLoss = SqlQueryService.GetNullableDecimalFromDataReader(laborerIdsReader, "ConservationLoss");
                                                            item.DryMatterBalanceMarginError = SqlQueryService.GetNullableDecimalFromDataReader(laborerIdsReader, "DryMatterBalanceMarginError");
                                                            item.VegetablesFamilyNumber = SqlQueryService.GetNullableIntFromDataReader(laborerIdsReader, "VegetablesFamilyNumber");
                                                            item.VegetablesWasteMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(laborerIdsReader, "VegetablesWasteMethanisation");
                                                            resultItem.FarmPERs.Add(item);
                                                        }
                                                    }
                                                }
                                                catch (SqlException exception)
                                                {
                                                    SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandlerFarmLabor = new SqlDataExceptionHandlerFarmLabor();
                                                    sqlDataExceptionHandlerFarmLabor.Analyze(exception, br);
                                                    // As with labor, a SQL error here stops the whole
                                                    // farm loop, and the current farm is not added.
                                                    break;
                                                }
                                            }
                                        }

                                        // Like the labor and crop loads, this runs only outside
                                        // synchronization and is keyed on the current farm's Id
                                        // and the domain.
                                        if (farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.PLVH))
                                        {
                                            resultItem.FarmPLVH = new FarmPLVH();
                                            using (Connect connFarmLabor = new Connect())
                                            {
                                                connFarmLabor.Open();
                                                try
                                                {
                                                    string stringQueryLaborerIds =
                                                                                 " SELECT    P.[FarmId]\r\n" +
                                                                                  "                                                                                  ,P.[CommunityId]\r\n" +
                                                                                  "                                                                                  ,P.[RegionKindId]\r\n" +
                                                                                  "                                                                                  ,P.[FarmModeId]\r\n" +
                                                                                  "                                                                                  ,P.[Comment]\r\n" +
                                                                                  "                                                                                  FROM [PV].[FarmPLVH] AS P\r\n" +
                                                                                  "                                                                                  WHERE P.[DomainId] = @DomainId                                                                                 \r\n" +
                                                                                  "                                                                                  AND P.[FarmId] = @FarmId";
                                                    SqlCommand commandLaborerIds = connFarmLabor.CreateSqlCommand(stringQueryLaborerIds);
                                                    commandLaborerIds.Parameters.Clear();
                                                    commandLaborerIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                                    commandLaborerIds.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", resultItem.Id));
                                                    using (SqlDataReader laborerIdsReader = commandLaborerIds.ExecuteReader())
                                                    {
                                                        // Only the first PLVH row is read. With no row,
                                                        // FarmPLVH remains the empty instance created above,
                                                        // not null.
                                                        if (laborerIdsReader.Read())
                                                        {
                                                            // The new FarmPLVH replaces the empty one. FarmId is
                                                            // selected but is not copied into it.
                                                            resultItem.FarmPLVH = new FarmPLVH
                                                            {
                                                                CommunityId = SqlQueryService.GetNullableIntFromDataReader(laborerIdsReader, "CommunityId"),
                                                                FarmModeId = SqlQueryService.GetNullableIntFromDataReader(laborerIdsReader, "FarmModeId"),
                                                                RegionKindId = SqlQueryService.GetNullableIntFromDataReader(laborerIdsReader, "RegionKindId"),
                                                                Comment = SqlQueryService.GetStringFromDataReader(laborerIdsReader, "Comment")
                                                            };
                                                        }
                                                    }
                                                }
                                                catch (SqlException exception)
                                                {
                                                    SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandlerFarmLabor = new SqlDataExceptionHandlerFarmLabor();
                                                    sqlDataExceptionHandlerFarmLabor.Analyze(exception, br);
                                                    // As with labor and crops, this break ends the whole
                                                    // reader loop, and the current farm is not added.
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Every accepted farm gets an empty CuadernoInfo with an empty
                                    // measure list, which LoadCuadernoInfo can then fill.
                                    resultItem.CuadernoInfo = new CuadernoInfo();
                                    resultItem.CuadernoInfo.PreventiveMeasureInfo = new List<PreventiveMeasureInfo>();
                                    // A farm is added only after all its optional loads have
                                    // succeeded. A per-farm SQL error breaks out before this line.
                                    returnValue.Add(resultItem);
                                }
                                else if (farmFilter.FilterInfoLevels != BusinessFilter.FilterInfoLevels.AgroSmartPower)
                                {
                                    // Exceeding the threshold discards the whole result. It
                                    // returns null with a warning rather than a truncated list, so
                                    // the steps after this must cope with a null collection.
                                    returnValue = null;
                                    // The warning is added at the JustWarn level. The benefit,
                                    // characteristics and specification steps also test
                                    // returnValue itself, so they skip the null result whatever
                                    // HasViolations reports.
                                    br.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.JustWarn);
                                    // After this break, LoadFarmAspect, LoadCuadernoInfo and
                                    // LoadFarmOads are still called and receive the null
                                    // collection.
                                    break;
                                }
                            }

                            // The test is equality, not HasFlag. A FilterInfoLevels that combines
                            // AgroSmartPower with other flags keeps every row through the HasFlag
                            // part of the row test, yet saves no last entity id here.
                            if (farmFilter.FilterInfoLevels == BusinessFilter.FilterInfoLevels.AgroSmartPower)
                            {
                                // For AgroSmartPower the last entity id is saved with the
                                // threshold, so the caller can continue from there.
                                returnValue.SaveLastEntityId(item => { return item.Id; }, intNumberQueryAccepted);
                            }
                        }

                        //Load Aspect
                        LoadFarmAspect(farmFilter, br, returnValue, conn, null);
                    }

                    // Sync-basket counts are loaded only when no violation is recorded and the
                    // function-rights check passes for that function code.
                    if (!br.HasViolations() && farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.Benefit))
                    {
                        // The function list is fetched on its own call with a null connection, and
                        // its problems go into br.
                        var functions = ComputeRightDalService.GetFunctions(null, br, false);
                        // When the right for this code is not granted, the basket counts are
                        // skipped without anything being added to br.
                        if (FunctionManagerServerHelper.IsRightTypeCreation(functions, "154"))
                        {
                            // LoadSyncBasketCount works on the same open conn and returns its own
                            // BusinessResult, which is merged into br.
                            br.Merge(LoadSyncBasketCount(returnValue, conn));
                        }
                    }

                    if (!br.HasViolations() && farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.FarmBenefit) && returnValue.IsNotNullOrEmpty())
                    {
                        foreach (Lanlavik.PV.Common.Third.Farm.Farm farm in returnValue)
                        {
                            // Benefits are loaded one farm at a time, each into its own
                            // BusinessResult. The result is merged after each farm, and the loop
                            // stops at the first violation. Farms after that point keep their
                            // default FarmBenefits.
                            BusinessResult<List<FarmBenefit>> farmBenefitBr = FarmBenefitDalService.LoadFarmBenefits(
                                new FarmBenefitFilter
                                {
                                    FilterInfoLevels = farmFilter.FilterInfoLevels,
                                    Ids = new HashSet<Guid>
                                    {
                                        farm.Id
                                    }
                                },
                                conn,
                                new BusinessResult()
                            );
                            // Value is wrapped in a new FarmBenefitCollection before the result is
                            // merged. The benefits are therefore set even on the farm whose load
                            // then stops the loop.
                            farm.FarmBenefits = new FarmBenefitCollection(farmBenefitBr.Value);
                            br.Merge(farmBenefitBr);

                            if (br.HasViolations())
                            {
                                break;
                            }
                        }
                    }

                    if (!br.HasViolations() && farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.FarmCharacteristics) && returnValue.IsNotNullOrEmpty())
                    {
                        // Characteristics require a non-null, non-empty result, because the
                        // threshold branch may have set returnValue to null.
                        LoadFarmCharacteristics(returnValue, conn, br);
                    }

                    //Load cuaderno infos
                    LoadCuadernoInfo(farmFilter, br, returnValue, conn);

                    // The bitwise test here is equivalent to HasFlag. This step needs only a
                    // non-null result, so an empty collection is still passed to
                    // LoadSpecifications.
                    if (!br.HasViolations() && (farmFilter.FarmInfoLevels & FarmInfoLevels.Specification) != 0 && returnValue != null)
                    {
                        // LoadSpecifications runs on conn and records its problems in br. It is
                        // reached for an empty collection too.
                        LoadSpecifications(returnValue, conn, br);
                    }

                    // Like LoadCuadernoInfo, this call has no guard here on br or returnValue. It
                    // runs even after a violation or the threshold warning and receives a null
                    // collection in that case.
                    LoadFarmOads(farmFilter, br, returnValue, conn);
                }
                catch (SqlException exception)
                {
                    // A SQL error anywhere in the main load is recorded in br, and an empty
                    // collection is returned instead of the partial result.
                    SqlDataExceptionHandlerFarm sqlDataExceptionHandlerFarm = new SqlDataExceptionHandlerFarm();
                    // The Farm handler records the exception in br. Other exception types, such as
                    // a FormatException from a city id, are not caught here and leave the method.
                    sqlDataExceptionHandlerFarm.Analyze(exception, br);
                    return new FarmCollection();
                }
            }
            // The caller gets a filled or empty collection, or null when the threshold warning was
            // added, and br is what tells these cases apart.
            return returnValue;
        }


        #endregion
    }
}
