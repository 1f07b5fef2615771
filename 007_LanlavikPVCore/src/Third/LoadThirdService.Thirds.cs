/*
 * Builds and runs the lookup query for thirds: one SQL text made of parenthesised SELECTs for farm
 * labor, company labor, and external thirds followed by companies, joined with UNION ALL, each
 * narrowed by loading level, farm groups, companies, third kinds and usage tests. The caller's
 * rights are read once from the function manager and then decide row by row whether a result is
 * kept. Parameters are bound in a second pass that must mirror the conditions used while building
 * the text. Each kept row becomes a LookupThird with a localised category label, and an optional
 * none entry is appended last.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Loading for third services.
    /// </summary>
    public partial class LoadThirdService : ServiceBase, ILoadThirdService
    {
        #region Public methods

        #region LoadThird
        /// <summary>
        /// Loads lookup thirds.
        /// </summary>
        /// <param name="lookupThirdFilter">Filter containing criteria.</param>
        /// <param name="businessResult">Business result.</param>
        /// <returns>List of lookup thirds.</returns>
        public LookupThirdCollection LoadThirds(LookupThirdFilter lookupThirdFilter, out BusinessResult businessResult)
        {
            // Stays empty when no category branch appends anything; then no query runs and the
            // method returns null.
            string selectQueryThirds = string.Empty;
            // Null until the reader opens, so the method returns null either when no category is
            // requested or when a SQL error is caught, and an empty collection when the query runs
            // but finds no row.
            LookupThirdCollection lookupThirdCollection = null;
            LookupThird lookupThird = null;
            // The rights flags and transferTrashRight are always overwritten before they are read,
            // so these initial values have no effect.
            bool rightCustomerException = true;
            bool rightExternalThirdClient = true;
            bool rightExternalThirdProvider = true;
            bool transferTrashRight = true;

            // A new result is created on every call, so violations are only those of this call and
            // the transaction completion test further down sees nothing from earlier work.
            businessResult = new BusinessResult();

            // --- Check parameters
            ParameterHelper.CheckNullParameter(
                lookupThirdFilter, "lookupThirdFilter");
            ParameterHelper.CheckNullParameter(
                lookupThirdFilter.LoadingLevel, "lookupThirdFilter.LoadingLevel");
            ParameterHelper.CheckNullParameter(
                lookupThirdFilter.ThirdCategories, "lookupThirdFilter.ThirdCategories");
            // IdsToLoad must be present for both id levels, because the builder and the binder
            // call Any or Count on it.
            if (lookupThirdFilter.LoadingLevel == LoadingLevel.ById || lookupThirdFilter.LoadingLevel == LoadingLevel.ByIdList)
            {
                ParameterHelper.CheckNullParameter(
                    lookupThirdFilter.IdsToLoad, "lookupThirdFilter.IdsToLoad");
            }
            // A non-null but empty FilterValue passes this check and then adds no name clause, so
            // every row of the other filters is returned.
            if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByNameOrCode)
            {
                ParameterHelper.CheckNullParameter(
                    lookupThirdFilter.FilterValue, "lookupThirdFilter.FilterValue");
            }

            // --- Loading thirds using ThirdCategories as filter    
            // Third
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
            // Read once; its Production value removes the single farm group clause from the farm
            // labor branch both when building and when binding in ByNameOrCode, and the two tests
            // must stay the same.
            CustomerKind solutionCustomerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
            // A missing function counts the same as NoRight, so the flag is false in either case.
            if (functionManager.GetFunction("21") != null &&
                functionManager.GetFunction("21").RightType != RightType.NoRight)
            {
                // This flag decides whether farm labor rows are kept when the loading level is not
                // ByIdList.
                rightCustomerException = true;
            }
            else
            {
                rightCustomerException = false;
            }
            // This flag is used for external-third rows whose company id is empty.
            if (functionManager.GetFunction("23") != null &&
                functionManager.GetFunction("23").RightType != RightType.NoRight)
            {
                rightExternalThirdClient = true;
            }
            else
            {
                rightExternalThirdClient = false;
            }
            // This flag is used for external-third rows that carry a company id.
            if (functionManager.GetFunction("22") != null &&
                functionManager.GetFunction("22").RightType != RightType.NoRight)
            {
                rightExternalThirdProvider = true;
            }
            else
            {
                rightExternalThirdProvider = false;
            }
            // ThirdCategories is tested as a set of bits, so several branches can be requested at
            // once. For example, FarmLabor and ExternalThird together give the farm labor SELECT,
            // then UNION ALL, then the external-third and company SELECTs.
            if ((int)(lookupThirdFilter.ThirdCategories & ThirdCategories.FarmLabor) == (int)ThirdCategories.FarmLabor)
            {
                // Every UNION ALL branch must return the same 14 columns, in the same order, with
                // compatible types. Branches without a value fill the slot with NULL, 0 or
                // NEWEMPTYID(). A column added here must be added to every branch.
                selectQueryThirds = @"(SELECT PV.FarmLabor.FarmLaborId as ThirdId,
                                            PV.Third.FirstName as FirstName, 
                                            PV.Third.Name as Name,
                                            PV.Third.NationalIdentification as NationalIdentification,
                                            PV.Third.MobilePhone as MobilePhone, 
                                            PV.Third.AspectId as AspectId,
                                            (SELECT PV_System.Country.Code FROM PV_System.Country WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId) as CountryCode,
                                            PV.FarmLabor.StartingDate as StartingDate,
                                            PV.FarmLabor.EndingDate as EndingDate,
                                            PV.FarmLabor.FarmGroupId as FarmGroupId,
                                            PV.FarmLabor.IsVisible as IsVisible,
                                            PV.NEWEMPTYID() as CompanyId,
                                            PV.FarmLabor.FarmLaborKindId as FarmLaborKindId,
                                            " + ((int)ThirdCategories.FarmLabor).ToString() + @" as ThirdCategoryId
                                        FROM PV.Third 
                                        INNER JOIN PV.FarmLabor ON (PV.FarmLabor.FarmLaborId = PV.Third.Id)
                                        WHERE PV.Third.DomainId = @DomainId 
                                        AND PV.FarmLabor.DomainId = @DomainId ";
                // TKT 188240 : client mode only need FarmLabor with FarmLaborKinds = farmer
                if (lookupThirdFilter.FarmerMode)
                {
                    // In farmer mode, farm labor is limited to the single farmer kind. Its string
                    // value is bound as @farmLaborKinds below.
                    selectQueryThirds += " AND PV.FarmLabor.FarmLaborKindId = @farmLaborKinds ";
                }
                // Owner & LandLender, filtered on the company
                if (!GuidHelper.IsNullOrEmpty(lookupThirdFilter.CompanyId) && lookupThirdFilter.CompanyIds.IsNullOrEmpty())
                {
                    // This rewrites the caller's filter. From here on, CompanyIds also drives the
                    // CompanyLabor block, the external-third and company filters, and the
                    // @CompanyIds parameter. The rewrite only happens when FarmLabor is requested
                    // and CompanyIds is still empty.
                    lookupThirdFilter.CompanyIds = new List<Guid>()
                    {
                        lookupThirdFilter.CompanyId
                    };
                }
                // Management of loading level
                if (lookupThirdFilter.LoadingLevel == LoadingLevel.AllWithFilter)
                {
                    // The single farm group filter is skipped for Production customers in the
                    // FarmLabor branch only. The external-third and company branches apply it
                    // whatever the customer kind.
                    if (solutionCustomerKind != CustomerKind.Production
                        && lookupThirdFilter.FarmGroupId != Guid.Empty)
                    {
                        selectQueryThirds += " AND PV.FarmLabor.FarmGroupId = @FarmGroupId ";
                    }
                    // Combined with AND, so when both the single FarmGroupId and the list are
                    // given a row must satisfy both.
                    if (lookupThirdFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        selectQueryThirds += " AND PV.FarmLabor.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
                    }
                }
                else if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByIdList || lookupThirdFilter.LoadingLevel == LoadingLevel.ById)
                {
                    // An empty id list adds no restriction, so ById or ByIdList with no ids loads
                    // every row of the category.
                    if (lookupThirdFilter.IdsToLoad.Any())
                    {
                        // Restricts to the requested ids through the @thirdIds table parameter,
                        // bound later under the same test.
                        selectQueryThirds += " AND PV.FarmLabor.FarmLaborId IN (SELECT Id from @thirdIds) ";
                    }
                }
                else if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByNameOrCode)
                {
                    if (!string.IsNullOrEmpty(lookupThirdFilter.FilterValue))
                    {
                        // Name and first name are each matched with the collation from
                        // SqlQueryService. The parameter is built as a starts-with pattern, so
                        // only prefixes match.
                        selectQueryThirds += " AND ((PV.Third.Name LIKE @FilterValue "; //UJ #72243
                        // The collation is placed inside each parenthesised comparison, so it
                        // applies to the LIKE on each column separately.
                        selectQueryThirds += SqlQueryService.GetCollate();
                        selectQueryThirds += ")";
                        selectQueryThirds += " OR (PV.Third.FirstName LIKE @FilterValue ";
                        selectQueryThirds += SqlQueryService.GetCollate();
                        selectQueryThirds += "))";
                    }
                    // Applied whenever the list is non-empty, whatever UsedActionOnly is.
                    if (lookupThirdFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        selectQueryThirds += " AND PV.FarmLabor.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
                    }
                    // Same Production exception as in AllWithFilter. Parameter binding repeats it
                    // so that @FarmGroupId is bound exactly when this clause is present.
                    if (solutionCustomerKind != CustomerKind.Production
                        && lookupThirdFilter.FarmGroupId != Guid.Empty)
                    {
                        selectQueryThirds += " AND PV.FarmLabor.FarmGroupId = @FarmGroupId ";
                    }
                }
                // Usage in activities
                if (lookupThirdFilter.UsedActionOnly)
                {
                    // Keeps only farm labor linked through PV.ActionSupport_Third to an action of
                    // the requested harvest year in the domain.
                    selectQueryThirds += @" AND EXISTS
                                            (
                                            SELECT 1
                                            FROM PV.ActionSupport_Third
                                            WHERE PV.ActionSupport_Third.ThirdId = PV.FarmLabor.FarmLaborId
                                            AND EXISTS
                                                (
                                                SELECT 1
                                                FROM PV.Action
                                                WHERE PV.Action.Id = PV.ActionSupport_Third.ActionId
                                                AND PV.Action.HarvestYearId = @HarvestYearId 
                                                AND PV.Action.DomainId = @DomainId";
                    // Without farm groups, only actions with no farm group count as usage, not
                    // actions of any group.
                    if (lookupThirdFilter.FarmGroupIds.Any())
                    {
                        selectQueryThirds += " AND PV.Action.FarmGroupId IN (SELECT id FROM @FarmGroupIds)";
                    }
                    else
                    {
                        selectQueryThirds += " AND PV.Action.FarmGroupId IS NULL";
                    }
                    // Closes the two EXISTS groups opened above.
                    selectQueryThirds += " ) )";
                }
                // Closes the parenthesised farm labor SELECT, so what follows starts outside it.
                selectQueryThirds += ")";
            }

            // Filter considering CompanyIds
            if ((int)(lookupThirdFilter.ThirdCategories & ThirdCategories.CompanyLabor) == (int)ThirdCategories.CompanyLabor
                && lookupThirdFilter.CompanyIds.IsNotNullOrEmpty())
            {
                // UNION ALL keeps duplicates. A person present in several categories appears once
                // per category.
                if (!string.IsNullOrEmpty(selectQueryThirds))
                {
                    // The separator is added only when an earlier branch exists, so the text never
                    // begins with UNION ALL.
                    selectQueryThirds += " UNION ALL ";
                }

                // Company labor is selected only when CompanyIds is non-empty, whether given by
                // the caller or filled from CompanyId in the farm labor block; with CompanyId set
                // but FarmLabor not requested, it stays empty and this category adds nothing. No
                // loading-level, name, id or usage clause is added, so ById or ByNameOrCode do not
                // narrow these rows.
                selectQueryThirds += @"(SELECT PV.CompanyLabor.CompanyLaborId as ThirdId,
                                            PV.Third.FirstName as FirstName,                                            
                                            PV.Third.Name as Name,
                                            PV.Third.NationalIdentification as NationalIdentification,
                                            NULL as MobilePhone,
                                            PV.Third.AspectId as AspectId,
                                            (SELECT PV_System.Country.Code FROM PV_System.Country WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId ) as CountryCode,
                                            NULL as StartingDate,
                                            NULL as EndingDate,
                                            NULL as FarmGroupId,
                                            PV.CompanyLabor.IsVisible as IsVisible,
                                            PV.CompanyLabor.CompanyId as CompanyId,
                                            0 as FarmLaborKindId,
                                            " + ((int)ThirdCategories.CompanyLabor).ToString() + @" as ThirdCategoryId
                                        FROM PV.CompanyLabor
                                        INNER JOIN PV.Third ON PV.Third.Id = PV.CompanyLabor.CompanyLaborId
                                        WHERE
                                            PV.CompanyLabor.DomainId = @DomainId
                                            AND PV.CompanyLabor.CompanyId IN (SELECT Id FROM @CompanyIds)
                                            AND PV.Third.DomainId = @DomainId) ";
            }

            // ExternalThird
            if ((int)(lookupThirdFilter.ThirdCategories & ThirdCategories.ExternalThird) == (int)ThirdCategories.ExternalThird)
            {
                // Computed once and reused by the three kind clauses of this block.
                string thirdKindIn = "";
                if (lookupThirdFilter.ThirdKinds != ThirdKinds.NoFilter)
                {
                    // Gives the comma-separated list used in the "ThirdKindId IN (...)" clauses
                    // further down. It stays empty when no kind filter applies, and those clauses
                    // are then skipped.
                    thirdKindIn = EnumHelperPV.StringValuesOf(lookupThirdFilter.ThirdKinds, true);
                }

                if (!string.IsNullOrEmpty(selectQueryThirds))
                {
                    selectQueryThirds += " UNION ALL ";
                }

                // This opening parenthesis is closed by the ")" that begins either the
                // FarmExternalThird SELECT or the company SELECT below.
                selectQueryThirds += @"(SELECT PV.ExternalThird.ExternalThirdId as ThirdId,
                                            PV.Third.FirstName as FirstName, 
                                            PV.Third.Name as Name,
                                            PV.Third.NationalIdentification as NationalIdentification,"
                                            // TKT 185740 : quand mobilePhone ramené, gestion apparence dans aniamdesk
                                            + (lookupThirdFilter.LoadMobilePhone ? "PV.Third.MobilePhone" : "NULL")
                                            + @" as MobilePhone,
                                            PV.Third.AspectId as AspectId,
                                            (SELECT PV_System.Country.Code FROM PV_System.Country WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId) as CountryCode,
                                            NULL as StartingDate,
                                            NULL as EndingDate,
                                            PV.ExternalThird.FarmGroupId as FarmGroupId,
                                            PV.ExternalThird.IsVisible as IsVisible,
                                            PV.ExternalThird.CompanyId as CompanyId,
                                            0 as FarmLaborKindId,
                                            " + ((int)ThirdCategories.ExternalThird).ToString() + @" as ThirdCategoryId
                                        FROM PV.ExternalThird
                                        INNER JOIN PV.Third ON PV.Third.Id = PV.ExternalThird.ExternalThirdId ";
                
                // Owner & LandLender without theirs farmgroups, filtered on the company
                selectQueryThirds += @" WHERE PV.ExternalThird.DomainId = @DomainId
                                                AND PV.Third.DomainId = @DomainId ";
                // With no companies, external thirds of every company, and of none, in the domain
                // are candidates.
                if (lookupThirdFilter.CompanyIds.IsNotNullOrEmpty())
                {
                    selectQueryThirds += @"       AND PV.ExternalThird.CompanyId IN (SELECT Id FROM @CompanyIds)";
                }
                
                // Management of loading level
                if (lookupThirdFilter.LoadingLevel == LoadingLevel.AllWithFilter)
                {
                    if (lookupThirdFilter.FarmGroupId != Guid.Empty)
                    {
                        // An external third matches either directly through its farm group or
                        // through the company that owns that farm group.
                        selectQueryThirds += @"   AND (   PV.ExternalThird.FarmGroupId = @FarmGroupId
                                                        OR PV.ExternalThird.CompanyId IN (SELECT PV.FarmGroup.CompanyId
                                                                        FROM PV.FarmGroup
                                                                        WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                        AND PV.FarmGroup.DomainId = @DomainId)
                                                )";
                    }
                    // Both the single farm group clause and this list clause can apply together,
                    // each with its direct-or-owning-company test.
                    if (lookupThirdFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        // Same direct-or-owning-company rule, applied to a set of farm groups.
                        selectQueryThirds += @"   AND (   PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                                        OR PV.ExternalThird.CompanyId IN (SELECT PV.FarmGroup.CompanyId
                                                                        FROM PV.FarmGroup
                                                                        WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                                                                        AND PV.FarmGroup.DomainId = @DomainId)
                                                )";
                    }
                }
                else if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByIdList || lookupThirdFilter.LoadingLevel == LoadingLevel.ById)
                {
                    // As for farm labor, an empty id list adds no restriction.
                    if (lookupThirdFilter.IdsToLoad.Any())
                    {
                        selectQueryThirds += " AND PV.ExternalThird.ExternalThirdId IN (SELECT Id from @thirdIds) ";
                    }
                }
                else if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByNameOrCode)
                {
                    if (!string.IsNullOrEmpty(lookupThirdFilter.FilterValue))
                    {
                        selectQueryThirds += " AND ((PV.Third.Name LIKE @FilterValue "; //UJ #72243
                        selectQueryThirds += SqlQueryService.GetCollate();
                        selectQueryThirds += ")";
                        selectQueryThirds += " OR (PV.Third.FirstName LIKE @FilterValue ";
                        selectQueryThirds += SqlQueryService.GetCollate();
                        selectQueryThirds += "))";
                    }
                    // Unlike the farm labor branch, the single FarmGroupId is not applied to
                    // external thirds in ByNameOrCode; only the list is.
                    if (lookupThirdFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        selectQueryThirds += @"   AND (
                                                    PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                                    OR PV.ExternalThird.CompanyId IN (SELECT PV.FarmGroup.CompanyId
                                                                        FROM PV.FarmGroup
                                                                        WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                                                                        AND PV.FarmGroup.DomainId = @DomainId) 
                                                )";
                    }
                }
                // Usage in activities
                if (lookupThirdFilter.UsedActionOnly)
                {
                    // The usage test here follows the external third's own id through
                    // PV.ActionSupport_Third.
                    selectQueryThirds += @" AND EXISTS
                                            (
                                            SELECT 1
                                            FROM PV.ActionSupport_Third
                                            WHERE PV.ActionSupport_Third.ThirdId = PV.ExternalThird.ExternalThirdId
                                            AND EXISTS
                                                (
                                                SELECT 1
                                                FROM PV.Action
                                                WHERE PV.Action.Id = PV.ActionSupport_Third.ActionId
                                                AND PV.Action.HarvestYearId = @HarvestYearId
                                                AND PV.Action.DomainId = @DomainId";
                    // Same rule as for farm labor: without farm groups, only actions with no farm
                    // group are considered.
                    if (lookupThirdFilter.FarmGroupIds.Count > 0)
                    {
                        selectQueryThirds += " AND PV.Action.FarmGroupId IN (SELECT id FROM @FarmGroupIds)";
                    }
                    else
                    {
                        selectQueryThirds += " AND PV.Action.FarmGroupId IS NULL";
                    }
                    selectQueryThirds += " ) )";
                }
                // Usage in cadastral plots
                if (lookupThirdFilter.UsedInCadastralPlotOnly)
                {
                    // A plot counts when the requested harvest year falls in its window. With
                    // YearId Y of the requested year, start S and end E: S ≤ Y ≤ E matches, S ≤ Y
                    // with no end matches, Y ≤ E with no start matches, and a plot with neither
                    // year id always matches. For example, S = 5, E = NULL and Y = 7 match through
                    // the second test.
                    selectQueryThirds += @" AND EXISTS
    (
    SELECT 1
    FROM PV.CadastralPlot
    LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear ON StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId
    LEFT OUTER JOIN  PV.HarvestYear AS EndingHarvestYear ON EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId
    WHERE PV.CadastralPlot.OwnerId = PV.ExternalThird.ExternalThirdId
    AND PV.CadastralPlot.DomainId = @DomainId
    AND (
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) 
                                            BETWEEN StartingHarvestYear.YearId AND EndingHarvestYear.YearId
                                        OR 
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) >= StartingHarvestYear.YearId 
                                            AND EndingHarvestYear.YearId IS NULL
                                        OR 
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) <= EndingHarvestYear.YearId 
                                            AND StartingHarvestYear.YearId IS NULL
                                        OR (PV.CadastralPlot.StartingHarvestYearId IS NULL 
                                                AND PV.CadastralPlot.EndingHarvestYearId IS NULL)
                                    )";
                    // Without farm ids, only plots with no farm are considered, not plots of every
                    // farm.
                    if (lookupThirdFilter.FarmIds.Count > 0)
                    {
                        selectQueryThirds += " AND PV.CadastralPlot.FarmId IN (SELECT id FROM @FarmIds)";
                    }
                    else
                    {
                        selectQueryThirds += " AND PV.CadastralPlot.FarmId IS NULL";
                    }
                    // Closes the EXISTS group of the cadastral plot test.
                    selectQueryThirds += ")";
                }

                if (lookupThirdFilter.IsUsedSpreadingUnitOnly)
                {
                    // Keeps external thirds that lend land to at least one spreading unit of the
                    // domain.
                    selectQueryThirds += @" 
AND EXISTS
    (
    SELECT 1
    FROM PV.SpreadingUnit
    WHERE PV.SpreadingUnit.LandLenderId = PV.ExternalThird.ExternalThirdId
    AND PV.SpreadingUnit.DomainId = @DomainId ";
                    // Without farm ids, only spreading units with no farm count as usage.
                    if (lookupThirdFilter.FarmIds.Count > 0)
                    {
                        selectQueryThirds += " AND PV.SpreadingUnit.FarmId IN (SELECT id FROM @FarmIds)";
                    }
                    else
                    {
                        selectQueryThirds += " AND PV.SpreadingUnit.FarmId IS NULL";
                    }
                    // Closes the EXISTS group of the spreading unit test.
                    selectQueryThirds += ")";
                }
                // ThirdKinds
                if (lookupThirdFilter.ThirdKinds != ThirdKinds.NoFilter)
                {
                    // thirdKindIn is built from ThirdKinds enum values, not from caller text, and
                    // is concatenated straight into the SQL. It is only computed when ThirdKinds
                    // is not NoFilter, which is the same condition guarding this append.
                    selectQueryThirds = selectQueryThirds + @" AND PV.Third.Id IN (SELECT ThirdId FROM PV.Third_ThirdKind WHERE DomainId = @DomainId AND ThirdKindId IN ( " + thirdKindIn + " ))";
                }

                // External Third Provider TKT 135175
                if (lookupThirdFilter.FarmExternalThird
                    && lookupThirdFilter.CompanyIds.IsNotNullOrEmpty()
                    && !GuidHelper.IsNullOrEmpty(lookupThirdFilter.FarmGroupId))
                {
                    // The leading ")" closes the parenthesised external-third SELECT opened
                    // earlier. A second parenthesised SELECT is then opened and left open. The ")"
                    // that starts the company SELECT closes it, so both paths leave exactly one
                    // group open for the final " ) ".
                    selectQueryThirds += @"
                                    )
                                    UNION ALL
                                    (SELECT PV.ExternalThird.ExternalThirdId as ThirdId,
                                            PV.Third.FirstName as FirstName, 
                                            PV.Third.Name as Name,
                                            PV.Third.NationalIdentification as NationalIdentification,
                                            NULL as MobilePhone,
                                            PV.Third.AspectId as AspectId,
                                            (SELECT PV_System.Country.Code FROM PV_System.Country WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId) as CountryCode,
                                            NULL as StartingDate,
                                            NULL as EndingDate,
                                            PV.ExternalThird.FarmGroupId as FarmGroupId,
                                            PV.ExternalThird.IsVisible as IsVisible,
                                            PV.ExternalThird.CompanyId as CompanyId,
                                            0 as FarmLaborKindId,
                                            " + ((int)ThirdCategories.ExternalThird).ToString() + @" as ThirdCategoryId
                                        FROM PV.ExternalThird
                                        INNER JOIN PV.Third ON PV.Third.Id = PV.ExternalThird.ExternalThirdId ";

                    // Picks external thirds with no company attached directly to the farm group.
                    // The main external-third SELECT cannot return them when CompanyIds is given,
                    // since a NULL CompanyId never satisfies IN (@CompanyIds). No loading-level,
                    // usage or id clause is added here, so ById does not narrow these rows.
                    selectQueryThirds += @" WHERE PV.ExternalThird.DomainId = @DomainId
                                                AND PV.Third.DomainId = @DomainId
                                                AND (PV.ExternalThird.CompanyId IS NULL AND PV.ExternalThird.FarmGroupId = @FarmGroupId)";
                    // The kind filter must be repeated here because this is a separate SELECT and
                    // does not inherit the WHERE clause above.
                    if (lookupThirdFilter.ThirdKinds != ThirdKinds.NoFilter)
                    {
                        selectQueryThirds = selectQueryThirds + @" AND PV.Third.Id IN (SELECT ThirdId FROM PV.Third_ThirdKind WHERE DomainId = @DomainId AND ThirdKindId IN ( " + thirdKindIn + " ))";
                    }
                }
                // Company is the owner or landlender (register within the Client third kind parameter)
                selectQueryThirds += @"
                                    )
                                    UNION ALL
                                    (
                                        SELECT PV.Company.CompanyId as ThirdId,
                                            NULL as FirstName,
                                            PV.Third.Name as Name,
                                            PV.Third.NationalIdentification as NationalIdentification,
                                            NULL as MobilePhone,
                                            PV.Third.AspectId as AspectId,
                                            (SELECT PV_System.Country.Code
                                                FROM PV_System.Country
                                                WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId
                                            ) as CountryCode,
                                            NULL as StartingDate,
                                            NULL as EndingDate,
                                            NULL as FarmGroupId,
                                            CONVERT(smallint, 1) as IsVisible,
                                            PV.NEWEMPTYID() as CompanyId,
                                            0 as FarmLaborKindId,
                                             " + ((int)ThirdCategories.ExternalThird).ToString() + @" as ThirdCategoryId
                                        FROM PV.Company
                                        INNER JOIN PV.Third ON PV.Third.Id = PV.Company.CompanyId ";

                // The company rows belong to the external-third category: they are appended
                // whenever ExternalThird is requested, carry its category id, a NULL first name
                // and IsVisible fixed to 1, and a CompanyId from PV.NEWEMPTYID() that the rights
                // loop reads like any external third's company id.
                selectQueryThirds += @" WHERE PV.Company.DomainId = @DomainId
                                        AND PV.Third.DomainId = @DomainId ";
                // Without companies, every company of the domain is a candidate.
                if (lookupThirdFilter.CompanyIds.IsNotNullOrEmpty())
                {
                    selectQueryThirds += @" AND PV.Company.CompanyId IN (SELECT Id FROM @CompanyIds)";
                }

                // Management of loading level
                if (lookupThirdFilter.LoadingLevel == LoadingLevel.AllWithFilter)
                {
                    // Keeps the company only when it owns the requested farm group.
                    if (lookupThirdFilter.FarmGroupId != Guid.Empty)
                    {
                        selectQueryThirds += @"   AND PV.Company.CompanyId IN (SELECT PV.FarmGroup.CompanyId
                                                                    FROM PV.FarmGroup
                                                                    WHERE PV.FarmGroup.Id = @FarmGroupId
                                                                    AND PV.FarmGroup.DomainId = @DomainId )";
                    }
                    // The farm group list is not applied to the company row when usage in
                    // activities is requested. In that case the farm groups restrict only the
                    // actions checked below.
                    if (lookupThirdFilter.FarmGroupIds != null
                        && lookupThirdFilter.FarmGroupIds.Any()
                        && !lookupThirdFilter.UsedActionOnly)
                    {
                        selectQueryThirds += @"   AND PV.Company.CompanyId IN (SELECT PV.FarmGroup.CompanyId
                                                                    FROM PV.FarmGroup
                                                                    WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                                                                    AND PV.FarmGroup.DomainId = @DomainId )";
                    }
                }
                else if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByIdList || lookupThirdFilter.LoadingLevel == LoadingLevel.ById)
                {
                    // Same id-list rule as the other branches: an empty list adds no restriction.
                    if (lookupThirdFilter.IdsToLoad.Count > 0)
                    {
                        selectQueryThirds += " AND PV.Company.CompanyId IN (SELECT Id from @thirdIds) ";
                    }
                }
                else if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByNameOrCode)
                {
                    if (!string.IsNullOrEmpty(lookupThirdFilter.FilterValue))
                    {
                        // Company rows have a NULL first name, so in practice only the name can
                        // match here.
                        selectQueryThirds += " AND ((PV.Third.Name LIKE @FilterValue "; //UJ #72243
                        selectQueryThirds += SqlQueryService.GetCollate();
                        selectQueryThirds += ")";
                        selectQueryThirds += " OR (PV.Third.FirstName LIKE @FilterValue ";
                        selectQueryThirds += SqlQueryService.GetCollate();
                        selectQueryThirds += "))";
                    }
                    // As in AllWithFilter, usage in activities takes over from the farm group list
                    // for the company row.
                    if (lookupThirdFilter.FarmGroupIds.IsNotNullOrEmpty()
                        && !lookupThirdFilter.UsedActionOnly)
                    {
                        selectQueryThirds += @"   AND PV.Company.CompanyId IN (SELECT PV.FarmGroup.CompanyId
                                                                    FROM PV.FarmGroup
                                                                    WHERE PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                                                                    AND PV.FarmGroup.DomainId = @DomainId )";
                    }
                }
                // ThirdKinds
                if (lookupThirdFilter.ThirdKinds != ThirdKinds.NoFilter)
                {
                    selectQueryThirds = selectQueryThirds + @" AND PV.Third.Id IN (SELECT ThirdId FROM PV.Third_ThirdKind WHERE DomainId = @DomainId AND ThirdKindId IN ( " + thirdKindIn + " ))";
                }
                // Usage in activities
                if (lookupThirdFilter.UsedActionOnly)
                {
                    // Here the usage test follows the company's own id through
                    // PV.ActionSupport_Third.
                    selectQueryThirds += @" AND EXISTS
                                            (
                                            SELECT 1
                                            FROM PV.ActionSupport_Third
                                            WHERE PV.ActionSupport_Third.ThirdId = PV.Company.CompanyId
                                            AND EXISTS
                                                (
                                                SELECT 1
                                                FROM PV.Action
                                                WHERE PV.Action.Id = PV.ActionSupport_Third.ActionId
                                                AND PV.Action.HarvestYearId = @HarvestYearId
                                                AND PV.Action.DomainId = @DomainId";
                    // Same rule again for the company row: without farm groups, only actions with
                    // no farm group count.
                    if (lookupThirdFilter.FarmGroupIds.Any())
                    {
                        selectQueryThirds += " AND PV.Action.FarmGroupId IN (SELECT id FROM @FarmGroupIds)";
                    }
                    else
                    {
                        selectQueryThirds += " AND PV.Action.FarmGroupId IS NULL";
                    }
                    selectQueryThirds += " ) )";
                }

                // Usage in cadastral plots
                if (lookupThirdFilter.UsedInCadastralPlotOnly)
                {
                    // Same harvest-year window as for external thirds, with the plot's owner
                    // matched to the company's third id.
                    selectQueryThirds += @" AND EXISTS
(
SELECT 1
FROM PV.CadastralPlot
LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear ON StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId
LEFT OUTER JOIN  PV.HarvestYear AS EndingHarvestYear ON EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId
WHERE PV.CadastralPlot.OwnerId = PV.Third.Id
AND PV.CadastralPlot.DomainId = @DomainId
AND (
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) 
                                            BETWEEN StartingHarvestYear.YearId AND EndingHarvestYear.YearId
                                        OR 
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) >= StartingHarvestYear.YearId 
                                            AND EndingHarvestYear.YearId IS NULL
                                        OR 
                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) <= EndingHarvestYear.YearId 
                                            AND StartingHarvestYear.YearId IS NULL
                                        OR (PV.CadastralPlot.StartingHarvestYearId IS NULL 
                                                AND PV.CadastralPlot.EndingHarvestYearId IS NULL)
                                    )";
                    if (lookupThirdFilter.FarmIds.Count > 0)
                    {
                        selectQueryThirds += " AND PV.CadastralPlot.FarmId IN (SELECT id FROM @FarmIds)";
                    }
                    else
                    {
                        selectQueryThirds += " AND PV.CadastralPlot.FarmId IS NULL";
                    }
                    selectQueryThirds += ")";
                }

                if (lookupThirdFilter.IsUsedSpreadingUnitOnly)
                {
                    // The land lender is matched against the company's third id.
                    selectQueryThirds += @" 
AND EXISTS
    (
    SELECT 1
    FROM PV.SpreadingUnit
    WHERE PV.SpreadingUnit.LandLenderId = PV.Third.Id
    AND PV.SpreadingUnit.DomainId = @DomainId ";
                    if (lookupThirdFilter.FarmIds.Count > 0)
                    {
                        selectQueryThirds += " AND PV.SpreadingUnit.FarmId IN (SELECT id FROM @FarmIds)";
                    }
                    else
                    {
                        selectQueryThirds += " AND PV.SpreadingUnit.FarmId IS NULL";
                    }
                    selectQueryThirds += ")";
                }

                // end selectThirds for external third
                selectQueryThirds += " ) ";
            }

            // --- Execute only if filter not empty
            if (!string.IsNullOrEmpty(selectQueryThirds))
            {
                // Add the end character for total query
                selectQueryThirds += ";";
                
                // The query runs in its own new transaction scope, separate from any ambient one.
                // If a SqlException is caught below, the method returns before Complete is
                // reached. Disposing the scope then rolls it back.
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    // A single connection and command serve the whole union.
                    using (Connect connect = new Connect())
                    {
                        connect.Open();

                        try
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(selectQueryThirds))
                            {
                                // Common parameters
                                command.Parameters.Clear();
                                // Every branch compares against @DomainId, so it is always bound.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                if (lookupThirdFilter.FarmerMode)
                                {
                                    // Bound in farmer mode as the string value of the farmer kind;
                                    // the farm labor branch compares it with FarmLaborKindId.
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@farmLaborKinds", EnumHelperPV.StringValueOf(FarmLaborKinds.Farmer), false));
                                }

                                // Mirrors every CompanyIds test used while building, including a
                                // list filled from CompanyId by the farm labor block.
                                if (lookupThirdFilter.CompanyIds.IsNotNullOrEmpty())
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", lookupThirdFilter.CompanyIds));
                                }

                                // The loading-level tests here repeat those of the builder: a
                                // clause that names a parameter needs it bound under the same
                                // condition, and a new clause needs a matching binding.
                                if (lookupThirdFilter.LoadingLevel == LoadingLevel.AllWithFilter)
                                {
                                    if (lookupThirdFilter.FarmGroupId != Guid.Empty)
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", lookupThirdFilter.FarmGroupId));
                                    }

                                    // For thirds of kind CompanyLabor, optim FarmGroupIds ignored
                                    if (lookupThirdFilter.FarmGroupIds.IsNotNullOrEmpty()
                                        && !lookupThirdFilter.UsedActionOnly)
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupThirdFilter.FarmGroupIds));
                                    }
                                }
                                else if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByIdList || lookupThirdFilter.LoadingLevel == LoadingLevel.ById)
                                {
                                    if (lookupThirdFilter.IdsToLoad.Any())
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", lookupThirdFilter.IdsToLoad));
                                    }
                                }
                                else if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByNameOrCode)
                                {
                                    if (!string.IsNullOrEmpty(lookupThirdFilter.FilterValue))
                                    {
                                        // The starts-with parameter is built from FilterValue
                                        // here, so the text itself carries no wildcard.
                                        command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupThirdFilter.FilterValue));
                                    }
                                    if (lookupThirdFilter.FarmGroupIds.IsNotNullOrEmpty()
                                        && !lookupThirdFilter.UsedActionOnly)
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupThirdFilter.FarmGroupIds));
                                    }
                                    if (solutionCustomerKind != CustomerKind.Production
                                        && lookupThirdFilter.FarmGroupId != Guid.Empty)
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", lookupThirdFilter.FarmGroupId));
                                    }
                                }
                                // Only the action and cadastral plot tests use @HarvestYearId, so
                                // it is bound when either is requested.
                                if (lookupThirdFilter.UsedActionOnly || lookupThirdFilter.UsedInCadastralPlotOnly)
                                {
                                    if (lookupThirdFilter.UsedActionOnly && lookupThirdFilter.FarmGroupIds.Any())
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("FarmGroupIds", lookupThirdFilter.FarmGroupIds));
                                    }
                                    // Binds FarmIds only when non-empty, matching the builder,
                                    // which falls back to FarmId IS NULL for an empty list.
                                    if (lookupThirdFilter.UsedInCadastralPlotOnly && lookupThirdFilter.FarmIds.Any())
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("FarmIds", lookupThirdFilter.FarmIds));
                                    }
                                    // Needed by the action-usage and cadastral-plot clauses, which
                                    // both compare against the harvest year id.
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", lookupThirdFilter.HarvestYearId));
                                }

                                // The extra FarmExternalThird SELECT always uses @FarmGroupId;
                                // Contains avoids binding it twice. For example, AllWithFilter
                                // with a FarmGroupId already bound it above, while ByNameOrCode
                                // for a Production customer did not, so it is added here.
                                if (lookupThirdFilter.FarmExternalThird
                                    && lookupThirdFilter.CompanyIds.IsNotNullOrEmpty()
                                    && !GuidHelper.IsNullOrEmpty(lookupThirdFilter.FarmGroupId)
                                    && !command.Parameters.Contains("@FarmGroupId"))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", lookupThirdFilter.FarmGroupId));
                                }

                                // The spreading-unit clause references @FarmIds only when FarmIds
                                // is not empty. Otherwise it filters on "FarmId IS NULL" and needs
                                // no table parameter.
                                if (lookupThirdFilter.IsUsedSpreadingUnitOnly && !lookupThirdFilter.FarmIds.IsNullOrEmpty()
                                    && !lookupThirdFilter.UsedInCadastralPlotOnly)
                                {
                                    // Excluding UsedInCadastralPlotOnly keeps FarmIds from being
                                    // bound twice, since the cadastral plot binding above already
                                    // added it for a non-empty list.
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("FarmIds", lookupThirdFilter.FarmIds));
                                }

                                using (SqlDataReader drThirds = command.ExecuteReader())
                                {

                                    // Initialize resulting list
                                    if (lookupThirdCollection is null)
                                    {
                                        // Created before the first row, so a query with no rows
                                        // gives an empty collection rather than null.
                                        lookupThirdCollection = new LookupThirdCollection();
                                    }
                                    while (drThirds.Read())
                                    {
                                        // A new LookupThird per row; it reaches the collection
                                        // only if the rights check below keeps it.
                                        lookupThird = new LookupThird();
                                        lookupThird.Id = SqlQueryService.GetGuidFromDataReader(drThirds, "ThirdId");
                                        // IsVisible is a smallint column in every branch,
                                        // converted to short here.
                                        lookupThird.IsVisible = Convert.ToInt16(SqlQueryService.GetSmallIntFromDataReader(drThirds, "IsVisible"));
                                        lookupThird.Name = SqlQueryService.GetStringFromDataReader(drThirds, "Name");
                                        // Company rows give a NULL first name.
                                        lookupThird.FirstName = SqlQueryService.GetStringFromDataReader(drThirds, "FirstName");
                                        // Only the farm labor branch carries dates; every other
                                        // branch returns NULL here.
                                        lookupThird.StartingDate = SqlQueryService.GetNullableDateFromDataReader(drThirds, "StartingDate", DateTimeKind.Unspecified);
                                        lookupThird.EndingDate = SqlQueryService.GetNullableDateFromDataReader(drThirds, "EndingDate", DateTimeKind.Unspecified);
                                        // The kind id comes back as an int and is turned into its
                                        // string form before parsing to FarmLaborKinds. Branches
                                        // that are not farm labor give 0.
                                        lookupThird.FarmLaborKind = EnumHelperPV.EnumValueOf<FarmLaborKinds>(Convert.ToString(
                                            SqlQueryService.GetIntFromDataReader(drThirds, "FarmLaborKindId"), CultureInfo.CurrentCulture));
                                        // The category comes from the literal each branch writes,
                                        // so company rows read back as external thirds.
                                        lookupThird.ThirdCategory = (ThirdCategories)SqlQueryService.GetIntFromDataReader(drThirds, "ThirdCategoryId");
                                        // Null for company labor and company rows, whose branches
                                        // return NULL for FarmGroupId.
                                        lookupThird.FarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(drThirds, "FarmGroupId");
                                        lookupThird.NationalIdentification = SqlQueryService.GetStringFromDataReader(drThirds, "NationalIdentification");
                                        lookupThird.CountryCodeISO = SqlQueryService.GetStringFromDataReader(drThirds, "CountryCode");
                                        // Aspect is set only when AspectId is present; otherwise
                                        // it keeps its default.
                                        Guid? aspectId = SqlQueryService.GetNullableGuidFromDataReader(drThirds, "AspectId");
                                        if (aspectId.HasValue)
                                        {
                                            lookupThird.Aspect = new Aspect
                                            {
                                                Id = (Guid)aspectId
                                            };
                                        }
                                        // In any other case MobilePhone keeps its default; in
                                        // farmer mode the external-third branch still returns NULL
                                        // unless LoadMobilePhone is set.
                                        if (lookupThirdFilter.FarmerMode
                                            || lookupThirdFilter.LoadMobilePhone)
                                        {
                                            // TKT 185740 : si paramètre demandé
                                            lookupThird.MobilePhone = SqlQueryService.GetStringFromDataReader(drThirds, "MobilePhone");
                                        }
                                        // Third category
                                        Guid _companyId = SqlQueryService.GetGuidFromDataReader(drThirds, "CompanyId");
                                        // We display the ThirdKindControl with the third category Owner only
                                        if (lookupThirdFilter.ThirdKinds == ThirdKinds.Owner)
                                        {
                                            // Only an exact Owner filter gives every row the owner
                                            // label, whatever its category or farm labor kind.
                                            lookupThird.Category = ApplicationResources.Instance.GetStringByLanguage("Core.Third.ThirdKindControl.OwnerThirdKindLabel", Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
                                        }
                                        // TKT 142406 : Si ThirdKindsControl, Id = ExternalThird dont le CompanyId = AgriEditor
                                        else if (lookupThird.ThirdCategory == ThirdCategories.CompanyLabor)
                                        {
                                            lookupThird.Category = ApplicationResources.Instance.GetStringByLanguage("Core.Third.CompanyLabor.InputCompanyLaborForm.CompanyLaborListTitle",
                                                                        Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
                                        }
                                        else
                                        {
                                            // For farmlabors & external thirds we allow filter
                                            switch (SqlQueryService.GetIntFromDataReader(drThirds, "FarmLaborKindId"))
                                            {
                                                // Each FarmLaborKindId value picks its own resource
                                                // key; 0, returned by every branch other than farm
                                                // labor, and any value not listed both give the
                                                // WorkProvider label.
                                                case 0:
                                                    lookupThird.Category = ApplicationResources.Instance.GetStringByLanguage("Core.Third.FarmLabor.InputFarmLaborForm.WorkProvider",
                                                                        Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
                                                    break;
                                                case 1:
                                                    lookupThird.Category = ApplicationResources.Instance.GetStringByLanguage("Core.Third.FarmLabor.InputFarmLaborForm.Farmer", Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
                                                    break;
                                                case 2:
                                                    lookupThird.Category = ApplicationResources.Instance.GetStringByLanguage("Core.Third.FarmLabor.InputFarmLaborForm.Permanent",
                                                                        Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
                                                    break;
                                                case 4:
                                                    lookupThird.Category = ApplicationResources.Instance.GetStringByLanguage("Core.Third.FarmLabor.InputFarmLaborForm.Casual",
                                                                        Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
                                                    break;
                                                case 8:
                                                    lookupThird.Category = ApplicationResources.Instance.GetStringByLanguage("Core.Third.FarmLabor.InputFarmLaborForm.Other",
                                                                        Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
                                                    break;
                                                default:
                                                    lookupThird.Category = ApplicationResources.Instance.GetStringByLanguage("Core.Third.FarmLabor.InputFarmLaborForm.WorkProvider",
                                                                        Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.Language);
                                                    break;
                                            }
                                        }

                                        // On devrait retourner tous les Third si LoadingLevel.ByIdList
                                        if (lookupThirdFilter.LoadingLevel == LoadingLevel.ByIdList)
                                        {
                                            // ByIdList keeps every row whatever the rights; ById
                                            // goes through the switch below. For example, an
                                            // external third with a company id and
                                            // rightExternalThirdProvider false is kept under
                                            // ByIdList but dropped under ById.
                                            transferTrashRight = true;
                                        }
                                        else
                                        {
                                            switch (lookupThird.ThirdCategory)
                                            {
                                                // Farm labor rows are kept only with the right held
                                                // in rightCustomerException.
                                                case ThirdCategories.FarmLabor:
                                                    if (rightCustomerException)
                                                    {
                                                        transferTrashRight = true;
                                                    }
                                                    else
                                                    {
                                                        transferTrashRight = false;
                                                    }
                                                    break;
                                                case ThirdCategories.ExternalThird:
                                                    // For external thirds, an empty company id selects
                                                    // the client right and any other id selects the
                                                    // provider right. For example, a row with CompanyId
                                                    // = Guid.Empty is returned only when
                                                    // rightExternalThirdClient is true.
                                                    if (GuidHelper.IsNullOrEmpty(_companyId))
                                                    {
                                                        if (rightExternalThirdClient)
                                                        {
                                                            transferTrashRight = true;
                                                        }
                                                        else
                                                        {
                                                            transferTrashRight = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (rightExternalThirdProvider)
                                                        {
                                                            transferTrashRight = true;
                                                        }
                                                        else
                                                        {
                                                            transferTrashRight = false;
                                                        }
                                                    }
                                                    break;
                                                // Company labor rows, and any category not listed,
                                                // are always kept.
                                                case ThirdCategories.CompanyLabor:
                                                default:
                                                    transferTrashRight = true;
                                                    break;
                                            }
                                        }

                                        // Rows refused by rights are dropped silently. A caller
                                        // cannot tell a refused entry from one that does not
                                        // exist.
                                        if (transferTrashRight)
                                        {
                                            lookupThirdCollection.Add(lookupThird);
                                        }
                                    }

                                    // Set none value if needed
                                    if (lookupThirdFilter.NeedsNoneLabel)
                                    {
                                        // Added after the query rows and with no rights check; it
                                        // is never added when no category was requested, since the
                                        // query is then skipped.
                                        lookupThirdCollection.Add(new LookupThird()
                                        {
                                            Id = LookupThirdFilter.NoneValueGuidId,
                                            Name = ResourcesString.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NoneLabel")
                                        });
                                    }
                                }
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // The farm labor handler analyses errors from every category of the
                            // union.
                            SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();

                            sqlDataExceptionHandler.Analyze(sqlException, businessResult);

                            // A SQL error is reported through businessResult and gives null, as
                            // opposed to the empty collection returned when the query simply has
                            // no rows.
                            return null;
                        }
                    }

                    // Completion also depends on violations recorded elsewhere in businessResult,
                    // not only on the caught SqlException.
                    if (!businessResult.HasViolations())
                    {
                        // Reached only when no SqlException was caught, since the catch returns
                        // before this point.
                        transactionScope.Complete();
                    }
                }
            }

            // Null when no category was requested, otherwise the kept rows plus any none entry.
            return lookupThirdCollection;
        }
        #endregion
        #endregion
    }
}
