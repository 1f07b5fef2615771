/*
 * Reads lookup data from SQL Server for company labors, companies, farm groups, farms and
 * juridical statuses, and builds a SQL fragment that selects farms affected by a burying delay.
 * Each Get* method first checks a dictionary owned by the caller, which can be reused across
 * calls. On a miss it loads the one id through a filter and adds the result to that dictionary.
 * LoadCompanyLabors gets its SQL text from CompanyLaborQuery and then binds only the parameters
 * that this text uses, so both methods must be changed together. SqlExceptions are passed to a
 * handler that records them in a BusinessResult instead of rethrowing.
 */
namespace Lanlavik.PV.Core.Third
{
    using Lanlavik.Data;
    using Lanlavik.ServiceModel;
    using Lanlavik.PV.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Progiciel.Data;
    using System.Data;
    using Lanlavik.PV.Common.DalTools;
    using Microsoft.Data.SqlClient;
    using Lanlavik.PV.Common.Third.Company;
    using System.ServiceModel;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common.Third.CompanyLabor;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Core.Third.CompanyLabor;

    public partial class LoadThirdService : ServiceBase, ILoadThirdService
    {
        /// <summary>
        /// Le champ Rémanence des apports est concernée par la bénéfice des 20% dans le calcul des prescriptions minérales.
        /// </summary>
        /// <returns>Farm ids</returns>
        private static string GetFarmIdsAffectedByBuryingDelayQuery()
        {
            #region SQL

            // The returned predicate refers to PV.Farm.FarmId, so the query it is appended to must
            // include PV.Farm. That query must also bind @DomainId, @AdviceKindId and a table
            // parameter @BurryingDelayIds with an Id column. The first branch matches farms whose
            // fertilisation plots belong to an open advice of the given kind that has an action
            // with one of those delays. The second branch matches actions with no advice that
            // reach a plot through its support. UNION merges the two lists of farm ids.
            return @" ( PV.Farm.FarmId IN (
                                       (SELECT PV.Plot.FarmId 
                                        FROM PV.Plot
                                        INNER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId 
                                            AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
                                        INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId 
                                            AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId 
                                            AND PV.FertiPlot.FarmId = PV.Advice.FarmId 
                                            AND PV.Advice.IsClosed <> 1
                                            AND PV.Advice.AdviceKindId = @AdviceKindId)		                                             
                                        INNER JOIN PV.Action ON PV.Action.AdviceId = PV.Advice.Id 
                                            AND PV.Action.DomainId = PV.Advice.DomainId 
                                            AND PV.Action.BurryingDelayId IN (SELECT Id FROM @BurryingDelayIds) 
                                        WHERE PV.Plot.DomainId = @DomainId)

                                        UNION

