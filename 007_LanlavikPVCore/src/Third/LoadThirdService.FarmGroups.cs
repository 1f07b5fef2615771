/*
 * Builds and runs the SQL that loads farm group lookup items for the current domain, narrowed by
 * the caller's rights and by the filter's criteria. The public LoadFarmGroups validates the
 * filter, opens a data access session, asks GetLoadFarmGroupsQuery for the query text, binds
 * parameters through AddLoadFarmGroupParameters and reads rows into a LookupFarmGroupCollection,
 * stopping at the lookup size threshold. The query builder and the parameter binder must stay in
 * step: each table or string parameter that an appended clause references is added under the same
 * filter condition that appends the clause. GetFilteredFarmQuery supplies the farm, name and id
 * criteria shared by the Filter and Load levels.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third
{
    public partial class LoadThirdService : ServiceBase, ILoadThirdService
    {
        /// <summary>
        /// Assembles the query by appending clauses to a base SELECT in a fixed order: first the
        /// scope (sync basket or rights), then the criteria, then the terminating semicolon. The
        /// returned result carries the text in Value and also collects any errors raised by the
        /// rights lookups, so callers must check it before running the query.
        /// </summary>
        private static BusinessResult<string> GetLoadFarmGroupsQuery(LookupFarmGroupFilter lookupFarmGroupFilter, ConnectBase connect)
        {
            // Passed to the rights lookups below so that their failures end up in what this method
            // returns.
            BusinessResult<string> result = new BusinessResult<string>();

            // CityName and NationalIdentification are filled only when the group has exactly one
            // farm in the domain, taken from that farm's third; with zero or several farms both
            // columns are NULL. The base WHERE has no semicolon so that later clauses can be
            // chained with AND.
            string loadFarmGroupsQuery = @"
SELECT
    PV.FarmGroup.Id as FarmGroupId,
    PV.FarmGroup.Name As Name,
    PV.FarmGroup.OrganismClientKindId,
    PV.FarmGroup.CustomerId,
    CASE (SELECT COUNT(*) FROM PV.Farm WHERE PV.FarmGroup.Id = PV.Farm.FarmGroupId AND PV.Farm.DomainId = @DomainId )
        WHEN 1 THEN (SELECT PV.City.Name FROM PV.Farm  
                                    INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId 
                                    INNER JOIN pv.City  ON pv.City.Id = pv.third.CityId
                WHERE PV.FarmGroup.Id = PV.Farm.FarmGroupId AND PV.Farm.DomainId = @DomainId) 
        ELSE NULL
    END AS CityName,
    CASE (SELECT COUNT(*) FROM PV.Farm WHERE PV.FarmGroup.Id = PV.Farm.FarmGroupId AND PV.Farm.DomainId = @DomainId )
        WHEN 1 THEN (SELECT PV.Third.NationalIdentification FROM PV.Farm INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId WHERE PV.FarmGroup.Id = PV.Farm.FarmGroupId AND PV.Farm.DomainId = @DomainId) 
        ELSE NULL
    END AS NationalIdentification,
    PV.FarmGroup.CompanyId AS CompanyId
FROM PV.FarmGroup
WHERE PV.FarmGroup.DomainId = @DomainId";

            // Est-ce qu'on ne charge que certains ids ? SyncBasket par exemple 
            if (lookupFarmGroupFilter.SyncBasketFarmGroupIds.IsNotNullOrEmpty()) // Not null and n>0
            {
                // A non-empty sync basket replaces the rights restriction: the rights branch below
                // is skipped, but any criteria appended later still apply to the basket ids.
                loadFarmGroupsQuery += " AND PV.FarmGroup.Id IN (SELECT Id FROM @SyncBasketFarmGroupIds)";
            }
            // Activation des droits
            else if (!lookupFarmGroupFilter.GetAllFarmGroups)
            {
                // Only when the current third's all-rights value is 1 does the restriction depend
                // on the kind of moral third the user is attached to; any other value falls back
                // to the explicit third-to-group links. Both calls report into result.
                if (ComputeRightDalService.GetCurrentThirdHasAllFarmGroupRightsValue(connect, result) == 1)
                {
                    MoralThirdKind moralThirdKind = ComputeRightDalService.GetCurrentUserAttachedMoralThirdKind(connect, result);

                    // A kind other than the three cases below appends no restriction at this step,
                    // so every group in the domain passes it.
                    switch (moralThirdKind)
                    {
                        // Labor users see groups that have at least one farm and belong to a
                        // company linked through PV.CompanyLabor to a third owned by the current
                        // user.
                        case MoralThirdKind.Labor:
                            loadFarmGroupsQuery += @" AND PV.FarmGroup.Id IN 
                                                                (SELECT PV.FarmGroup.Id 
                                                                    FROM PV.FarmGroup
                                                                    INNER JOIN PV.Farm ON PV.Farm.FarmGroupId = PV.FarmGroup.Id
                                                                    INNER JOIN PV.CompanyLabor ON PV.CompanyLabor.CompanyId = PV.FarmGroup.CompanyId
                                                                    INNER JOIN PV.Third ON PV.Third.Id = PV.CompanyLabor.CompanyLaborId
                                                                    WHERE PV.Third.UserId = @UserId) ";
                            break;

                        // Organism users see every group that has at least one farm and whose
                        // company is in the current domain; @UserId plays no part here.
                        case MoralThirdKind.Organism:
                            loadFarmGroupsQuery += @" AND PV.FarmGroup.Id IN 
                                                                (SELECT PV.FarmGroup.Id 
                                                                    FROM PV.FarmGroup
                                                                    INNER JOIN PV.Farm ON PV.Farm.FarmGroupId = PV.FarmGroup.Id
                                                                    INNER JOIN PV.Company ON PV.Company.CompanyId = PV.FarmGroup.CompanyId
                                                                    WHERE PV.Company.DomainId = @DomainId) ";
                            break;

                        // Farm users see groups linked through PV.FarmLabor to a third owned by
                        // the current user.
                        case MoralThirdKind.Farm:
                            loadFarmGroupsQuery += @" AND PV.FarmGroup.Id IN 
                                                                (SELECT PV.FarmLabor.FarmGroupId
                                                                 FROM PV.FarmLabor
                                                                 INNER JOIN PV.Third ON PV.Third.Id = PV.FarmLabor.FarmLaborId
                                                                 WHERE PV.Third.UserId = @UserId) ";
                            break;
                    }
                }
                else
                {
                    // Without the all-rights value, only groups explicitly assigned to one of the
                    // user's thirds in PV.Third_FarmGroup are visible, with both the link and the
                    // third checked against the domain.
                    loadFarmGroupsQuery += @" AND PV.FarmGroup.Id IN 
                                             (SELECT PV.Third_FarmGroup.FarmGroupId
                                                FROM PV.Third_FarmGroup
                                                INNER JOIN PV.Third ON PV.Third.Id = PV.Third_FarmGroup.ThirdId
                                                WHERE PV.Third.UserId = @UserId
                                                AND PV.Third_FarmGroup.DomainId = @DomainId 
                                                AND PV.Third.DomainId = @DomainId) ";
                }
            }

            // on ajoute les filtres ou id sélectionnés ou demandés
            if (lookupFarmGroupFilter.LoadingLevel is LoadingLevel.Filter or LoadingLevel.Load)
            {
                if (lookupFarmGroupFilter.SelectedKeys?.Count > 0)
                {
                    // Opens a group so that the criteria below are OR-ed as a whole with the
                    // selected keys; the group is closed at the end of this branch, and 1 = 1
                    // keeps it valid when no criterion follows. For example, with SelectedKeys {A}
                    // and Name "x", the result holds groups named like x plus A, both still
                    // limited by the domain and scope clauses above.
                    loadFarmGroupsQuery += " AND ((1 = 1 ";
                }

                // Farm, group name, group id and filter-value criteria come first, inside the
                // group opened above when there are selected keys.
                loadFarmGroupsQuery = GetFilteredFarmQuery(lookupFarmGroupFilter, loadFarmGroupsQuery);

                // When any given company is of the kind bound to @CompanyKindId in this domain,
                // the EXISTS is true for every company row, so all companies of the domain
                // qualify; otherwise only the given company ids qualify, through the UNION.
                if (lookupFarmGroupFilter.CompanyIds?.Count > 0)
                {
                    loadFarmGroupsQuery += @" AND PV.FarmGroup.CompanyId IN 
                                                       (
                                                        SELECT PV.Company.CompanyId
                                                        FROM PV.Company
                                                        WHERE EXISTS (SELECT 1 FROM PV.Company
                                                                      WHERE PV.Company.CompanyKindId = @CompanyKindId
                                                                      AND PV.Company.CompanyId IN (SELECT Id FROM @CompanyIds)
                                                                      AND PV.Company.DomainId = @DomainId)
                                                        AND PV.Company.DomainId = @DomainId
                                                        UNION
                                                        SELECT Id FROM @CompanyIds
                                                        )";
                }

                // A group qualifies through any of three UNION branches: every group with a farm
                // in the domain when a given labor third has all-group rights and belongs to a
                // company of the @CompanyKindId kind; groups whose company is linked to a given
                // labor third with all-group rights; or groups assigned to a given third in
                // PV.Third_FarmGroup.
                if (lookupFarmGroupFilter.CompanyLaborIds?.Count > 0)
                {
                    loadFarmGroupsQuery += @" AND PV.FarmGroup.Id IN (
                                                        SELECT PV.Farm.FarmGroupId
                                                        FROM PV.Farm
                                                        WHERE EXISTS (
                                                        SELECT 1
                                                        FROM PV.Third
                                                        INNER JOIN PV.CompanyLabor ON PV.Third.Id = PV.CompanyLabor.CompanyLaborId
                                                        INNER JOIN PV.Company ON PV.Company.CompanyId = PV.CompanyLabor.CompanyId
                                                        WHERE PV.Third.HasAllFarmGroupRights = 1
                                                        AND PV.Company.CompanyKindId = @CompanyKindId
                                                        AND PV.Third.Id IN (SELECT Id FROM @CompanyLaborIds)
                                                        AND PV.Third.DomainId = @DomainId
                                                        )
                                                        AND PV.Farm.DomainId = @DomainId

                                                            UNION 

                                                        SELECT PV.FarmGroup.Id
                                                        FROM PV.FarmGroup
                                                        WHERE PV.FarmGroup.CompanyId IN (
                                                            SELECT PV.CompanyLabor.CompanyId
                                                                FROM PV.Third
                                                                INNER JOIN PV.CompanyLabor ON PV.Third.Id = PV.CompanyLabor.CompanyLaborId
                                                                WHERE PV.Third.HasAllFarmGroupRights = 1
                                                                AND PV.Third.Id IN (SELECT Id FROM @CompanyLaborIds)
                                                                AND PV.Third.DomainId = @DomainId)
                                                        AND PV.FarmGroup.DomainId = @DomainId

                                                            UNION 

                                                        SELECT PV.Third_FarmGroup.FarmGroupId
                                                        FROM PV.Third_FarmGroup
                                                        WHERE PV.Third_FarmGroup.ThirdId IN (SELECT Id FROM @CompanyLaborIds)
                                                        AND PV.Third_FarmGroup.DomainId = @DomainId
                                                        )";
                }

                // Keeps groups with at least one farm whose third lies in one of the given cities.
                if (lookupFarmGroupFilter.CityIds?.Count > 0)
                {
                    loadFarmGroupsQuery += @" AND EXISTS (
                                                        SELECT 1
                                                        FROM PV.Farm
                                                        INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId
                                                        WHERE PV.Farm.FarmGroupId = PV.FarmGroup.Id
                                                        AND PV.Third.CityId IN (SELECT Id FROM @CityIds)
                                                        )"; ;
                }


                if (lookupFarmGroupFilter.SelectedKeys?.Count > 0)
                {
                    // Closes the criteria group and lets any selected key through even when it
                    // fails every criterion.
                    loadFarmGroupsQuery += @" ) OR PV.FarmGroup.Id IN (SELECT Id from @SelectedKeys)) ";
                }
            }
            else if (lookupFarmGroupFilter.IdsToLoad?.Count > 0)
            {
                // Levels other than Filter and Load restrict only by the requested ids, after the
                // scope clauses; when IdsToLoad is null or empty no id restriction is added.
                loadFarmGroupsQuery += @" AND PV.FarmGroup.Id IN (SELECT Id from @IdsToLoad) ";
            }

            // The semicolon goes last because every earlier clause is appended with AND onto the
            // open WHERE.
            loadFarmGroupsQuery += ";";

            result.Value = loadFarmGroupsQuery;
            return result;
        }

        /// <summary>
        /// Appends the criteria shared by the Filter and Load levels and returns the extended text;
        /// each clause is added only when its filter value is present, matching the parameters
        /// bound in AddLoadFarmGroupParameters.
        /// </summary>
        private static string GetFilteredFarmQuery(LookupFarmGroupFilter lookupFarmGroupFilter, string loadFarmGroupsQuery)
        {
            if (lookupFarmGroupFilter.FarmIds?.Count > 0)
            {
                loadFarmGroupsQuery += " AND PV.FarmGroup.Id IN (SELECT PV.Farm.FarmGroupId FROM PV.Farm WHERE PV.Farm.FarmId IN (SELECT id FROM @FarmIds) AND PV.Farm.DomainId = @DomainId) ";
            }

            // The four farm-level text criteria share one subquery, so a group qualifies only when
            // a single farm matches all the given texts together, not one farm per text.
            if (lookupFarmGroupFilter.FarmName.IsNotNullOrEmpty() || lookupFarmGroupFilter.FarmNationalIdentification.IsNotNullOrEmpty() || lookupFarmGroupFilter.FarmCode.IsNotNullOrEmpty() || lookupFarmGroupFilter.FarmPACIdentification.IsNotNullOrEmpty())
            {
                loadFarmGroupsQuery += @" AND PV.FarmGroup.Id IN 
                                            (SELECT PV.Farm.FarmGroupId 
                                                FROM PV.Farm 
                                                INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId
                                                WHERE PV.Farm.DomainId = @DomainId";

                if (lookupFarmGroupFilter.FarmName.IsNotNullOrEmpty())
                {
                    loadFarmGroupsQuery += " AND PV.Third.Name LIKE @FarmName " + SqlQueryService.GetCollate();
                }

                if (lookupFarmGroupFilter.FarmNationalIdentification.IsNotNullOrEmpty())
                {
                    loadFarmGroupsQuery += " AND PV.Third.NationalIdentification LIKE @FarmNationalIdentification " + SqlQueryService.GetCollate();
                }

                if (lookupFarmGroupFilter.FarmCode.IsNotNullOrEmpty())
                {
                    loadFarmGroupsQuery += " AND PV.Farm.Code LIKE @FarmCode " + SqlQueryService.GetCollate();
                }

                if (lookupFarmGroupFilter.FarmPACIdentification.IsNotNullOrEmpty())
                {
                    loadFarmGroupsQuery += " AND PV.Farm.PACIdentification LIKE @FarmPACIdentification " + SqlQueryService.GetCollate();
                }

                // Closes the farm subquery opened above, after its optional text conditions.
                loadFarmGroupsQuery += ") ";
            }

            if (lookupFarmGroupFilter.Name.IsNotNullOrEmpty())
            {
                loadFarmGroupsQuery += @" AND PV.FarmGroup.Name LIKE @Name ";
            }

            if (lookupFarmGroupFilter.FarmGroupIds?.Count > 0)
            {
                loadFarmGroupsQuery += " AND PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)";
            }

            // At the Filter level the typed value is matched against the group name; the
            // unqualified Name resolves to PV.FarmGroup.Name because the outer query reads only
            // that table.
            if (lookupFarmGroupFilter.LoadingLevel == LoadingLevel.Filter)
            {
                loadFarmGroupsQuery += " AND Name LIKE @FilterValue ";
                loadFarmGroupsQuery += SqlQueryService.GetCollate();
            }

            return loadFarmGroupsQuery;
        }

        /// <summary>
        /// Instance entry point for the service interface; it passes a null connection to the
        /// static overload.
        /// </summary>
        public LookupFarmGroupCollection LoadFarmGroups(LookupFarmGroupFilter lookupFarmGroupFilter, out BusinessResult businessResult)
        {
            return LoadFarmGroups(lookupFarmGroupFilter, null, out businessResult);
        }

        /// <summary>
        /// Returns null when the query text could not be built, when the threshold lookup fails or
        /// when the threshold is exceeded; otherwise a collection, possibly empty. Errors and the
        /// too-many-items warning are reported in businessResult.
        /// </summary>
        public static LookupFarmGroupCollection LoadFarmGroups(LookupFarmGroupFilter lookupFarmGroupFilter, ConnectBase connect, out BusinessResult businessResult)
        {
            LookupFarmGroupCollection result = null;
            LookupFarmGroup currentFarmGroup = null;

            businessResult = new BusinessResult();

            // Both the filter and its LoadingLevel are checked before any database work.
            ParameterHelper.CheckNullParameter(lookupFarmGroupFilter, "lookupFarmGroupFilter");
            ParameterHelper.CheckNullParameter(lookupFarmGroupFilter.LoadingLevel, "LoadingLevel");

            // These levels read only by id, so IdsToLoad must be given; the Filter level likewise
            // needs the typed value that feeds @FilterValue.
            if (lookupFarmGroupFilter.LoadingLevel is LoadingLevel.ViewData or LoadingLevel.Definition)
            {
                ParameterHelper.CheckNullParameter(lookupFarmGroupFilter.IdsToLoad, "IdsToLoad");
            }

            if (lookupFarmGroupFilter.LoadingLevel == LoadingLevel.Filter)
            {
                ParameterHelper.CheckNullParameter(lookupFarmGroupFilter.FilterValue, "FilterValue");
            }

            // The session receives businessResult so database errors are recorded there.
            using (DataAccessSession<SqlDataExceptionHandlerFarmGroup> session = new DataAccessSession<SqlDataExceptionHandlerFarmGroup>(connect, businessResult))
            {
                // Creation de la requete de chargement des exploitations adaptée en fonction des droits
                BusinessResult<string> getLookupQueryResult = GetLoadFarmGroupsQuery(lookupFarmGroupFilter, session.Connection);
                // Merging makes a rights lookup failure stop the load before any command is
                // created.
                businessResult.Merge(getLookupQueryResult);
                if (businessResult.IsSuccess)
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(getLookupQueryResult.Value))
                    {
                        // Parameters are bound from the same filter that shaped the query text, so
                        // both see the same conditions.
                        AddLoadFarmGroupParameters(command, lookupFarmGroupFilter);

                        int thresholdValue = 0;

                        BusinessResult getThresholdResult = new BusinessResult();
                        // The threshold is read before the query runs so that the reader loop can
                        // stop as soon as the limit is passed.
                        thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.LookupSize, session.Connection, getThresholdResult);
                        businessResult.Merge(getThresholdResult);

                        if (businessResult.IsSuccess)
                        {
                            using (DataAccessReaderResult reader = command.ExecuteReader())
                            {
                                result = new LookupFarmGroupCollection();

                                // With RespectThreshold true, a row is kept while the collection
                                // holds no more than thresholdValue items: with a threshold of
                                // 100, rows 1 to 101 are added and reading row 102 discards the
                                // whole collection. With RespectThreshold false every row is kept.
                                while (reader.Read())
                                {
                                    // Test if number of results is too high, null set the result, add business violation and exit.
                                    if ((lookupFarmGroupFilter.RespectThreshold == false) || (result.Count <= thresholdValue))
                                    {
                                        currentFarmGroup = new LookupFarmGroup();
                                        currentFarmGroup.Id = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                        currentFarmGroup.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                        currentFarmGroup.CityName = SqlQueryService.GetStringFromDataReader(reader, "CityName");
                                        currentFarmGroup.NationalIdentification = SqlQueryService.GetStringFromDataReader(reader, "NationalIdentification");
                                        currentFarmGroup.CompanyId = SqlQueryService.GetGuidFromDataReader(reader, "CompanyId");
                                        // The value read with 0 as the default argument of
                                        // GetValue is cast straight to OrganismClientKinds.
                                        currentFarmGroup.OrganismClientKind = (OrganismClientKinds)reader.GetValue("OrganismClientKindId", 0);
                                        currentFarmGroup.CustomerId = SqlQueryService.GetStringFromDataReader(reader, "CustomerId");

                                        result.Add(currentFarmGroup);
                                    }
                                    else
                                    {
                                        // Callers get no partial list: the collection is dropped
                                        // and a warning-level HasTooManyItems violation is
                                        // recorded instead.
                                        result = null;
                                        businessResult.Violations.Add(BusinessErrorKinds.Lookup.HasTooManyItems, BusinessViolationLevel.Warning, "Common.Message.HasTooManyItems");
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Complete is called only on success, after the reader and command have been
                    // disposed.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }

        private static void AddLoadFarmGroupParameters(DataAccessCommand command, LookupFarmGroupFilter lookupFarmGroupFilter)
        {
            // Clearing first leaves the list made only of what this filter needs.
            command.Parameters.Clear();

            // DomainId
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            // UserId
            command.Parameters.Add(SqlQueryService.CreateCurrentUserIdParameter());

            // SyncBasketFarmGroupIds
            SqlQueryService.AddGuidTableIfNotNullOrEmpty(command.Parameters, "@SyncBasketFarmGroupIds", lookupFarmGroupFilter.SyncBasketFarmGroupIds);

            // Criteria parameters are bound only at the Filter and Load levels, the only levels
            // whose query contains those clauses; the sync basket table above is bound at every
            // level, like its clause.
            if (lookupFarmGroupFilter.LoadingLevel is LoadingLevel.Filter or LoadingLevel.Load)
            {
                SqlQueryService.AddGuidTableIfNotNullOrEmpty(command.Parameters, "@SelectedKeys", lookupFarmGroupFilter.SelectedKeys);

                SqlQueryService.AddGuidTableIfNotNullOrEmpty(command.Parameters, "@FarmIds", lookupFarmGroupFilter.FarmIds);

                SqlQueryService.AddGuidTableIfNotNullOrEmpty(command.Parameters, "@FarmGroupIds", lookupFarmGroupFilter.FarmGroupIds);

                SqlQueryService.AddGuidTableIfNotNullOrEmpty(command.Parameters, "@CompanyIds", lookupFarmGroupFilter.CompanyIds);

                SqlQueryService.AddGuidTableIfNotNullOrEmpty(command.Parameters, "@CompanyLaborIds", lookupFarmGroupFilter.CompanyLaborIds);

                SqlQueryService.AddContainStringIfNotNullOrEmpty(command.Parameters, "@FarmName", lookupFarmGroupFilter.FarmName);

                SqlQueryService.AddContainStringIfNotNullOrEmpty(command.Parameters, "@FarmNationalIdentification", lookupFarmGroupFilter.FarmNationalIdentification);

                SqlQueryService.AddContainStringIfNotNullOrEmpty(command.Parameters, "@FarmCode", lookupFarmGroupFilter.FarmCode);

                SqlQueryService.AddContainStringIfNotNullOrEmpty(command.Parameters, "@FarmPACIdentification", lookupFarmGroupFilter.FarmPACIdentification);

                SqlQueryService.AddContainStringIfNotNullOrEmpty(command.Parameters, "@Name", lookupFarmGroupFilter.Name);

                if (lookupFarmGroupFilter.LoadingLevel == LoadingLevel.Filter)
                {
                    command.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupFarmGroupFilter.FilterValue));
                }

                if (lookupFarmGroupFilter.CompanyIds?.Count > 0 || lookupFarmGroupFilter.CompanyLaborIds?.Count > 0)
                {
                    // @CompanyKindId is needed by both the company and the labor clauses, so it is
                    // added once when either list is non-empty; the CTA kind's string value is
                    // parsed as an invariant-culture integer.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@CompanyKindId", Convert.ToInt32(CompanyKind.CTA.StringValueOf(), CultureInfo.InvariantCulture)));
                }

                if (lookupFarmGroupFilter.CityIds?.Count > 0)
                {
                    // Each CityIds item is turned into a Guid with new Guid before being bound as
                    // a table; an item the constructor cannot convert makes it throw.
                    SqlQueryService.AddGuidTableIfNotNullOrEmpty(command.Parameters, "@CityIds", lookupFarmGroupFilter.CityIds.Select(item => new Guid(item)));
                }
            }
            else
            {
                // Other levels bind only @IdsToLoad, the one table their query can reference
                // besides the sync basket.
                SqlQueryService.AddGuidTableIfNotNullOrEmpty(command.Parameters, "@IdsToLoad", lookupFarmGroupFilter.IdsToLoad);
            }
        }
    }
}
