/*
 * Loads location reference data from SQL Server: cities for a lookup, level 1 and level 2 regions,
 * countries, map object ids of countries and regions, and the level 2 region code of given cities.
 * Each instance method opens its own Connect in a using block, builds SQL text piece by piece,
 * declares parameters under conditions that mirror those that built the text, and maps reader rows
 * into a collection or list. Queries scope rows by the current domain (@DomainId), the Lanlavik
 * domain (@LanlavikDomainId) or both. SqlExceptions go to SqlDataExceptionHandlerCityPV, which
 * records them in a BusinessResult; the collection loaders then return null, while the other
 * methods return what they had read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Data;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data.PostalAddress;

namespace Lanlavik.PV.Core.Location
{
    /// <summary>
    /// Implementation pour un chargement de données pour le mécanisme de lookup
    /// </summary>
    public class LoadLocationService : Lanlavik.ServiceModel.ServiceBase, ILoadLocationService
    {
        /// <summary>
        /// Chargement des données d'une lookup Ville
        /// </summary>
        public CityPVCollection LoadCities(CityFilter filter, out BusinessResult businessResult)
        {
            #region Déclarations

            // Stays null until the reader loop starts. The early exits before that point (SQL
            // error, failed domain lookup) return null directly, and the too-many-rows branch sets
            // this back to null, so a non-null result always comes from a completed read.
            CityPVCollection cityCollection = null;
            // The out parameter is assigned first so that the empty-collection return below still
            // hands the caller a fresh result with no violations. Further down it is replaced
            // outright by the result written by GetLanlavikDomain, not merged.
            businessResult = new BusinessResult();
            #endregion

            #region Définition des parametres 

            // The null checks run before any connection is opened. DataKinds and LoadingLevel are
            // checked as well because both decide which pieces of SQL text and which parameters
            // are assembled further down.
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.DataKinds, "filter.DataKinds");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "filter.LoadingLevel");


            // The two collection levels load by id, so IdsToLoad must be present, and an empty
            // list returns an empty collection without touching the database. Every other level is
            // a criteria search, so LocationFilter must be set instead and IdsToLoad is not looked
            // at.
            if (filter.LoadingLevel == LoadingLevel.LoadedInCollection || filter.LoadingLevel == LoadingLevel.InitializedInCollection)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "cityIds");

                if (filter.IdsToLoad.Count == 0)
                {
                    return new CityPVCollection();
                }
            }
            else
                ParameterHelper.CheckNullParameter(filter.LocationFilter, "filter.LocationFilter");
            #endregion
            // The connection stays open for the whole method and is also passed to the threshold
            // lookup. The using block closes it on every path, including the null returns inside
            // the try and the too-many-rows exit.
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                try
                {
                    // A la place de refaire la ressource si non existante,
                    // on regarde si la ressource existe pour les besoins d'affichages dynamiques
                    bool nameResourceExist;
                    // GetResourceStringJoin returns a FROM-clause fragment, spliced in after the
                    // fixed joins below, and reports through the out flag whether a second
                    // resource join is part of it. The aliases LocationRS and LocationRS_fr used
                    // in the SELECT and in the region name filter have to be defined by that
                    // fragment, or the statement fails when it runs.
                    string nameResource = SqlQueryService.GetResourceStringJoin("PV.Location", "LocationRS", out nameResourceExist);

                    #region Requete

                    // Base SELECT. RegionLevel2Code comes from a correlated subquery on the city's
                    // level 2 region, while the joined RegionLevel2 row is what links the city to
                    // its level 1 region, country and location name. The statement is built in
                    // three pieces because the RegionName expression in the middle depends on
                    // nameResourceExist.
                    string query = " SELECT PVCity.Id as CityId,\r\n   " +
                                    "                                    PVCity.Code as Code,\r\n   " +
                                    "                                    PVCity.Name as CName,\r\n   " +
                                    "                                    PVCity.NationalCityId as NationalCityId,\r\n   " +
                                    "                                    PVCity.PostalCode as MainPostalCode,\r\n   " +
                                    "                                    (SELECT PV.RegionLevel2.Code\r\n   " +
                                    "                                        FROM PV.RegionLevel2\r\n   " +
                                    "                                        WHERE PV.RegionLevel2.LocationId = PVCity.RegionLevel2LocationId\r\n   " +
                                    "                                    ) as RegionLevel2Code,";
                    // With the second resource join present, the region text falls back from
                    // LocationRS to LocationRS_fr: ISNULL returns its second argument only when
                    // the first is NULL. Without that join only LocationRS.Text is selected, and
                    // RegionName is NULL whenever no text exists.
                    if (nameResourceExist)
                        query += " ISNULL(LocationRS.Text,LocationRS_fr.Text) ";
                    else
                        query += " LocationRS.Text ";

                    // PVCityLanlavik is a second copy of PV.City that resolves NationalCityId to
                    // the city with that id in the level 1 region's domain, giving
                    // NationalCityCode; being a LEFT join, it keeps cities with no match and
                    // leaves that column NULL. The WHERE clause ends here with only the
                    // @LanlavikDomainId condition, so every filter appended afterwards starts with
                    // AND.
                    query += " AS RegionName,\r\n   " +
                                "                                        PVCity.IsVisible as IsVisible,\r\n   " +
                                "                                        PVCity.DomainId as DomainId,\r\n   " +
                                "                                        PVCity.aspectId as AspectId,\r\n   " +
                                "                                        PVCityLanlavik.Code as NationalCityCode,\r\n   " +
                                "                                        PV_System.Country.Code as CountryCode,\r\n   " +
                                "                                        PVCity.MapObjectId as MapObjectId\r\n   " +
                                "                                    FROM PV.City as PVCity\r\n   " +
                                "                                    LEFT OUTER JOIN PV.RegionLevel2 ON (PV.RegionLevel2.LocationId = PVCity.RegionLevel2LocationId)\r\n" +
                                "	                                INNER JOIN PV_System.RegionLevel1 ON (PV_System.RegionLevel1.LocationId = PV.RegionLevel2.RegionLevel1LocationId)\r\n" +
                                "	                                LEFT OUTER JOIN PV.City as PVCityLanlavik ON (PVCity.NationalCityId = PVCityLanlavik.Id AND PVCityLanlavik.DomainId = PV_System.RegionLevel1.DomainId)\r\n" +
                                "	                                INNER JOIN PV_System.Country ON (PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId AND PV_System.Country.DomainId = PV_System.RegionLevel1.DomainId)\r\n" +
                                "	                                INNER JOIN PV.Location ON (PV.Location.Id = PV.RegionLevel2.LocationId)\r\n" +
                                "                                   " + nameResource + "\r\n   " +
                                "                                    WHERE PV_System.RegionLevel1.DomainId = @LanlavikDomainId  ";

                    // With both Lanlavik and Professional set, cities from either domain are
                    // accepted. With only one set, only that domain is kept. With neither set, no
                    // domain filter is added on PVCity.
                    if ((filter.DataKinds & DataKinds.Lanlavik) == DataKinds.Lanlavik && (filter.DataKinds & DataKinds.Professional) == DataKinds.Professional)
                    {
                        // IN accepts a city whose DomainId equals either parameter; in this case
                        // both @DomainId and @LanlavikDomainId are declared in the parameter
                        // section, because Professional is among the requested kinds.
                        query += " AND PVCity.DomainId IN (@DomainId, @LanlavikDomainId)";
                    }
                    else
                    {
                        if ((filter.DataKinds & DataKinds.Professional) == DataKinds.Professional)
                            query += " AND PVCity.DomainId = @DomainId ";

                        if ((filter.DataKinds & DataKinds.Lanlavik) == DataKinds.Lanlavik)
                            query += " AND PVCity.DomainId = @LanlavikDomainId ";
                    }

                    if (filter.LoadingLevel == LoadingLevel.LoadedInCollection || filter.LoadingLevel == LoadingLevel.InitializedInCollection)
                    {
                        // Id mode: the city ids arrive as a table-valued parameter, so any number
                        // of ids goes through one query without building an IN list in the text.
                        // None of the LocationFilter criteria apply in this mode.
                        query += " AND PVCity.Id IN (SELECT Id FROM @CityIds) ";
                    }
                    else
                    {
                        // Criteria mode: each non-empty field of LocationFilter adds one AND
                        // condition, and empty or null fields add nothing, so an all-empty filter
                        // leaves only the domain conditions and may reach the row threshold. The
                        // LIKE conditions take their collation clause from GetCollate, and each
                        // condition has a matching declaration in the parameter section below.
                        if (!String.IsNullOrEmpty(filter.LocationFilter.CityCode))
                        {
                            query += " AND PVCity.Code LIKE @CityCode " + SqlQueryService.GetCollate();
                        }
                        if (!String.IsNullOrEmpty(filter.LocationFilter.City))
                        {
                            query += " AND PVCity.Name LIKE @CityName " + SqlQueryService.GetCollate();
                        }
                        if (!String.IsNullOrEmpty(filter.LocationFilter.PostalCode))
                        {
                            query += " AND PVCity.PostalCode LIKE @PostalCode " + SqlQueryService.GetCollate();
                        }
                        if (!String.IsNullOrEmpty(filter.LocationFilter.RegionLevel2Code))
                        {
                            query += " AND PV.RegionLevel2.Code = @RegionCode ";
                        }
                        // The country code counts only when IsFilteredByCountry is also true. A
                        // code sent with the flag false is ignored here and, by the same condition
                        // below, no @CountryCode parameter is declared either.
                        if (!String.IsNullOrEmpty(filter.LocationFilter.CountryCodeISO) && filter.IsFilteredByCountry)
                        {
                            query += " AND PV_System.Country.Code = @CountryCode ";
                        }
                        if (!String.IsNullOrEmpty(filter.LocationFilter.RegionLevel1Code))
                        {
                            query += " AND PV_System.RegionLevel1.Code = @RegionLevel1Code ";
                        }
                        // A region text is matched two ways in one parenthesised OR: a LIKE on the
                        // localised region name through @StartRegionName, or an exact match on the
                        // level 2 region code through @RegionName. Both parameters are filled from
                        // the same RegionLevel2 string, so an input of 12 finds the region coded
                        // 12 even when no region name matches it.
                        if (!String.IsNullOrEmpty(filter.LocationFilter.RegionLevel2))
                        {
                            query += " AND ( LocationRS.Text LIKE @StartRegionName " + SqlQueryService.GetCollate();
                            query += " OR PV.RegionLevel2.Code = @RegionName ) ";

                        }
                    }

                    // Each usage flag adds an EXISTS subquery requiring at least one row in the
                    // usage table for this city, the current @DomainId and @HarvestYearId. Flags
                    // combine with AND, so with two flags set a city must qualify under both. The
                    // subquery's opening parenthesis is in this string and its closing one is in
                    // whichever FarmIds branch follows, so both branches must keep the trailing
                    // parenthesis.
                    if (filter.IsUsedInPlotOnly)
                    {
                        query += " AND EXISTS\r\n   " +
                                        "                                        (\r\n  " +
                                        "	                                        SELECT 1\r\n  " +
                                        "	                                        FROM PV.Plot\r\n  " +
                                        "	                                        WHERE PV.Plot.DomainId = @DomainId\r\n   " +
                                        "                                            AND PV.Plot.CityId = PVCity.Id\r\n  " +
                                        "	                                        AND PV.Plot.HarvestYearId = @HarvestYearId\r\n   " +
                                        "                                        ";

                        // FarmIds is read with Any() without a null check, so it must be non-null
                        // whenever this flag is set. With farm ids, only usage rows of those farms
                        // count; with an empty list, only rows whose FarmId is NULL count, not the
                        // rows of every farm.
                        if (filter.FarmIds.Any())
                            query += " AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds))";
                        else
                            query += " AND PV.Plot.FarmId IS NULL)";
                    }

                    // Same shape as the plot filter, against PV.Islet: the city qualifies when an
                    // islet of the current domain and harvest year lies in it, scoped by FarmIds
                    // with the same two branches.
                    if (filter.IsUsedInIsletOnly)
                    {
                        query += " AND EXISTS\r\n   " +
                                        "                                        (\r\n  " +
                                        "	                                        SELECT 1\r\n  " +
                                        "	                                        FROM PV.Islet\r\n  " +
                                        "	                                        WHERE PV.Islet.DomainId = @DomainId\r\n   " +
                                        "                                            AND PV.Islet.CityId = PVCity.Id\r\n  " +
                                        "	                                        AND PV.Islet.HarvestYearId = @HarvestYearId\r\n   " +
                                        "                                        ";

                        if (filter.FarmIds.Any())
                            query += " AND PV.Islet.FarmId IN (SELECT Id FROM @FarmIds))";
                        else
                            query += " AND PV.Islet.FarmId IS NULL)";
                    }

                    if (filter.IsUsedInCadastralPlotOnly)
                    {
                        // Cadastral plots carry a lifetime instead of a single harvest year. Both
                        // bounds are LEFT joined, so a missing start or end gives a NULL YearId,
                        // and each branch looks up the YearId of @HarvestYearId. Example: a plot
                        // from YearId 2018 to 2020 matches 2019 through BETWEEN; one starting at
                        // 2018 with no end matches 2025 through the second branch; one with
                        // neither bound matches any year.
                        query += " AND EXISTS\r\n   " +
                                       "                                        (\r\n  " +
                                       "	                                        SELECT 1\r\n  " +
                                       "	                                        FROM PV.CadastralPlot\r\n" +
                                       "                                            LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear ON StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId\r\n" +
                                       "                                            LEFT OUTER JOIN  PV.HarvestYear AS EndingHarvestYear ON EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId\r\n" +
                                       "	                                        WHERE PV.CadastralPlot.DomainId = @DomainId\r\n   " +
                                       "                                            AND PV.CadastralPlot.CityId = PVCity.Id\r\n" +
                                       "                                            AND (\r\n" +
                                                                                        // Harvest year is in the bounds of the CadastralPlot lifetime
                                       "                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) \r\n" +
                                       "                                            BETWEEN StartingHarvestYear.YearId AND EndingHarvestYear.YearId\r\n" +
                                        "                                        OR \r\n" + 
                                            // Harvest year is positive and CadastralPlot has no end date
                                        "                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) >= StartingHarvestYear.YearId \r\n" +
                                        "                                            AND EndingHarvestYear.YearId IS NULL\r\n" +
                                        "                                        OR \r\n" +
                                            // Harvest Year is negative and CadastralPlot has no start date
                                        "                                        (SELECT YearId FROM PV.HarvestYear WHERE Id = @HarvestYearId) <= EndingHarvestYear.YearId \r\n" +
                                        "                                            AND StartingHarvestYear.YearId IS NULL\r\n" +
                                            // CadastralPlot has no start and end date
                                        "                                        OR (PV.CadastralPlot.StartingHarvestYearId IS NULL \r\n" + 
                                        "                                                AND PV.CadastralPlot.EndingHarvestYearId IS NULL)\r\n"+
                                        "                                    )\r\n" +
                                       "                                        ";
                        
                        // Closes the EXISTS opened above. The FarmIds rule is the same as for
                        // plots and islets: listed farms when there are ids, rows without a farm
                        // otherwise.
                        if (filter.FarmIds.Any())
                            query += " AND PV.CadastralPlot.FarmId IN (SELECT Id FROM @FarmIds))";
                        else
                            query += " AND PV.CadastralPlot.FarmId IS NULL)";
                    }

                    // The farm filter is not tied to a harvest year and ignores FarmIds. A city
                    // qualifies when a farm of the current domain has its PV.Third record, joined
                    // on FarmId and DomainId, located in this city.
                    if (filter.IsUsedInFarmOnly)
                    {
                        query += " AND EXISTS\r\n   " +
                                        "                                        (\r\n  " +
                                        "	                                        SELECT 1\r\n   " +
                                        "                                            FROM PV.Farm\r\n   " +
                                        "                                            INNER JOIN PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)\r\n   " +
                                        "                                            WHERE PV.Farm.DomainId = @DomainId\r\n   " +
                                        "                                            AND PV.Third.CityId = PVCity.Id ";
                        // Unlike FarmIds, CompanyIds is null-checked. When it holds ids, only
                        // farms whose FarmGroup belongs to one of those companies in the same
                        // domain count; when it is null or empty, every farm of the domain counts.
                        if (null != filter.CompanyIds && filter.CompanyIds.Any())
                        {
                            query += @"     AND PV.Farm.FarmGroupId 
                                                IN (
                                                    SELECT PV.FarmGroup.Id
		                                                FROM PV.FarmGroup
		                                                WHERE PV.FarmGroup.CompanyId IN (SELECT Id FROM @CompanyIds)
                                                    AND PV.FarmGroup.DomainId = PV.Farm.DomainId
                                                    )";
                        }
                        // Closes the EXISTS in both cases, since the company block closes only its
                        // own IN list and not the outer subquery.
                        query += "     )";
                    }

                    // FertiPlot follows the same domain, city, harvest year and FarmIds pattern as
                    // PV.Plot, including the closing parenthesis carried by each FarmIds branch.
                    if (filter.IsUsedInFertiPlotOnly)
                    {
                        query += " AND EXISTS\r\n   " +
                                        "                                        (\r\n  " +
                                        "	                                        SELECT 1\r\n  " +
                                        "	                                        FROM PV.FertiPlot\r\n  " +
                                        "	                                        WHERE PV.FertiPlot.DomainId = @DomainId\r\n   " +
                                        "                                            AND PV.FertiPlot.CityId = PVCity.Id\r\n  " +
                                        "	                                        AND PV.FertiPlot.HarvestYearId = @HarvestYearId\r\n   " +
                                        "                                        ";

                        if (filter.FarmIds.Any())
                            query += " AND PV.FertiPlot.FarmId IN (SELECT Id FROM @FarmIds))";
                        else
                            query += " AND PV.FertiPlot.FarmId IS NULL)";
                    }


                    // Terminates the single statement; every filter must be appended before this
                    // point because the text is handed to the command right after.
                    query += ";";

                    #endregion
                    #region Chargement
                    // The command is created on the already open connection and disposed before
                    // it. Every name used in the text must be added to its Parameters below: a
                    // name used in the SQL but never declared makes SQL Server raise a
                    // SqlException, which the catch at the end turns into a null result.
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        #region Paramètres

                        // The parameter section repeats the query-building conditions one for one.
                        // Any change to a condition above must be made here too, with the same
                        // test, so that the declared names and the names in the text stay in step.
                        if (filter.LoadingLevel == LoadingLevel.LoadedInCollection || filter.LoadingLevel == LoadingLevel.InitializedInCollection)
                        {

                            // Ids for which GuidHelper.IsNullOrEmpty is true are left out of the
                            // table parameter. If every id is left out, the table is empty and no
                            // city is returned, although the early return above only tested
                            // whether the list had entries.
                            List<Guid> listCityIds = new List<Guid>();
                            foreach (Guid inputCityId in filter.IdsToLoad)
                            {
                                if (!GuidHelper.IsNullOrEmpty(inputCityId))
                                {
                                    listCityIds.Add(inputCityId);
                                }
                            }

                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CityIds", listCityIds));
                        }
                        else
                        {
                            // CreateStartsWithStringParameter supplies the patterns for the three
                            // LIKE conditions on code, name and postal code, while the region code
                            // and country code use plain string parameters because the query
                            // compares them with an equals sign.
                            if (!String.IsNullOrEmpty(filter.LocationFilter.CityCode))
                                command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@CityCode", filter.LocationFilter.CityCode));
                            if (!String.IsNullOrEmpty(filter.LocationFilter.City))
                                command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@CityName", filter.LocationFilter.City));
                            if (!String.IsNullOrEmpty(filter.LocationFilter.PostalCode))
                                command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@PostalCode", filter.LocationFilter.PostalCode));
                            if (!String.IsNullOrEmpty(filter.LocationFilter.RegionLevel2Code))
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionCode", filter.LocationFilter.RegionLevel2Code));
                            if (!String.IsNullOrEmpty(filter.LocationFilter.CountryCodeISO) && filter.IsFilteredByCountry)
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", filter.LocationFilter.CountryCodeISO));
                            // Both region parameters come from the same text: @RegionName for the
                            // exact level 2 code comparison and @StartRegionName for the LIKE on
                            // the resource text, matching the two halves of the OR in the query.
                            if (!String.IsNullOrEmpty(filter.LocationFilter.RegionLevel2))
                            {
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionName", filter.LocationFilter.RegionLevel2));
                                command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@StartRegionName", filter.LocationFilter.RegionLevel2));
                            }
                            if (!String.IsNullOrEmpty(filter.LocationFilter.RegionLevel1Code))
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionLevel1Code", filter.LocationFilter.RegionLevel1Code));
                        }

                        // Exactly these four usage filters reference @HarvestYearId; the farm
                        // filter does not. @FarmIds is declared only when the list has entries,
                        // matching the query, which names @FarmIds only in that branch.
                        if (filter.IsUsedInPlotOnly || filter.IsUsedInCadastralPlotOnly ||
                            filter.IsUsedInIsletOnly || filter.IsUsedInFertiPlotOnly)
                        {
                            if (filter.FarmIds.Any())
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                        }

                        // @CompanyIds is declared under the same null-and-empty test that added
                        // the company condition to the farm subquery, so the two cannot disagree.
                        if (filter.IsUsedInFarmOnly)
                        {
                            if (null != filter.CompanyIds && filter.CompanyIds.Any())
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", filter.CompanyIds));
                            }
                        }

                        // @DomainId is declared when Professional data is requested or when one of
                        // the usage EXISTS filters references it.
                        if ((filter.DataKinds & DataKinds.Professional) == DataKinds.Professional ||
                            filter.IsUsedInPlotOnly || filter.IsUsedInIsletOnly || filter.IsUsedInCadastralPlotOnly ||
                            filter.IsUsedInFarmOnly || filter.IsUsedInFertiPlotOnly)
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The Lanlavik domain id is needed both as a parameter and to compute
                        // IsReferential. A failed lookup ends the call with null and
                        // businessResult holds the violations.
                        int lanlavikDomainId = PVContextService.GetLanlavikDomain(out businessResult);
                        // Checked straight after the lookup, so no parameter is built from a
                        // domain id that came back with violations; the connection is closed by
                        // the using block on this return.
                        if (businessResult.HasViolations())
                            return null;
                        // @LanlavikDomainId is declared in every case, since the base WHERE clause
                        // on the level 1 region's domain references it whatever the filter; the
                        // same value is kept in lanlavikDomainId for the IsReferential test while
                        // reading.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", lanlavikDomainId));
                        if (businessResult.HasViolations())
                            return null;
                        #endregion

                        #region Threshold
                        int thresholdValue = 0;

                        BusinessResult cityCollectionResult = new BusinessResult();
                        // The maximum row count is read from the threshold configuration for
                        // CityLookup_MaxResults, using the same connection. Its outcome goes into
                        // a separate result object, which is then merged into the method's
                        // businessResult.
                        thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.CityLookup_MaxResults, connect, cityCollectionResult);
                        businessResult.Merge(cityCollectionResult);
                        #endregion

                        #region Execution

                        // The collection is created only once the query has run, so a SqlException
                        // raised by execution leaves cityCollection null and the catch returns
                        // null.
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            cityCollection = new CityPVCollection();
                            while (reader.Read())
                            {
                                // The limit is tested before each row is added. With a threshold
                                // of 50, rows are added while the collection holds 0 to 50 cities,
                                // so up to 51 are kept; the next row finds 51 greater than 50 and
                                // ends the load. With a threshold of 0, one city is kept and a
                                // second row ends the load.
                                if (cityCollection.Count <= thresholdValue)
                                {
                                    CityPV city = new CityPV();
                                    city.Name = SqlQueryService.GetStringFromDataReader(reader, "CName");
                                    city.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                    city.Id = SqlQueryService.GetGuidFromDataReader(reader, "CityId");
                                    city.PostalCode = SqlQueryService.GetStringFromDataReader(reader, "MainPostalCode");
                                    city.RegionLevel2LocationCode = SqlQueryService.GetStringFromDataReader(reader, "RegionLevel2Code");
                                    city.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                                    city.NationalCityCode = SqlQueryService.GetStringFromDataReader(reader, "NationalCityCode");
                                    // NationalCityId is read as a nullable value and stored as
                                    // text; when the helper yields null, the stored string is
                                    // empty, since Nullable<T>.ToString returns an empty string
                                    // when it has no value.
                                    city.NationalCityId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalCityId").ToString();
                                    city.RegionLevel2LocationName = SqlQueryService.GetStringFromDataReader(reader, "RegionName"); // correspond aux ressources des régions niveau 2
                                    // A city is referential when its own domain is the Lanlavik
                                    // domain; this yields 1 or 0 as an Int16.
                                    city.IsReferential = (Int16)(SqlQueryService.GetIntFromDataReader(reader, "DomainId") == lanlavikDomainId ? 1 : 0);
                                    
                                    city.CountryCode = SqlQueryService.GetStringFromDataReader(reader, "CountryCode");
                                    city.MapObjectId = SqlQueryService.GetNullableGuidFromDataReader(reader, "MapObjectId");
                                    // Only the aspect id is filled; every other member of the
                                    // Aspect keeps the value its constructor gives it.
                                    city.Aspect = new Aspect();
                                    city.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");

                                    cityCollection.Add(city);
                                }
                                else
                                {
                                    // Too many matches: the partial list is dropped, a
                                    // HasTooManyItems error is recorded and reading stops, so the
                                    // caller receives null together with that violation and has to
                                    // narrow its filter.
                                    cityCollection = null;

                                    businessResult.Violations.Add(BusinessErrorKinds.Lookup.HasTooManyItems, BusinessViolationLevel.Error, "Common.Message.HasTooManyItems");
                                    break;
                                }
                            }
                        }

                        #endregion
                    }
                    #endregion

                }
                catch (SqlException sqlException)
                {
                    // A SqlException raised while running or reading the query is handed to the
                    // handler, which records it in businessResult, and the method returns null.
                    // Other exception types are not caught here and propagate after the using
                    // blocks dispose the command and connection.
                    SqlDataExceptionHandlerCityPV analyzer = new SqlDataExceptionHandlerCityPV();
                    analyzer.Analyze(sqlException, businessResult);
                    return null;
                }
            }

            // Reached with the filled collection, or with null when the threshold was exceeded.
            return cityCollection;
        }

        /// <summary>
        /// Loads the level 1 regions of one country in the Lanlavik domain, sorted by name,
        /// optionally restricted to a list of region codes.
        /// </summary>
        public RegionLevel1Collection LoadRegionsLevel1(RegionLevel1Filter filter, out BusinessResult businessResult)
        {
            #region Déclarations

            RegionLevel1Collection RegionLevel1Collection = null;
            businessResult = new BusinessResult();
            #endregion

            #region Définition des parametres 

            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "filter.LoadingLevel");

            // The collection levels require IdsToLoad, which here holds region codes rather than
            // Guids, and return an empty collection for an empty list. ByCountryCodeISO requires
            // CountryCodeISO. The country condition is part of the query in every mode, so the
            // result is limited to one country whichever level is used.
            if (filter.LoadingLevel == LoadingLevel.InitializedInCollection || filter.LoadingLevel == LoadingLevel.LoadedInCollection)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "filter.IdsToLoad");
                if (filter.IdsToLoad.Count == 0) return new RegionLevel1Collection();
            }
            if (filter.LoadingLevel == LoadingLevel.ByCountryCodeISO)
            {
                ParameterHelper.CheckNullParameter(filter.CountryCodeISO, "filter.CountryCodeISO");
            }
            #endregion
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
            #region Requete

            // Name is the expression built by GetResourceString from the location's name resource
            // and is the alias that ORDER BY sorts on. Both the level 1 region and its country
            // must belong to the Lanlavik domain, so regions of the current domain are never
            // returned.
            string query = "SELECT PV_System.RegionLevel1.Code as RegionCode, " + SqlQueryService.GetResourceString("PV.Location.NameResourceId", "Name") + " ,PV_System.Country.Code as CountryCode\r\n" +
                              "                                    FROM PV_System.RegionLevel1 \r\n" +
                              "                                    INNER JOIN PV.Location ON PV.Location.Id = PV_System.RegionLevel1.LocationId\r\n" +
                              "                                    INNER JOIN PV_System.Country ON PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId \r\n" +
                              "                                    WHERE PV_System.Country.Code = @CountryCodeISO \r\n" +
                              "                                    AND PV_System.RegionLevel1.DomainId = @LanlavikDomainId \r\n" +
                              "                                    AND PV_System.Country.DomainId = @LanlavikDomainId ";

            // Unlike the table parameters used in the other loaders, @RegionCodes sits as a text
            // placeholder inside IN (...). The parameter section replaces the command text with
            // the one CreateStringListParameter builds from it, the placeholder name and
            // IdsToLoad.
            if (filter.LoadingLevel == LoadingLevel.InitializedInCollection || filter.LoadingLevel == LoadingLevel.LoadedInCollection)
            {
                query += " AND PV_System.RegionLevel1.Code IN (@RegionCodes) ";
            }
            // Appended after the optional code filter so ORDER BY stays the last clause of the
            // statement.
            query += " ORDER BY Name";

            #endregion

            #region Chargement
            try
            {
                using (SqlCommand command = connect.CreateSqlCommand(query))
                {
                    #region Parametres

                    command.Parameters.Clear();

                    // @LanlavikDomainId is bound through CreateLanlavikDomainIdParameter, and
                    // @CountryCodeISO is bound in every mode because the query always compares the
                    // country code.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCodeISO", filter.CountryCodeISO));

                    if (filter.LoadingLevel == LoadingLevel.InitializedInCollection || filter.LoadingLevel == LoadingLevel.LoadedInCollection)
                    {
                        // The command text has to be replaced on the command itself, after
                        // CreateSqlCommand and before ExecuteReader; changing the query string at
                        // this point would not reach the command.
                        command.CommandText = SqlQueryService.CreateStringListParameter(command.CommandText, "@RegionCodes", filter.IdsToLoad);
                    }
                    #endregion

                    #region Execution

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Rows arrive in the order given by ORDER BY Name; each becomes a region
                        // carrying its name, code and country code.
                        RegionLevel1Collection = new RegionLevel1Collection();

                        while (reader.Read())
                        {

                            RegionLevel1 RegionLevel1 = new RegionLevel1();
                            RegionLevel1.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            
                            RegionLevel1.Code = SqlQueryService.GetStringFromDataReader(reader, "RegionCode");

                            RegionLevel1.CountryCodeISO = SqlQueryService.GetStringFromDataReader(reader, "CountryCode");

                            RegionLevel1Collection.Add(RegionLevel1);
                        }
                    }
                    #endregion
                }
            }
            catch (SqlException sqlException)
            {
                // SQL errors are recorded in businessResult by the handler and the method returns
                // null instead of a partial collection.
                SqlDataExceptionHandlerCityPV analyzer = new SqlDataExceptionHandlerCityPV();
                analyzer.Analyze(sqlException, businessResult);
                return null;
            }
            #endregion

            }
            return RegionLevel1Collection;
        }

        /// <summary>
        /// Chargement des données d'une lookup pays
        /// </summary>
        public CountryCollection LoadCountries(CountryFilter parameters, out BusinessResult businessResult)
        {
            #region Déclarations

            CountryCollection CountryCollection = null;
            businessResult = new BusinessResult();

            #endregion

            #region Définition des parametres 

            // The argument is named parameters but holds a CountryFilter. In every level except
            // ByCountryCodeISO, IdsToLoad holds country codes, and an empty list returns an empty
            // collection without any query.
            ParameterHelper.CheckNullParameter(parameters, "Parameters");

            if (parameters.LoadingLevel != LoadingLevel.ByCountryCodeISO)
            {
                ParameterHelper.CheckNullParameter(parameters.IdsToLoad, "countryCodes");

                if (parameters.IdsToLoad.Count == 0)
                {
                    return new CountryCollection();
                }
            }
            #endregion
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                #region Requete

                // The Name column comes from the same resource-string helper as the region loaders
                // and is the sort key at the end of the statement.
                string query = "SELECT PV_System.Country.Code as CountryCode, " + SqlQueryService.GetResourceString("PV.Location.NameResourceId", "Name") + " FROM PV_System.Country \r\n"+
                                  "                                    INNER JOIN PV.Location ON PV.Location.Id = PV_System.Country.LocationId";

                // Code mode filters with a table-valued list of codes and restricts countries to
                // the Lanlavik domain. In ByCountryCodeISO mode no WHERE clause is added at all,
                // so every country row joined to its location is returned, whatever its domain.
                if (parameters.LoadingLevel != LoadingLevel.ByCountryCodeISO)
                {
                    query += " WHERE PV_System.Country.Code IN (Select Code from @CountryCodes)"
                        + "AND PV_System.Country.DomainId = @LanlavikDomainId ";
                }

                query += " ORDER BY Name ASC;";

                #endregion

                #region Chargement
                try
                {


                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        #region Paramètres
                        // The same condition as in the query decides whether the two parameters
                        // are declared; in ByCountryCodeISO mode the statement uses no parameters.
                        if (parameters.LoadingLevel != LoadingLevel.ByCountryCodeISO)
                        {
                            command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@CountryCodes", parameters.IdsToLoad));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        }
                        #endregion

                        #region Execution
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            CountryCollection = new CountryCollection();

                            while (reader.Read())
                            {

                                Lanlavik.Progiciel.Data.PostalAddress.Country country = new Lanlavik.Progiciel.Data.PostalAddress.Country();
                                country.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                // Codes are upper-cased with the invariant culture, so a stored fr
                                // comes back as FR whatever the culture of the server.
                                country.CodeISO = SqlQueryService.GetStringFromDataReader(reader, "CountryCode").ToUpperInvariant();
                                CountryCollection.Add(country);
                            }
                        }
                        #endregion
                    }
                }
                catch (SqlException sqlException)
                {
                    // SQL errors are recorded by the handler and the caller gets null rather than
                    // a partial list of countries.
                    SqlDataExceptionHandlerCityPV analyzer = new SqlDataExceptionHandlerCityPV();
                    analyzer.Analyze(sqlException, businessResult);
                    return null;
                }
                #endregion
            }
            return CountryCollection;


        }

        /// <summary>
        /// Chargement des données d'une lookup directions région
        /// </summary>
        public RegionLevel2Collection LoadRegionsLevel2(RegionLevel2Filter filter, out BusinessResult businessResult)
        {
            #region Déclarations

            RegionLevel2Collection RegionLevel2Collection = null;
            businessResult = new BusinessResult();
            #endregion

            #region Définition des parametres 

            ParameterHelper.CheckNullParameter(filter,"filter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "filter.LoadingLevel");

            // IdsToLoad, here level 2 region codes, is required only for the collection levels. An
            // empty list is not short-circuited in this method: it is sent to the database as an
            // empty table parameter.
            if (filter.LoadingLevel == LoadingLevel.InitializedInCollection ||
                filter.LoadingLevel == LoadingLevel.LoadedInCollection)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "filter.IdsToLoad");
            }
            if (filter.LoadingLevel == LoadingLevel.ByCountryCodeISO)
            {
                ParameterHelper.CheckNullParameter(filter.CountryCodeISO, "filter.CountryCodeISO");
            }
            #endregion
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
            #region Requete

            // Lists the level 2 regions of the Lanlavik domain within one country, together with
            // the code of the level 1 region each one belongs to; Name is the resource-based name
            // used for sorting.
            string query = " SELECT PV.RegionLevel2.Code as RegionCode, " + SqlQueryService.GetResourceString("PV.Location.NameResourceId", "Name") + " ,PV_System.RegionLevel1.Code as RegionLevel1Code\r\n" +
                              "FROM PV.RegionLevel2 \r\n" +
                              "    INNER JOIN PV.Location ON PV.Location.Id = PV.RegionLevel2.LocationId\r\n" +
                              "    INNER JOIN PV_System.RegionLevel1 ON PV_System.RegionLevel1.LocationId = PV.RegionLevel2.RegionLevel1LocationId \r\n" +
                              "    INNER JOIN PV_System.Country ON PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId\r\n" +
                              "WHERE PV.RegionLevel2.DomainId = @LanlavikDomainId\r\n" +
                              "    AND PV_System.Country.Code = @CountryCodeISO ";


            // Two mutually exclusive restrictions: explicit level 2 codes for the collection
            // levels, otherwise an optional list of level 1 codes. RegionsLevel1Codes is ignored
            // whenever the collection levels apply.
            if (filter.LoadingLevel == LoadingLevel.InitializedInCollection || filter.LoadingLevel == LoadingLevel.LoadedInCollection)
            {
                query += " AND PV.RegionLevel2.Code IN (SELECT Code FROM @RegionsLevel2Codes) ";
            }
            // Filtre sur les régions de niveau 1
            else if (filter.RegionsLevel1Codes != null && filter.RegionsLevel1Codes.Count > 0)
            {
                query += " AND PV_System.RegionLevel1.Code IN (SELECT Code FROM @RegionsLevel1Codes) ";
            }
            // Lookup des régions appartenant à une liste de sociétés
            if ( (null != filter.CompanyIds) && filter.CompanyIds.Any())
            {
                query += " AND PV.RegionLevel2.LocationId IN (\r\n" +
                            "SELECT FarmThird.RegionLevel2LocationId\r\n" +
                            "FROM PV.Third FarmThird\r\n" +
                            "    INNER JOIN PV.Farm F ON F.FarmId = FarmThird.Id AND F.DomainId = FarmThird.DomainId\r\n" +
                            "    INNER JOIN PV.FarmGroup FG ON FG.Id = F.FarmGroupId AND FG.DomainId = F.DomainId\r\n" +
                            "WHERE FarmThird.DomainId = @DomainId AND FG.CompanyId IN (SELECT Id FROM @CompanyIds)\r\n" +
                            ")";
            }
            // Appended last so ORDER BY follows every optional filter.
            query += " ORDER BY Name ;";

            #endregion

            #region Chargement
            try
            {
                using (SqlCommand command = connect.CreateSqlCommand(query))
                {
                    #region Parametres

                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCodeISO", filter.CountryCodeISO));

                    // The parameter branches mirror the query branches exactly, including the
                    // else-if, so a level 1 code list is never declared when level 2 codes are
                    // used.
                    if (filter.LoadingLevel == LoadingLevel.InitializedInCollection || filter.LoadingLevel == LoadingLevel.LoadedInCollection)
                    {
                        command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@RegionsLevel2Codes", filter.IdsToLoad));
                    }
                    // Filtre sur les régions de niveau 1
                    else if (filter.RegionsLevel1Codes != null && filter.RegionsLevel1Codes.Count > 0)
                    {
                        command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@RegionsLevel1Codes", filter.RegionsLevel1Codes));
                    }
                    // Lookup des régions appartenant à une liste de sociétés
                    if ( (null != filter.CompanyIds) && filter.CompanyIds.Any())
                    {
                        // The company subquery is the only part of this query that uses @DomainId,
                        // so the current domain parameter is added only together with @CompanyIds.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", filter.CompanyIds));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }
                    #endregion

                    #region Execution

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        RegionLevel2Collection = new RegionLevel2Collection();

                        while (reader.Read())
                        {

                            RegionLevel2 RegionLevel2 = new RegionLevel2();
                            RegionLevel2.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            RegionLevel2.Code = SqlQueryService.GetStringFromDataReader(reader, "RegionCode");
                            RegionLevel2.RegionLevel1Code = SqlQueryService.GetStringFromDataReader(reader, "RegionLevel1Code");

                            RegionLevel2Collection.Add(RegionLevel2);

                        }
                    }

                    #endregion
                }
            }

            catch (SqlException sqlException)
            {
                // SQL errors are recorded by the handler, and null is returned rather than a
                // partial region list.
                SqlDataExceptionHandlerCityPV analyzer = new SqlDataExceptionHandlerCityPV();
                analyzer.Analyze(sqlException, businessResult);
                return null;
            }
            #endregion
            }
            return RegionLevel2Collection;

        }
        #region LoadCountryMapObjectId
        /// <summary>
        /// Ajoute dans une liste tous les MapObjectId associés à des pays donnés.
        /// </summary>
        /// <param name="countryIds">la liste des identifiants des pays</param>
        public List<Guid> LoadCountriesMapObjectId(List<string> countryIds, BusinessResult businessResult)
        {
            // Accumulates distinct map object ids across the rows read; the Contains test keeps
            // duplicates out at the cost of a linear search per row.
            List<Guid> ListMapObjectId = new List<Guid>();

            // A null businessResult is replaced by a local instance so that SQL errors can still
            // be analysed, but the caller then has no reference to those violations. Errors do not
            // stop the method: it returns whatever ids were read before the failure.
            if (businessResult == null) businessResult = new BusinessResult();
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                // The non-empty case filters on the Lanlavik domain. The fallback query below has
                // no domain condition.
                if (countryIds.Count > 0)
                {
                    #region Requete
                    // Tables are comma-joined with the join condition in WHERE. @countryIds is a
                    // table of codes, and @DomainId is supplied by CreateLanlavikDomainIdParameter
                    // called without a name, so that helper's default name has to be @DomainId.
                    string query = "  SELECT PV.Location.MapObjectId\r\n" +
                                    "                                FROM PV.Location,PV_System.Country\r\n" +
                                    "                                WHERE PV_System.Country.DomainId = @DomainId\r\n" +
                                    "                                AND PV_System.Country.Code IN (SELECT code FROM @countryIds)\r\n" +
                                    "                                AND PV_System.Country.LocationId = PV.Location.Id";
                    #endregion

                    #region Chargement
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            #region Parametres
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@countryIds", countryIds));
                            #endregion

                            #region Execution
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Rows for which the helper yields null are skipped, and an id
                                    // already in the list is not added again.
                                    Guid? mapObjectId = SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId");
                                    if (mapObjectId != null && !ListMapObjectId.Contains(mapObjectId.Value))
                                    {
                                        ListMapObjectId.Add(mapObjectId.Value);
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandlerCityPV analyzer = new SqlDataExceptionHandlerCityPV();
                        analyzer.Analyze(sqlException, businessResult);
                    }
                    #endregion
                }
                else
                {
                    #region Requete
                    // Fallback when no code is given: the country whose code comes from
                    // FunctionManagerServerHelper.GetSolutionCountryCode, matched by code only and
                    // across every domain, so the same country in several domains can produce
                    // several rows, collapsed by the Contains test.
                    string query = "SELECT PV.Location.MapObjectId\r\n" +
                    "                                    FROM PV.Location,PV_System.Country\r\n" +
                    "                                    WHERE PV_System.Country.Code = @CountryCode\r\n" +
                    "                                    AND PV_System.Country.LocationId = PV.Location.Id";
                    #endregion

                    #region Chargement
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {

                            #region Parametres
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", FunctionManagerServerHelper.GetSolutionCountryCode()));
                            #endregion

                            #region Execution
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
    
                                while (reader.Read())
                                {
                                    Guid? mapObjectId = SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId");
                                    if (mapObjectId != null && !ListMapObjectId.Contains(mapObjectId.Value))
                                    {
                                        ListMapObjectId.Add(mapObjectId.Value);
                                    }

                                }
                            }
                            #endregion
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // As in the other branch, the error is recorded and the ids read so far
                        // are returned.
                        SqlDataExceptionHandlerCityPV analyzer = new SqlDataExceptionHandlerCityPV();
                        analyzer.Analyze(sqlException, businessResult);
                    }
                    #endregion
                }
            }
            return ListMapObjectId;
        }

        #endregion LoadCountryMapObjectId

        #region LoadRegionsLevel2MapObjectIds

        /// <summary>
        /// Ajoute une liste de MapObjectIds à partir d'une liste de codes départements et du code pays.
        /// </summary>
        /// <param name="regionsLevel2Codes">Liste des codes départements</param>
        /// <param name="countryCodeISO">Code pays</param>
        /// <param name="businessResult">C/R</param>
        public List<Guid> LoadRegionsLevel2MapObjectIds(List<string> regionsLevel2Codes, string countryCodeISO, BusinessResult businessResult)
        {
            // Holds the map object ids in reader order; unlike the country loader, repeated ids
            // are not removed.
            List<Guid> mapObjectIds = new List<Guid>();

            // A null businessResult is replaced locally so that the handler has a target; the
            // caller does not see violations recorded in that case.
            if (businessResult == null) businessResult = new BusinessResult();
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                // With an empty code list no query is run and an empty list is returned; there is
                // no fallback country as in the country version.
                if (regionsLevel2Codes.Count > 0)
                {
                    #region Query

                    // Level 2 regions are matched by code in the domain bound to @DomainId and
                    // limited to one country through their level 1 region; the map object id
                    // returned is that of the region's own location.
                    string query = "  SELECT PV.Location.MapObjectId as MapObjectId\r\n" +
                                    "                                FROM PV.RegionLevel2\r\n" +
                                    "                                INNER JOIN PV_System.RegionLevel1 ON PV_System.RegionLevel1.LocationId = PV.RegionLevel2.RegionLevel1LocationId\r\n" +
                                    "                                INNER JOIN PV_System.Country ON PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId\r\n" +
                                    "                                INNER JOIN PV.Location ON PV.Location.Id = PV.RegionLevel2.LocationId\r\n" +
                                    "                                WHERE PV.RegionLevel2.DomainId = @DomainId\r\n" +
                                    "                                AND PV.RegionLevel2.Code IN (SELECT code FROM @regionsLevel2Codes)\r\n" +
                                    "                                AND PV_System.Country.Code = @CountryCode";
                    #endregion

                    #region Execution
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            #region Parametres
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateStringTableParameter("regionsLevel2Codes", regionsLevel2Codes));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", countryCodeISO));
                            #endregion

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Null map object ids are skipped; every non-null one is
                                    // added, even if already present.
                                    Guid? mapObjectId = SqlQueryService.GetNullableGuidFromDataReader(reader, "MapObjectId");
                                    if (mapObjectId != null)
                                    {
                                        mapObjectIds.Add(mapObjectId.Value);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandlerCityPV analyzer = new SqlDataExceptionHandlerCityPV();
                        analyzer.Analyze(sqlException, businessResult);
                    }
                    #endregion
                }
            }

            return mapObjectIds;
        }

        #endregion LoadRegionsLevel2MapObjectIds

        #region LoadRegionsLevel1MapObjectIds

        /// <summary>
        /// Ajoute une liste de MapObjectIds à partir d'une liste de codes régions et du code pays.
        /// </summary>
        /// <param name="regionsLevel1Codes">Liste des codes régions</param>
        /// <param name="countryCodeISO">Code pays</param>
        /// <param name="businessResult">C/R</param>
        public List<Guid> LoadRegionsLevel1MapObjectIds(List<string> regionsLevel1Codes, string countryCodeISO, BusinessResult businessResult)
        {
            // Holds the map object ids in reader order, with repeated ids kept.
            List<Guid> mapObjectIds = new List<Guid>();

            // A null businessResult is replaced locally so that the handler has a target; the
            // caller does not see violations recorded in that case.
            if (businessResult == null) businessResult = new BusinessResult();
            using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                // An empty code list returns an empty list without querying.
                if (regionsLevel1Codes.Count > 0)
                {
                    #region Query

                    // Level 1 regions are matched by code in the domain bound to @DomainId and
                    // restricted to the given country code; the map object id comes from the
                    // region's own location.
                    string query = "  SELECT PV.Location.MapObjectId as MapObjectId\r\n" +
                                    "                                FROM PV_System.RegionLevel1\r\n" +
                                    "                                INNER JOIN PV_System.Country ON PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId\r\n" +
                                    "                                INNER JOIN PV.Location ON PV.Location.Id = PV_System.RegionLevel1.LocationId\r\n" +
                                    "                                WHERE PV_System.RegionLevel1.DomainId = @DomainId \r\n" +
                                    "                                AND PV_System.RegionLevel1.Code IN (SELECT code FROM @regionsLevel1Codes)\r\n" +
                                    "                                AND PV_System.Country.Code = @CountryCode";
                    #endregion

                    #region Execution
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {

                            #region Parametres
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateStringTableParameter("regionsLevel1Codes", regionsLevel1Codes));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", countryCodeISO));
                            #endregion

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Null map object ids are skipped; the list is returned with
                                    // whatever was read, even after a recorded SQL error.
                                    Guid? mapObjectId = SqlQueryService.GetNullableGuidFromDataReader(reader, "MapObjectId");
                                    if (mapObjectId != null)
                                    {
                                        mapObjectIds.Add(mapObjectId.Value);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandlerCityPV analyzer = new SqlDataExceptionHandlerCityPV();
                        analyzer.Analyze(sqlException, businessResult);
                    }
                    #endregion
                }
            }
            return mapObjectIds;
        }
        #endregion LoadRegionsLevel1MapObjectIds
        #region GetLocationCodes
        /// <summary>
        /// Récupère, pour chaque ville donnée, le code de sa région de niveau 2
        /// </summary>
        public static BusinessResult<Dictionary<string, string>> GetLocationCodes(HashSet<Guid> cityIds,
            Progiciel.Data.Connect connect)
        {
            // Returns a BusinessResult whose Value maps each city id, as text, to its level 2
            // region code. The dictionary is created up front, so on a SQL error the caller
            // receives the entries read so far plus the violations.
            var result = new BusinessResult<Dictionary<string, string>>();
            result.Value = new Dictionary<string, string>();
            // Declared outside the try so the finally block can hand it back to DalHelper even
            // when acquiring the connection or running the query fails.
            Lanlavik.Progiciel.Data.Connect localConnect = null;
           // Cities must belong to the current @DomainId while their level 2 region must be in the
           // Lanlavik domain; a city whose region lies in another domain gets no entry in the map.
           string query = "SELECT PV.City.Id, PV.RegionLevel2.Code\r\n" +
                                "                                FROM PV.RegionLevel2\r\n" +
                                "                                INNER JOIN PV.City\r\n" +
                                "                                ON PV.RegionLevel2.LocationId = PV.City.RegionLevel2LocationId\r\n" +
                                "                                WHERE PV.City.Id IN (SELECT Id FROM @CityIds)\r\n" +
                                "                                AND PV.City.DomainId = @DomainId\r\n" +
                                "                                AND PV.RegionLevel2.DomainId = @LanlavikDomainId;";
            try
            {
                // GetConnectLocal and DisposeConnectLocal are called as a pair with the caller's
                // connection, so whatever connection is obtained here is handed back to the helper
                // in finally whether or not the query succeeds.
                localConnect = DalHelper.GetConnectLocal(connect);
                using (var commandSelect = localConnect.CreateSqlCommand(query))
                {
                    commandSelect.Parameters.Clear();
                    // The three parameters match the three names in the query: a table of city
                    // ids, the Lanlavik domain and the current domain.
                    commandSelect.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CityIds", cityIds));
                    commandSelect.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    commandSelect.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (SqlDataReader reader = commandSelect.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Keys are the Guid in string form. Dictionary.Add throws
                            // ArgumentException on a repeated key, which the SqlException catch
                            // does not handle, so each city id must come back at most once.
                            string cityId = SqlQueryService.GetGuidFromDataReader(reader, "Id").ToString();
                            string regionLevel2Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                            result.Value.Add(cityId, regionLevel2Code);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                SqlDataExceptionHandlerCityPV handler = new SqlDataExceptionHandlerCityPV();
                // The handler records the SQL error into result; the finally block still runs, and
                // the map read so far is returned with the violations.
                handler.Analyze(ex, result);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }
            return result;
        }
        #endregion GetLocationCodes
    }
}