                                        (SELECT PV.Plot.FarmId 
                                            FROM PV.Plot
                                            INNER JOIN PV.ActionSupport ON (PV.Plot.SupportId = PV.ActionSupport.SupportId 
                                                AND PV.Plot.DomainId = PV.ActionSupport.DomainId)		                                             
                                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND 
                                                PV.Action.DomainId = PV.ActionSupport.DomainId AND
                                                PV.Action.BurryingDelayId IN (SELECT Id FROM @BurryingDelayIds)  AND
                                                PV.Action.AdviceId is null)  
                                            WHERE PV.Plot.DomainId = @DomainId)
                                        ) 
                        ) ";

            #endregion
        }

        #region Company labors

        /// <summary>
        /// Méthode permettant de récuperer un responsable à partir de son id.
        /// </summary>
        /// <param name="companyLaborId">Identifiant du responsable.</param>
        /// <param name="memorizedCompanyLabors">paquet de responsables.</param>
        /// <returns>BusinessResult contenant le responsable récupéré.</returns>
        public LookupCompanyLabor GetCompanyLabor(Guid companyLaborId, Dictionary<Guid, LookupCompanyLabor> memorizedCompanyLabors)
        {            
            ParameterHelper.CheckNullParameter(companyLaborId, "companyLaborId");
            ParameterHelper.CheckNullParameter(memorizedCompanyLabors, "memorizedCompanyLabors");
            // The dictionary is shared across calls, so later lookups of the same id skip the
            // database.
            memorizedCompanyLabors.TryGetValue(companyLaborId, out LookupCompanyLabor lookupCompanyLabor);
            if (lookupCompanyLabor != null)
            {
                return lookupCompanyLabor;
            }
            // With the Item loading level the visibility filter in CompanyLaborQuery is not
            // applied, so hidden labors can still be fetched by id. IdsToLoad adds the clause that
            // limits the query to this single id.
            LookupCompanyLaborFilter lookupCompanyLaborFilter = new LookupCompanyLaborFilter
            {
                LoadingLevel = LoadingLevel.Item,
                IdsToLoad = new HashSet<Guid>() { companyLaborId }
            };
            BusinessResult<LookupCompanyLaborCollection> loadResult = LoadCompanyLabors(lookupCompanyLaborFilter);
            // If the load fails or finds no row, nothing is cached and null is returned, so a
            // later call for the same id runs the query again.
            if (loadResult.IsSuccess && loadResult.Value.IsNotNullOrEmpty())
            {
                // Rows are ordered by FirstName, so when several rows come back the one with the
                // alphabetically first name is kept.
                lookupCompanyLabor = loadResult.Value.First();
                memorizedCompanyLabors.Add(companyLaborId, lookupCompanyLabor);
            }            
            return lookupCompanyLabor;
        }

        /// <summary>
        /// Charger un responsable.
        /// </summary>
        /// <param name="lookupCompanyLaborFilter">filtre: voir possibilités</param>
        /// <returns>BusinessResult contenant la liste des responsables chargés.</returns>
        public BusinessResult<LookupCompanyLaborCollection> LoadCompanyLabors(LookupCompanyLaborFilter lookupCompanyLaborFilter)
        {
            // This result is what the SQL exception handler writes errors into. It is returned
            // even when the query fails.
            BusinessResult<LookupCompanyLaborCollection> businessResult = new BusinessResult<LookupCompanyLaborCollection>();
            ParameterHelper.CheckNullParameter(lookupCompanyLaborFilter, "lookupCompanyLaborFilter");
            // The value stays null unless the reader opens. A failed query therefore returns a
            // result whose Value is null rather than an empty collection.
            LookupCompanyLaborCollection lookupCompanyLaborCollection = null;
            LookupCompanyLabor lookupCompanyLabor;
            string query = CompanyLaborQuery(lookupCompanyLaborFilter);
            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // CompanyIds is bound whenever it is not null, even if it is empty,
                        // because CompanyLaborQuery emits the @CompanyIds clause under the same
                        // test. With an empty set the IN test matches nothing, so only the
                        // organisation or selected-key alternatives can let a row through.
                        if (lookupCompanyLaborFilter.CompanyIds != null)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", lookupCompanyLaborFilter.CompanyIds));
                        }
                        // The query refers to @SelectedKeys only inside the CompanyIds block. When
                        // CompanyIds is null this parameter is bound but not used.
                        if (lookupCompanyLaborFilter.SelectedKeys != null && lookupCompanyLaborFilter.SelectedKeys.Any())
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedKeys", lookupCompanyLaborFilter.SelectedKeys));
                        }
                        if (lookupCompanyLaborFilter.IdsToLoad != null && lookupCompanyLaborFilter.IdsToLoad.Any())
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupCompanyLaborFilter.IdsToLoad));
                        }
                        // This test must match the one in CompanyLaborQuery that appends "AND
                        // PV.Advice.HarvestYearId = @HarvestYearId". Otherwise the query would
                        // refer to an unbound parameter, or bind one it never uses.
                        if (lookupCompanyLaborFilter.IsAssociatedToFertiAdviceClosed && !lookupCompanyLaborFilter.HarvestYearId.IsNullOrEmpty())
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", lookupCompanyLaborFilter.HarvestYearId.Value));
                        }
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            lookupCompanyLaborCollection = new LookupCompanyLaborCollection();
                            while (reader.Read())
                            {
                                lookupCompanyLabor = new LookupCompanyLabor();
                                lookupCompanyLabor.Id = SqlQueryService.GetGuidFromDataReader(reader, "CompanyLaborId");
                                lookupCompanyLabor.FirstName = SqlQueryService.GetStringFromDataReader(reader, "FirstName");
                                lookupCompanyLabor.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                // IsVisible is read as a small integer, and any non-zero value
                                // counts as visible.
                                lookupCompanyLabor.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible") != 0;
                                lookupCompanyLabor.CompanyId = SqlQueryService.GetGuidFromDataReader(reader, "CompanyId");
                                // A labor is flagged as admin only when the joined role belongs to
                                // the current domain, has kind code INTERNAL and has IsSystem
                                // equal to 1. If any of the three fails, for example a system role
                                // from another domain, IsAdmin is false.
                                if (SqlQueryService.GetIntFromDataReader(reader, "UserRoleDomainId") == SqlQueryService.GetCurrentDomainId() && SqlQueryService.GetStringFromDataReader(reader, "UserRoleKindCode") == "INTERNAL" && SqlQueryService.GetSmallIntFromDataReader(reader, "IsSystem") == 1)
                                {
                                    lookupCompanyLabor.IsAdmin = true;
                                }
                                else
                                {
                                    lookupCompanyLabor.IsAdmin = false;
                                }
                                lookupCompanyLaborCollection.Add(lookupCompanyLabor);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    //on ferme l'actuelle connexion qui a planté
                    connect.Close();
                    // Only SqlException is caught here. Any other exception propagates after the
                    // using blocks dispose the command and the connection.
                    new SqlDataExceptionHandlerCompanyLabor().Analyze(exception, businessResult);
                }
            }          
            businessResult.Value = lookupCompanyLaborCollection;
            return businessResult;
        }

        /// <summary>
        /// Requête SQL permettant de charger un ou plusieurs responsables de cultures.
        /// </summary>
        /// <param name="lookupCompanyLaborFilter">filtre: voir possibilités</param>
        /// <returns>La requête SQL propre aux responsables de cultures.</returns>
        private static string CompanyLaborQuery(LookupCompanyLaborFilter lookupCompanyLaborFilter)
        {
            #region SQL        
            // The column aliases in this SELECT are the names LoadCompanyLabors reads from the
            // reader, so renaming one means changing both places. The role tables are joined with
            // LEFT OUTER JOIN, so a labor with no role still comes back, with null role columns.
            string query = @"SELECT PV.CompanyLabor.CompanyLaborId AS CompanyLaborId ,
                                                PV.CompanyLabor.CompanyId AS CompanyId,
                                                PV.CompanyLabor.IsVisible AS IsVisible,
                                                PV.Third.FirstName AS FirstName,
                                                PV.Third.Name AS Name,
                                                PV.Third.HasAllFarmGroupRights as HasAllFarmGroupRights,
                                                PV.UserRole.DomainId as UserRoleDomainId,
                                                PV.UserRole.UserRoleKindCode as UserRoleKindCode,
                                                PV.UserRole.IsSystem as IsSystem
                                            FROM PV.CompanyLabor
                                            INNER JOIN PV.Third ON (PV.Third.DomainId = PV.CompanyLabor.DomainId AND PV.Third.Id = PV.CompanyLabor.CompanyLaborId)
                                            LEFT OUTER JOIN PV.UserRole_Third ON (PV.Third.DomainId = PV.UserRole_Third.DomainId AND PV.UserRole_Third.ThirdId = PV.Third.Id)
                                            LEFT OUTER JOIN PV.UserRole ON (PV.Third.DomainId = PV.UserRole.DomainId AND PV.UserRole.Id = PV.UserRole_Third.UserRoleId)";

            if (lookupCompanyLaborFilter.IsAssociatedToFertiAdviceClosed)
            {
                // This is an INNER JOIN, so only labors that appear as the third of at least one
                // advice are kept. The IsClosed = 1 test appended near the end of the method
                // narrows this to closed advices.
                query += " INNER JOIN PV.Advice ON PV.Advice.DomainId = PV.Third.DomainId AND PV.Advice.ThirdId = PV.Third.Id";
                if (!lookupCompanyLaborFilter.HarvestYearId.IsNullOrEmpty())
                {
                    query += " AND PV.Advice.HarvestYearId = @HarvestYearId";
                }
            }

            // The domain restriction is always applied. Every optional clause below starts with
            // AND so that it can follow it.
            query += " WHERE PV.CompanyLabor.DomainId = @DomainId";

            // UsersOnly keeps only third parties linked to a user account.
            if (lookupCompanyLaborFilter.UsersOnly)
            {
                query += " AND PV.Third.UserId IS NOT NULL ";
            }
            // The opening parenthesis keeps the organisation and selected-key alternatives inside
            // the company test. It is closed after the last alternative.
            if (lookupCompanyLaborFilter.CompanyIds != null)
            {
                // Example: with CompanyIds {A}, OrganizationIncluded true and SelectedKeys {K},
                // the text becomes "AND (CompanyId IN @CompanyIds OR CompanyId IN (organisation
                // companies) OR CompanyLaborId IN @SelectedKeys)".
                query += " AND (PV.CompanyLabor.CompanyId IN (SELECT Id from @CompanyIds) ";
                if (lookupCompanyLaborFilter.OrganizationIncluded)
                {
                    // The organisation kind value is concatenated into the SQL text from the
                    // enum's string value rather than passed as a parameter.
                    query += " OR PV.CompanyLabor.CompanyId IN (SELECT CompanyId FROM PV.Company WHERE PV.Company.CompanyKindId = " + EnumHelperPV.StringValueOf(CompanyKind.Organization) + ")";
                }
                if (lookupCompanyLaborFilter.SelectedKeys != null && lookupCompanyLaborFilter.SelectedKeys.Any())
                {
                    query += " OR PV.CompanyLabor.CompanyLaborId IN (SELECT Id FROM @SelectedKeys)";
                }
                query += ")";
            }
            if (lookupCompanyLaborFilter.IdsToLoad != null && lookupCompanyLaborFilter.IdsToLoad.Any())
            {
                // IdsToLoad is combined with AND, so it narrows whatever the company alternatives
                // allow rather than widening it.
                query += " AND PV.CompanyLabor.CompanyLaborId IN (SELECT Id FROM @IdsToLoad)";
            }
            // The visibility filter applies only at the List level when DisplayOnlyVisibleInList
            // is set. Item loads, such as the one in GetCompanyLabor, return hidden labors too.
            if (lookupCompanyLaborFilter.LoadingLevel == LoadingLevel.List && lookupCompanyLaborFilter.DisplayOnlyVisibleInList)
            {
                query += " AND PV.CompanyLabor.IsVisible = 1 ";
            }
            if (lookupCompanyLaborFilter.IsAssociatedToFertiAdviceClosed)
            {
                // This test sits in WHERE, not in the join, so it only has effect when the Advice
                // join above was added under the same flag.
                query += " AND PV.Advice.IsClosed = 1 ";
            }
            // ORDER BY uses the FirstName alias, which decides which row GetCompanyLabor takes
            // first.
            query += " ORDER BY FirstName;";

            #endregion
            return query;
        }
        #endregion

        #region Companies

        /// <summary>
        /// Méthode permettant de récuperer une exploitation à partir de son id.
        /// </summary>
        /// <param name="companyId">Identifiant de l'exploitation.</param>
        /// <param name="memorizedCompanies">paquet d'exploitations.</param>
        /// <param name="connect">Connexion à la base de données.</param>
        /// <param name="businessResult">BusinessResult de l'opération.</param>
        /// <returns>L'exploitation récupérée.</returns>
        public static LookupCompany GetCompany(Guid companyId, Dictionary<Guid, LookupCompany> memorizedCompanies, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(companyId, "companyId");
            ParameterHelper.CheckNullParameter(memorizedCompanies, "memorizedCompanies");
            // On a hit the cached company is returned without touching the connection or the
            // result object.
            memorizedCompanies.TryGetValue(companyId, out LookupCompany lookupCompany);
            if (lookupCompany == null)
            {
                // Every Organization-kind company is loaded and then filtered in memory by id. A
                // company of any other kind is therefore never found, and null is returned.
                LookupCompanyCollection lookupCompanys = LoadCompanies(CompanyKind.Organization, connect, out businessResult);
                // The result is read through the out argument filled by LoadCompanies, not through
                // the value the caller passed in.
                if (businessResult.IsSuccess && lookupCompanys.Any())
                {
                    IEnumerable<LookupCompany> filteredLookupCompanys = lookupCompanys.Where(item => item.Id == companyId);
                    if (filteredLookupCompanys.Any())
                    {
                        lookupCompany = filteredLookupCompanys.First();
                        // Only a company that was found is cached. A missing id triggers the full
                        // organisation load again on the next call.
                        memorizedCompanies.Add(companyId, lookupCompany);
                    }
                }
            }
            return lookupCompany;
        }
        #endregion

        #region Farm Groups       
        /// <summary>
        /// Méthode permettant de récuperer un groupe à partir de son id.
        /// </summary>
        /// <param name="farmGroupId">Identifiant du groupe d'exploitations.</param>
        /// <param name="memorizedFarmGroups">paquet de groupes d'exploitations.</param> 
        /// <param name="connect">Connexion à la base de données.</param>
        /// <param name="businessResult">BusinessResult de l'opération.</param>
        /// <returns>Groupe d'exploitations récupéré.</returns>
        public static LookupFarmGroup GetFarmGroup(Guid farmGroupId, Dictionary<Guid, LookupFarmGroup> memorizedFarmGroups, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmGroupId, "farmGroupId");
            ParameterHelper.CheckNullParameter(memorizedFarmGroups, "memorizedFarmGroups");
            // On a hit the cached group is returned without using the connection.
            memorizedFarmGroups.TryGetValue(farmGroupId, out LookupFarmGroup lookupFarmGroup);
            if (lookupFarmGroup == null)
            {
                LookupFarmGroupFilter lookupFarmGroupFilter = new LookupFarmGroupFilter
                {
                    IdsToLoad = new HashSet<Guid>() { farmGroupId },
                    LoadingLevel = LoadingLevel.Item
                };
                // The filtered load is tried first. Its result decides whether the fallback below
                // runs.
                LookupFarmGroupCollection lookupFarmGroups = LoadFarmGroups(lookupFarmGroupFilter, connect, out businessResult);
                if (businessResult.IsSuccess)
                {
                    // The fallback runs only when the filtered load succeeded but returned
                    // nothing. A failed load returns null without trying LoadSimpleFarmGroups.
                    if (lookupFarmGroups.IsNotNullOrEmpty())
                    {
                        lookupFarmGroup = lookupFarmGroups.First();
                        memorizedFarmGroups.Add(farmGroupId, lookupFarmGroup);
                    }
                    else
                    {
                        // The cast requires the ConnectBase passed in to be a Connect instance,
                        // otherwise it throws InvalidCastException. A group found here is not
                        // added to the dictionary, so each later call for it repeats both queries.
                        BusinessResult<LookupFarmGroupCollection> loadResult = LoadSimpleFarmGroups(YieldExtensions.Yield(farmGroupId), (Connect)connect);
                        if (loadResult.IsSuccess && loadResult.Value.IsNotNullOrEmpty())
                        {
                            lookupFarmGroup = loadResult.Value[0];
                        }
                    }
                }
            }
            return lookupFarmGroup;
        }
        #endregion

        #region Farms
        /// <summary>
        /// Méthode permettant de récuperer une exploitation à partir de son id.
        /// </summary>
        /// <param name="farmId">Identifiant de l'exploitation.</param>
        /// <param name="memorizedFarms">paquet d'exploitations.</param>
        /// <param name="connect">Connexion à la base de données.</param>
        /// <param name="businessResult">BusinessResult de l'opération.</param>
        /// <returns>L'exploitation récupérée.</returns>
        public static LookupFarm GetFarm(Guid farmId, Dictionary<Guid, LookupFarm> memorizedFarms, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            ParameterHelper.CheckNullParameter(memorizedFarms, "memorizedFarms");
            // On a hit the cached farm is returned without using the connection.
            memorizedFarms.TryGetValue(farmId, out LookupFarm lookupFarm);
            if (lookupFarm == null)
            {
                LookupFarmFilter lookupFarmFilter = new LookupFarmFilter
                {
                    IdsToLoad = new HashSet<Guid>() { farmId },
                    LoadingLevel = LoadingLevel.Item
                };
                // This is a single-id Item load, the same pattern GetFarmGroup uses.
                LookupFarmCollection lookupFarmCollection = LoadFarms(lookupFarmFilter, connect, out businessResult);
                if (businessResult.IsSuccess && lookupFarmCollection.Any())
                {
                    lookupFarm = lookupFarmCollection.First();
                    memorizedFarms.Add(farmId, lookupFarm);
                }
                // Unlike GetFarmGroup, this fallback runs whenever no farm was found, including
                // when the filtered load failed.
                if (lookupFarm == null)
                {
                    // The cast requires a Connect instance. A farm found by this simpler load is
                    // returned but not cached, so a later call for the same id runs both loads
                    // again.
                    BusinessResult<LookupFarmCollection> loadResult = LoadSimpleFarms(new HashSet<Guid>() { farmId }, (Connect)connect);
                    if (loadResult.IsSuccess && loadResult.Value.Any())
                    {
                        lookupFarm = loadResult.Value.First();
                    }
                }
            }
            return lookupFarm;
        }
        #endregion

        /// <summary>
        /// Loads every juridical status, its id and name, in a single query with no filter.
        /// </summary>
        public LookupJuridicalStatusCollection LoadJuridicalStatuses(out BusinessResult businessResult)
        {
            // A new result object is always assigned, so callers can check it even when null is
            // returned.
            businessResult = new BusinessResult();
            LookupJuridicalStatusCollection lookupJuridicalStatusCollection;
            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    #region SQL

                    // The name column comes from the expression built by GetResourceString, and
                    // the reader below expects it to be named Name.
                    string query = @"SELECT PV_System.JuridicalStatus.Id as Id, " + SqlQueryService.GetResourceString("PV_System.JuridicalStatus.NameResourceId", "Name") + " FROM PV_System.JuridicalStatus;";

                    #endregion
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // The collection is created only after the reader opens, so it is
                            // never returned partly filled after an error.
                            lookupJuridicalStatusCollection = new LookupJuridicalStatusCollection();
                            while (dataReader.Read())
                            {
                                LookupJuridicalStatus lookupJuridicalStatus = new LookupJuridicalStatus();
                                lookupJuridicalStatus.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                lookupJuridicalStatus.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                lookupJuridicalStatusCollection.Add(lookupJuridicalStatus);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    //on ferme l'actuelle connexion qui a planté
                    new SqlDataExceptionHandlerThird<Lanlavik.PV.Common.Third.Third>().Analyze(exception, businessResult);
                    // A SqlException is recorded in businessResult and the method returns null.
                    // Callers must test for null, unlike LoadCompanyLabors, which returns a result
                    // with a null Value.
                    connect.Close();
                    return null;
                }
            }
            // On success the collection is returned. It is empty if the table has no rows.
            return lookupJuridicalStatusCollection;
        }
    }
}
