/*
 * Builds and runs the farm lookup queries for the third-party loading service, plus two light
 * id-to-name loaders for farms and farm groups. LoadFarms validates the filter, asks LoadFarmQuery
 * for the SQL text, reads the row-count threshold, runs the command and maps each row to a
 * LookupFarm, then attaches OAD phyto URLs in a second batch call. LoadFarmQuery starts from a
 * domain-scoped SELECT and appends AND clauses through the AddFarmParameterQuery overloads and
 * AddThirdParentFilterQuery. The SQL names parameters such as @DomainId, @UserId and the table
 * parameters, and LoadFarms adds their values from LoadFarmCommandParameters. Each step merges its
 * violations into one BusinessResult, and a violation stops the steps after it.
 */
#nullable enable

using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Text;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using Lanlavik.PV.Core;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.OAD;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Third
{

    /// <summary>
    /// Classe représentant le service de chargement des tiers
    /// </summary>
    public partial class LoadThirdService : ServiceBase, ILoadThirdService
    {

        #region ILoadThirdService Members

        /// <summary>
        /// Retourne la liste des ThirdKind des tiers
        /// </summary>
        /// <param name="thirds">la liste des tiers pour lesquels on veut récupérer la liste des ThirdKind</param>
        /// <returns>la liste des ThirdKind</returns>
        public BusinessResult<LookupThirdCollection> GetThirdKinds(LookupThirdCollection? thirds)
        {
            // Passes a null connection, so LoadThirdKinds is left to open or resolve its own
            // connection.
            return ThirdDalService.LoadThirdKinds(thirds, null);
        }

        #endregion



        /// <summary>
        /// Chargement simplifié des fermes
        /// </summary>
        /// <param name="ids">Liste des ids des fermes</param>
        /// <param name="connect">Connexion à la BD</param>
        /// <returns>La liste des fermes chargées</returns>
        public static BusinessResult<LookupFarmCollection> LoadSimpleFarms(IEnumerable<System.Guid> ids, ConnectBase connect)
        {
            // The result starts with an empty collection, so a failed lookup still returns a
            // non-null list alongside its violations.
            var businessResult = new BusinessResult<LookupFarmCollection>
            {
                Value = new LookupFarmCollection()
            };
            // A farm row shares its key with its PV.Third row, so the farm's display name is read
            // from PV.Third.Name through the join. The result maps each requested FarmId to that
            // name.
            var dico = new CommonRuleService().GetValues<System.Guid, string>(
                ids,
                "PV.Farm",
                "FarmId",
                "PV.Third.Name",
                new List<string> { "PV.Third ON PV.Third.Id = PV.Farm.FarmId" },
                DataKinds.Temporal,
                connect,
                businessResult);
            // The collection is filled only when GetValues succeeded; otherwise the caller gets
            // the empty list and the violations recorded in businessResult.
            if (dico != null && businessResult.IsSuccess)
            {
                foreach (var kvp in dico)
                {
                    // Items follow the dictionary's enumeration order, which is not necessarily
                    // the order of the input ids.
                    businessResult.Value.Add(new LookupFarm { Id = kvp.Key, Name = kvp.Value });
                }
            }

            return businessResult;

        }

        /// <summary>
        /// Chargement simplifié des groupes de fermes
        /// </summary>
        /// <param name="ids">Liste des ids des groupes de fermes</param>
        /// <param name="connect">Connexion à la BD</param>
        /// <returns>La liste des groupes de fermes chargées</returns>
        public static BusinessResult<LookupFarmGroupCollection> LoadSimpleFarmGroups(IEnumerable<System.Guid> ids, Connect? connect)
        {
            // Same pattern as LoadSimpleFarms, but it takes the concrete Connect type, which may
            // be null.
            var businessResult = new BusinessResult<LookupFarmGroupCollection>
            {
                Value = new LookupFarmGroupCollection()
            };

            // Farm groups keep their own Name column, so no join list is passed (null).
            var dico = new CommonRuleService().GetValues<System.Guid, string>(
                ids,
                "PV.FarmGroup",
                "Id",
                "Name",
                null,
                DataKinds.Temporal,
                connect,
                businessResult);
            // On failure the empty collection is returned with the violations.
            if (dico != null && businessResult.IsSuccess)
            {
                foreach (var kvp in dico)
                {
                    businessResult.Value.Add(new LookupFarmGroup { Id = kvp.Key, Name = kvp.Value });
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Returns the SQL text in businessResult.Value. Value is set only when the rights lookup
        /// raised no violation; otherwise it stays unset and the caller must check the violations.
        /// </summary>
        private static BusinessResult<string> LoadFarmQuery(LookupFarmFilter lookupFarmFilter,
            ConnectBase connect)
        {
            BusinessResult<string> businessResult = new BusinessResult<string>();

            // The current third's all-farm-group-rights flag decides which rights clause
            // AddThirdParentFilterQuery adds, so it is read before any SQL is built.
            var hasAllFarmGroupRights = ComputeRightDalService.GetCurrentThirdHasAllFarmGroupRightsValue(connect, businessResult);
            var query = new StringBuilder();
            if (!businessResult.HasViolations())
            {
                // Base query: farms, their farm group and their third row, all in @DomainId. The
                // city is a left join, so a farm with no city is kept, and a city matches only in
                // the current domain or in @LanlavikDomainId.
                query.AppendLine(@" SELECT PV.Farm.FarmId as FarmId,
                                                PV.Third.Name as Name,
                                                PV.Third.NationalIdentification as Nationalidentification,
                                                PV.Third.CityId as CityId,
                                                PV.City.Name as CityRefName,
                                                PV.Farm.JuridicalStatusId as JuridicalStatusId,
                                                PV.Farm.FarmGroupId as FarmGroupId,
                                                PV.FarmGroup.CompanyId as CompanyId,
                                                PV.Farm.Code as FarmCode,
                                                PV.Farm.AspectId,
                                                PV.FarmGroup.Name as FarmGroupName,
                                                PV.Farm.PACIdentification as FarmPACIdentification,
                                                PV.Farm.IsBioProduction as FarmIsBioProduction,
                                                PV.Farm.PurchaseFarmId as PurchaseFarmId,
                                                PV.Farm.PurchaseFarmIdLastChange as PurchaseFarmIdLastChange
                                        FROM PV.Farm 
                                        INNER JOIN PV.FarmGroup ON (PV.Farm.FarmGroupId = PV.FarmGroup.Id AND PV.FarmGroup.DomainId = PV.Farm.DomainId)
                                        INNER JOIN PV.Third ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)
                                        LEFT OUTER JOIN PV.City ON PV.City.Id = PV.Third.CityId
                                        WHERE PV.Farm.DomainId = @DomainId
                                        AND PV.Third.DomainId = @DomainId
                                        AND (PV.City.Id IS NULL OR PV.City.DomainId IN (@DomainId, @LanlavikDomainId))");

                // When SyncBasketFarmGroupIds is non-empty, that farm-group list replaces the
                // user-rights clause entirely. Only an empty or null list falls back to
                // AddThirdParentFilterQuery.
                if (!AddFarmParameterQuery(query, lookupFarmFilter.SyncBasketFarmGroupIds, "PV.Farm.FarmGroupId", "@SyncBasketFarmGroupIds"))
                {
                    // This call may add a violation, for example when the moral third kind cannot
                    // be read, which is why violations are checked again below.
                    AddThirdParentFilterQuery(connect, businessResult, hasAllFarmGroupRights, query);
                }

                // After a rights violation, no further filters are appended, but the semicolon and
                // Value are still set below.
                if (!businessResult.HasViolations())
                {
                    // At the Animators level the @FarmIds restriction is skipped; the later
                    // @IdsToLoad clause still applies when IdsToLoad is non-empty.
                    if (lookupFarmFilter.LoadingLevel != LoadingLevel.Animators)
                    {
                        if (lookupFarmFilter.IdsToLoad.IsNotNullOrEmpty())
                        {
                            // Any other level with non-empty IdsToLoad gets this clause. It is in
                            // addition to the @IdsToLoad clause added further down for the same
                            // list.
                            query.AppendLine(" AND PV.Farm.FarmId IN (SELECT Id from @FarmIds) ");
                        }
                    }

                    // NameFilter adds a LIKE on the third name, followed by the collation clause
                    // from SqlQueryService. LoadFarms has already rejected a null FilterValue for
                    // this level.
                    if (lookupFarmFilter.LoadingLevel == LoadingLevel.NameFilter)
                    {
                        query.AppendLine(" AND PV.Third.Name LIKE @FilterValue ");
                        query.Append(SqlQueryService.GetCollate());
                    }
                    // Each optional criterion adds one AND clause only when it has content.
                    // Collections become IN (SELECT Id FROM @param) against a table parameter, and
                    // strings become LIKE with the collation, through whichever overload matches
                    // the property's type.
                    AddFarmParameterQuery(query, lookupFarmFilter.CompanyIds, "PV.FarmGroup.CompanyId", "@CompanyIds");
                    AddFarmParameterQuery(query, lookupFarmFilter.CityIds, "PV.Third.CityId", "@CityIds");
                    AddFarmParameterQuery(query, lookupFarmFilter.FarmGroupName, "PV.FarmGroup.Name", "@FarmGroupName");
                    AddFarmParameterQuery(query, lookupFarmFilter.Name, "PV.Third.Name", "@Name");
                    AddFarmParameterQuery(query, lookupFarmFilter.NationalIdentification, "PV.Third.NationalIdentification", "@NationalIdentification");
                    AddFarmParameterQuery(query, lookupFarmFilter.PACIdentification, "PV.Farm.PACIdentification", "@PACIdentification");
                    AddFarmParameterQuery(query, lookupFarmFilter.Code, "PV.Farm.Code", "@Code");


                    // Limits farms to farm groups reachable by the given company-labor thirds. It
                    // is the UNION of three sets: all farm groups when a listed third has
                    // all-group rights and belongs to a company of kind @CompanyKindId; groups of
                    // the companies of listed thirds with all-group rights; and groups linked
                    // directly through Third_FarmGroup.
                    if (lookupFarmFilter.CompanyLaborIds.IsNotNullOrEmpty())
                    {
                        query.AppendLine(@" AND PV.Farm.FarmGroupId IN (
                                                    SELECT PV.Farm.FarmGroupId
                                                    FROM PV.Farm
                                                    WHERE EXISTS (
                                                    SELECT 1
                                                    FROM PV.Third
                                                    INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.CompanyLabor.DomainId = PV.Third.DomainId)
                                                    INNER JOIN PV.Company ON (PV.Company.CompanyId = PV.CompanyLabor.CompanyId AND PV.Company.DomainId = PV.Third.DomainId)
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
                                                            INNER JOIN PV.CompanyLabor ON (PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.CompanyLabor.DomainId = PV.Third.DomainId)
                                                            WHERE PV.Third.HasAllFarmGroupRights = 1
                                                            AND PV.Third.Id IN (SELECT Id FROM @CompanyLaborIds)
                                                            AND PV.Third.DomainId = @DomainId)
                                                    AND PV.FarmGroup.DomainId = @DomainId

                                                        UNION 

                                                    SELECT PV.Third_FarmGroup.FarmGroupId
                                                    FROM PV.Third_FarmGroup
                                                    WHERE PV.Third_FarmGroup.ThirdId IN (SELECT Id FROM @CompanyLaborIds)
                                                    AND PV.Third_FarmGroup.DomainId = @DomainId
                                                    )");
                    }

                    // Explicit farm ids and farm group ids restrict the result further when
                    // supplied.
                    AddFarmParameterQuery(query, lookupFarmFilter.IdsToLoad, "PV.Farm.FarmId", "@IdsToLoad");
                    AddFarmParameterQuery(query, lookupFarmFilter.FarmGroupIds, "PV.Farm.FarmGroupId", "@FarmGroupIds");
                    // Keeps only farms that have at least one plot carrying one of the requested
                    // specifications. The EXISTS stays open so the harvest-year condition can join
                    // it before it is closed.
                    if (lookupFarmFilter.SpecificationIds.IsNotNullOrEmpty())
                    {
                        query.AppendLine(@" AND EXISTS (
	                                            SELECT 1 FROM PV.Plot P 
	                                            JOIN PV.Specification_Plot SP ON P.Id = SP.PlotId AND P.DomainId = SP.DomainId
	                                            WHERE P.FarmId = PV.Farm.FarmId
	                                            AND P.DomainId = PV.Farm.DomainId
	                                            AND SP.SpecificationId IN (SELECT Id FROM @SpecificationIds) ");

                        // The harvest year narrows only the plot subquery and has no effect when
                        // SpecificationIds is empty.
                        if (!lookupFarmFilter.HarvestYearId.IsNullOrEmpty())
                        {
                            query.AppendLine(" AND P.HarvestYearId = @HarvestYearId ");
                        }

                        // Closes the EXISTS opened above; it must come after the optional
                        // harvest-year line.
                        query.Append(")");
                    }

                }
                // Terminates the statement, whether or not the optional filters were appended.
                query.Append(";");
                businessResult.Value = query.ToString();
            }

            return businessResult;
        }

        /// <summary>
        /// Appends the rights clause for the current user. With full farm-group rights (flag 1),
        /// the scope depends on the moral third the user is attached to. Any other flag value
        /// limits farms to groups linked to the user through Third_FarmGroup.
        /// </summary>
        private static void AddThirdParentFilterQuery(ConnectBase connect, BusinessResult<string> businessResult, short hasAllFarmGroupRights, StringBuilder stringBuilder)
        {
            if (hasAllFarmGroupRights == 1)
            {
                // Reading the kind may add a violation, in which case no clause is appended here.
                var thirdKind = ComputeRightDalService.GetCurrentUserAttachedMoralThirdKind(connect, businessResult);
                if (!businessResult.HasViolations())
                {
                    // A kind not listed in this switch appends nothing, so the query then stays
                    // limited only by domain and the other filters.
                    switch (thirdKind)
                    {
                        case MoralThirdKind.CompanyLabor:
                            // Company labor: the farm group's company must equal the user's
                            // company-labor company. The '=' form expects that subquery to return
                            // at most one row.
                            stringBuilder.AppendLine(@" AND PV.FarmGroup.CompanyId = 
                                                            (SELECT PV.CompanyLabor.CompanyId
                                                                FROM PV.CompanyLabor
                                                                INNER JOIN PV.Third ON (PV.Third.Id = PV.CompanyLabor.CompanyLaborId AND PV.Third.DomainId = PV.CompanyLabor.DomainId)
                                                                WHERE PV.Third.UserId = @UserId
                                                                AND PV.CompanyLabor.DomainId = @DomainId) ");
                            break;
                        case MoralThirdKind.Company:
                            // Company: every farm group whose company exists in the current
                            // domain.
                            stringBuilder.AppendLine(@" AND PV.FarmGroup.CompanyId IN 
                                                            (SELECT PV.Company.CompanyId
                                                                FROM PV.Company
                                                                WHERE PV.Company.DomainId = @DomainId) ");
                            break;
                        case MoralThirdKind.FarmLabor:
                            // Farm labor: only the single farm group tied to the user's farm-labor
                            // row, again compared with '='.
                            stringBuilder.AppendLine(@" AND PV.Farm.FarmGroupId = 
                                                            (SELECT PV.FarmLabor.FarmGroupId
                                                                FROM PV.FarmLabor
                                                                INNER JOIN PV.Third ON (PV.Third.Id = PV.FarmLabor.FarmLaborId AND PV.Third.DomainId = PV.FarmLabor.DomainId)
                                                                WHERE PV.Third.UserId = @UserId
                                                                AND PV.FarmLabor.DomainId = @DomainId) ");
                            break;
                    }
                }
            }
            else
            {
                // Restricts farms to those whose farm group is linked to a third owned by @UserId
                // in this domain.
                stringBuilder.AppendLine(@" AND PV.Farm.FarmId IN 
                                                (SELECT PV.Farm.FarmId
                                                            FROM PV.Farm
                                                            INNER JOIN PV.Third_FarmGroup ON (PV.Third_FarmGroup.FarmGroupId = PV.Farm.FarmGroupId AND PV.Third_FarmGroup.DomainId = PV.Farm.DomainId)
                                                            INNER JOIN PV.Third ON (PV.Third.Id = PV.Third_FarmGroup.ThirdId AND PV.Third.DomainId = PV.Farm.DomainId)
                                                            WHERE PV.Third.UserId = @UserId
                                                            AND PV.Farm.DomainId = @DomainId) ");
            }
        }

        /// <summary>
        /// String-collection overload: adds an IN against a table parameter when the list has
        /// items. It reports nothing back.
        /// </summary>
        private static void AddFarmParameterQuery(StringBuilder stringBuilder, IEnumerable<string>? ids, string tableName, string paramName)
        {
            if (ids.IsNotNullOrEmpty())
            {
                stringBuilder.AppendLine($" AND {tableName} IN (SELECT Id FROM {paramName})");
            }
        }

        /// <summary>
        /// Guid overload: same clause, but it returns whether the clause was added, which lets the
        /// sync-basket check choose between it and the rights filter.
        /// </summary>
        private static bool AddFarmParameterQuery(StringBuilder stringBuilder, IEnumerable<Guid>? ids, string tableName, string paramName)
        {
            if (ids.IsNotNullOrEmpty())
            {
                stringBuilder.AppendLine($" AND {tableName} IN (SELECT Id FROM {paramName})");
                return true;
            }
            return false;

        }

        /// <summary>
        /// Text overload: null, empty or whitespace-only values add nothing. Otherwise it adds a
        /// LIKE, with the collation text appended right after it.
        /// </summary>
        private static void AddFarmParameterQuery(StringBuilder stringBuilder, string? parameter, string tableName, string paramName)
        {
            if (!string.IsNullOrWhiteSpace(parameter))
            {
                stringBuilder.AppendLine($" AND {tableName} LIKE {paramName} ");
                stringBuilder.Append(SqlQueryService.GetCollate());
            }
        }


        #region ILoadThirdService Members


        /// <summary>
        /// Charge la liste des exploitations d'un tiers en fonction d'un filtre
        /// </summary>
        /// <param name="lookupFarmFilter">Filtre de chargement</param>
        /// <param name="businessResult">Résultat du traitement</param>
        /// <returns>La liste des exploitations</returns>
        public LookupFarmCollection LoadFarms(LookupFarmFilter lookupFarmFilter, out BusinessResult businessResult)
        {
            // Instance entry point; passing a null connection lets the DataAccessSession supply
            // one.
            return LoadFarms(lookupFarmFilter, null, out businessResult);
        }


        /// <summary>
        /// Charge la liste des exploitations d'un tiers en fonction d'un filtre
        /// </summary>
        /// <param name="lookupFarmFilter">Filtre de chargement</param>
        /// <param name="businessResult">Résultat du traitement</param>
        /// <returns>La liste des exploitations</returns>
        public static LookupFarmCollection LoadFarms(LookupFarmFilter lookupFarmFilter, ConnectBase? connect, out BusinessResult businessResult)
        {
            // Argument checks run before any session is opened, so a missing filter or loading
            // level fails fast.
            ParameterHelper.CheckNullParameter(lookupFarmFilter, nameof(lookupFarmFilter));
            ParameterHelper.CheckNullParameter(lookupFarmFilter.LoadingLevel, "lookupFarmFilter.LoadingLevel");
            // ParentFilter and SimpleIdFilter require IdsToLoad to be present.
            if (lookupFarmFilter.LoadingLevel is LoadingLevel.ParentFilter or LoadingLevel.SimpleIdFilter)
            {
                ParameterHelper.CheckNullParameter(lookupFarmFilter.IdsToLoad, "lookupFarmFilter.IdsToLoad");
            }

            if (lookupFarmFilter.LoadingLevel == LoadingLevel.NameFilter)
            {
                ParameterHelper.CheckNullParameter(lookupFarmFilter.FilterValue, "lookupFarmFilter.FilterValue");
            }

            // Stays null when the query build or the threshold read fails, so callers must handle
            // a null return as well as the violations.
            LookupFarmCollection? lookupFarmCollection = null;
            businessResult = new BusinessResult();

            // The session owns the connection and is completed only on success or in the
            // too-many-items case below; early returns leave it uncompleted.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, businessResult))
            {
                // The query is built on the session's connection so the rights lookups share it.
                var queryLoadFarmResult = LoadFarmQuery(lookupFarmFilter, session.Connection);
                businessResult.Merge(queryLoadFarmResult);
                if (businessResult.HasViolations())
                {
                    return lookupFarmCollection;
                }

                // The threshold caps how many farms may be read; a threshold read failure ends the
                // load with a null result.
                var thresholdValue = 0;
                if (lookupFarmFilter.RespectThreshold)
                {
                    var businessResultThreshold = new BusinessResult();
                    thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.MaxLookupFarm, session.Connection, businessResultThreshold);
                    businessResult.Merge(businessResultThreshold);
                    if (businessResult.HasViolations())
                    {
                        return lookupFarmCollection;
                    }
                }
                else
                {
                    // Without RespectThreshold the limit is int.MaxValue, so the count check below
                    // never trips.
                    thresholdValue = int.MaxValue;
                }

                using (var command = session.CreateSqlCommand(queryLoadFarmResult.Value!))
                {
                    // Parameter values come from the filter and are bound to the names used in the
                    // SQL text.
                    foreach (var parameter in LoadFarmCommandParameters(lookupFarmFilter))
                    {
                        command.Parameters.Add(parameter);
                    }
                    using (var dataAccessReaderResult = command.ExecuteReader())
                    {
                        lookupFarmCollection = new LookupFarmCollection { };
                        while (dataAccessReaderResult.Read())
                        {
                            // The count is checked before each row is added, so up to threshold +
                            // 1 rows are accepted. With a threshold of 2, rows 1 to 3 are added
                            // (count 0, 1, 2 is not above 2); on row 4 the count is 3 and the load
                            // fails.
                            if (lookupFarmCollection.Count > thresholdValue)
                            {
                                // Exceeding the limit is a Critical violation and the partial list
                                // is discarded.
                                businessResult.Violations.Add(BusinessErrorKinds.Lookup.HasTooManyItems,
                                    level: BusinessViolationLevel.Critical,
                                    messageCode: "Common.Message.HasTooManyItems");
                                // The session is completed even though null is returned.
                                session.Complete();
                                return null;
                            }

                            var lookupFarm = new LookupFarm();
                            lookupFarm.Id = dataAccessReaderResult.GetGuidFromDataReader("FarmId");
                            lookupFarm.FarmGroupId = dataAccessReaderResult.GetGuidFromDataReader("FarmGroupId");
                            lookupFarm.CompanyId = dataAccessReaderResult.GetGuidFromDataReader("CompanyId");
                            lookupFarm.Name = dataAccessReaderResult.GetStringFromDataReader("Name");
                            lookupFarm.NationalIdentification = dataAccessReaderResult.GetStringFromDataReader("NationalIdentification");
                            lookupFarm.CityId = dataAccessReaderResult.GetGuidFromDataReader("CityId");
                            lookupFarm.CityName = dataAccessReaderResult.GetStringFromDataReader("CityRefName");
                            lookupFarm.FarmGroupName = dataAccessReaderResult.GetStringFromDataReader("FarmGroupName");
                            lookupFarm.PACIdentification = dataAccessReaderResult.GetStringFromDataReader("FarmPACIdentification");
                            // The integer status is turned into its invariant-culture string and
                            // then parsed as a JuridicalStatusKinds value by that string.
                            lookupFarm.JuridicalStatusId = dataAccessReaderResult.GetInt32FromDataReader("JuridicalStatusId").ToString(System.Globalization.CultureInfo.InvariantCulture).EnumValueOf<JuridicalStatusKinds>();
                            lookupFarm.FarmCode = dataAccessReaderResult.GetStringFromDataReader("FarmCode");
                            // Starts each farm with an empty URL list; the batch OAD load below
                            // replaces it only for farms that have entries.
                            lookupFarm.OADPhytoUrls = [];
                            // Bio production is read as a small integer rather than a boolean.
                            lookupFarm.IsBioProduction = dataAccessReaderResult.GetSmallIntFromDataReader("FarmIsBioProduction");
                            lookupFarm.PurchaseFarmId = dataAccessReaderResult.GetNullableGuidFromDataReader("PurchaseFarmId");
                            lookupFarm.PurchaseFarmIdLastChange = dataAccessReaderResult.GetNullableValue<DateTime>("PurchaseFarmIdLastChange");
                            // Only the aspect id is loaded; the rest of the Aspect object is left
                            // at its defaults.
                            lookupFarm.Aspect = new Aspect { Id = dataAccessReaderResult.GetGuidFromDataReader("AspectId") };
                            lookupFarmCollection.Add(lookupFarm);
                        }
                    }
                }



                // One batch call loads the OAD phyto URLs for every loaded farm id, keyed by farm
                // id. Its errors are added to businessResult.
                var oadPhytoTable = OADPhytoValidatingDalService.LoadOADPhytoUrl(
                    lookupFarmCollection.Select(item => item.Id).ToList(),
                    businessResult,
                    session.Connection);

                // Farms missing from the table keep their empty URL list.
                foreach (var farm in lookupFarmCollection.Where(farm => oadPhytoTable.ContainsKey(farm.Id)))
                {
                    farm.OADPhytoUrls = oadPhytoTable[farm.Id];
                }

                // The session is completed only when no step, the OAD load included, recorded a
                // failure.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The collection is returned even when the OAD load failed, so callers should check
            // businessResult alongside it.
            return lookupFarmCollection;
        }


        #endregion
    }

}
