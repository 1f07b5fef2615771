/*
 * Loads lookup lists for thirds (companies, their users, third kinds, farm labor kinds, affected
 * user ids and user roles) from the PV tables, mostly scoped to the current domain through
 * SqlQueryService.CreateDomainIdParameter. Two data-access styles are used. LoadCompanies and
 * GetCompanyOrganizationId run inside a DataAccessSession that is completed only when the business
 * result holds no failure. The other loaders open a Connect, catch SqlException, let a
 * type-specific handler turn it into violations and return null. LoadCompanies and LoadThirdUsers
 * first ask ComputeRightDalService what kind of moral third the current user is attached to, and
 * narrow the query from that answer. In LoadThirdUsers, the flags that build the SQL through
 * GetLoadThirdUsersQuery also decide which parameters are added and which columns are read, so the
 * three must change together.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Authentication;

using Lanlavik.ServiceModel;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.FarmLabor;

using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Core.Third;

#endregion

namespace Lanlavik.PV.Core.Third
{
	public partial class LoadThirdService : ServiceBase, ILoadThirdService
	{
        #region Companies

        /// <summary>
        /// Charge les informations des différentes entreprises 
        /// </summary>
        /// <param name="companyKind">le type d'entreprise renseigné par l'utilisateur pour le filtre de recherche</param>
        /// <param name="businessResult">Le résultat métier.</param>
        /// <returns></returns>
        public LookupCompanyCollection LoadCompanies(CompanyKind companyKind, out BusinessResult businessResult)
        {
            // Delegates to the static overload with a null connection, which is handed straight to
            // its DataAccessSession; the collection and business result come back unchanged.
            return LoadCompanies(companyKind, null, out businessResult);
        }

        /// <summary>
        /// Charge les informations des différentes entreprises 
        /// </summary>
        /// <param name="companyKind">le type d'entreprise renseigné par l'utilisateur pour le filtre de recherche</param>
        /// <param name="businessResult">Le résultat métier.</param>
        /// <returns></returns>
        public static LookupCompanyCollection LoadCompanies(CompanyKind companyKind, Data.ConnectBase connect, out BusinessResult businessResult)
        {
            // Stays null if the right lookups fail and the method returns early, so a null return
            // together with violations means the query never ran.
            LookupCompanyCollection companies = null;

            businessResult = new BusinessResult();

            // The session shares businessResult with every call below; returning from inside this
            // block disposes the session without the Complete() call made at the end.
            using (DataAccessSession<SqlDataExceptionHandlerCompany> session = new DataAccessSession<SqlDataExceptionHandlerCompany>(connect, businessResult))
            {
                StringBuilder queryBuilder = new StringBuilder();

                // Each company is joined to its third record on both id and DomainId so the name
                // comes from the same domain; the WHERE clause is left open so the optional user
                // and kind filters can be appended with AND.
                queryBuilder.Append(@" SELECT PV.Company.CompanyId as CompanyId,   
                                            PV.Company.CompanyKindId as CompanyKindId,
                                            PV.Third.Name as Name
                                          FROM PV.Company
                                          INNER JOIN PV.Third ON PV.Third.Id = PV.Company.CompanyId AND PV.Third.DomainId = PV.Company.DomainId
                                          WHERE PV.Company.DomainId = @DomainId ");

                // Both right lookups use the session's connection and write into the same
                // businessResult, so a failure in either one is caught by the single check below.
                MoralThirdKind userMoralKind = ComputeRightDalService.GetCurrentUserAttachedMoralThirdKind(session.Connection, businessResult);

                ThirdUserKind thirdUserKind = ComputeRightDalService.GetCurrentThirdUserKind(session.Connection, businessResult);

                if (businessResult.HasViolations())
                {
                    // Nous n'avons pas réussi à récupérer le type de personne morale en cours
                    return companies;
                }

                // Only a company user whose attached moral third is a company is restricted to one
                // company: the one whose CompanyLabor row belongs to the third linked to the
                // current user id. Every other user sees all companies of the domain. The same
                // condition guards the @UserId parameter further down, and the two must stay
                // identical so the statement and its parameters match.
                if (thirdUserKind == ThirdUserKind.CompanyUser && userMoralKind == MoralThirdKind.Company)
                {
                    // L'utilisateur est une personne morale de type Entreprise.

                    // Patch pour la version 20.2 : On ne conserve dans la recherche que la société qui est celle de l'utilisateur connecté et uniquement si l'utilisateur est identifié en tant que "Third.CompanyUser".
                    queryBuilder.AppendLine(@"
AND Company.CompanyId = (   SELECT PV.CompanyLabor.CompanyId as CompanyId
                            FROM PV.CompanyLabor
                            INNER JOIN PV.Third ON  PV.Third.Id = PV.CompanyLabor.CompanyLaborId
                            WHERE PV.Third.UserId = @UserId
                            AND PV.Third.DomainId = @DomainId 
                            AND PV.CompanyLabor.DomainId = @DomainId ) ");
                }

                // Filtrage en fonction du type du tiers moral.
                string companyKindFilter = string.Empty;

                // Only CompanyKind.Farm adds a kind filter; any other value, MyCompany included,
                // returns companies of every kind.
                if (companyKind == CompanyKind.Farm)
                {
                    companyKindFilter = " AND PV.Company.CompanyKindId = " + EnumHelperPV.StringValueOf(CompanyKind.Farm) + "; ";
                }

                // A semicolon is appended in every case, so the statement is terminated whether or
                // not the kind filter was added.
                queryBuilder.AppendLine(companyKindFilter + ";");

                using (DataAccessCommand command = session.CreateSqlCommand(queryBuilder.ToString()))
                {
                    // Domaine
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // Must stay in step with the condition that appended the @UserId subquery
                    // above.
                    if (thirdUserKind == ThirdUserKind.CompanyUser && userMoralKind == MoralThirdKind.Company)
                    {
                        command.Parameters.Add(SqlQueryService.CreateCurrentUserIdParameter());
                    }

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Created before the first read, so a query with no matching row yields an
                        // empty collection rather than null.
                        companies = new LookupCompanyCollection();

                        while (dataReader.Read())
                        {
                            LookupCompany lookupCompany = new LookupCompany();

                            lookupCompany.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "CompanyId");
                            lookupCompany.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                            // CompanyKindId is read as an integer and formatted with the invariant
                            // culture before EnumHelperPV.EnumValueOf maps the string to
                            // CompanyKind, so the text does not depend on the current culture.
                            lookupCompany.CompanyKind = EnumHelperPV.EnumValueOf<CompanyKind>(SqlQueryService.GetInt32FromDataReader(dataReader, "CompanyKindId").ToString(System.Globalization.CultureInfo.InvariantCulture));

                            companies.Add(lookupCompany);
                        }
                    }
                }

                // The session is completed only when no failure was recorded; otherwise it is
                // disposed without Complete(), and companies is still returned as built.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return companies;
        }

        /// <summary>
        /// Pour obtenir l'identifiant de l'entreprise
        /// </summary>
        /// <returns></returns>
        public BusinessResult<Guid> GetCompanyOrganizationId()
        {
            // Carries both the found company id and any data-access failure reported by the
            // session.
            BusinessResult<Guid> companyIdResult = new BusinessResult<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(null, companyIdResult))
            {
                // Looks for the company of kind MyCompany in the current domain; the kind value is
                // inlined through EnumHelperPV.StringValueOf while the domain goes through a
                // parameter.
                string query = @"SELECT CompanyId FROM PV.Company
WHERE DomainId = @DomainId
AND CompanyKindId = " + EnumHelperPV.StringValueOf(CompanyKind.MyCompany);

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Only the first row is read, so with several matches the first one the
                        // server returns wins; with no row, Value is never set and keeps whatever
                        // the result held on creation.
                        if (dataReader.Read())
                        {
                            companyIdResult.Value = dataReader.GetGuidValue("CompanyId");
                        }
                    }
                }
                if (companyIdResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return companyIdResult;
        }
        #endregion

        #region ThirdLabor

        /// <summary>
        /// Charges the third users.
        /// </summary>
        /// <param name="lookupThirdUserFilter">The lookup third user filter.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// Une collection de utilisateurs.
        /// </returns>
        public LookupThirdUserCollection LoadThirdUsers(LookupThirdUserFilter lookupThirdUserFilter, out BusinessResult businessResult)
        {
            // Left null on every early exit: a failed right or threshold lookup, a failed
            // directory lookup, a SqlException, or a threshold overrun.
            LookupThirdUserCollection lookupUserThirdCollection = null;
            LookupThirdUser lookupThirdUser;
            bool filterByCompany = false;
            bool filterByFarmGroup = false;

            businessResult = new BusinessResult();

            // LoadingLevel and UserRoleKind are required; the id list is checked only for IdsOnly,
            // the one level that adds the @IdsToLoad filter and parameter.
            ParameterHelper.CheckNullParameter(lookupThirdUserFilter.LoadingLevel, "LoadingLevel");
            ParameterHelper.CheckNullParameter(lookupThirdUserFilter.UserRoleKind, "UserRoleKind");

            if (lookupThirdUserFilter.LoadingLevel == LoadingLevel.IdsOnly)
            {
                ParameterHelper.CheckNullParameter(lookupThirdUserFilter.IdsToLoad, "ids");
            }

            // UserRoleKind is tested as a flag set. A company filter applies only when the Company
            // flag is present and CompanyIds passes IsNotNullOrEmpty. For example, Company |
            // FarmGroup with only FarmGroupIds filled sets filterByFarmGroup alone.
            if ((lookupThirdUserFilter.UserRoleKind & UserRoleKinds.Company) == UserRoleKinds.Company && lookupThirdUserFilter.CompanyIds.IsNotNullOrEmpty())
            {
                filterByCompany = true;
            }

            if ((lookupThirdUserFilter.UserRoleKind & UserRoleKinds.FarmGroup) == UserRoleKinds.FarmGroup && lookupThirdUserFilter.FarmGroupIds.IsNotNullOrEmpty())
            {
                filterByFarmGroup = true;
            }

            MoralThirdKind userMoralKind;
            bool showFarmLabors = false;
            bool showCompanyLabors = false;

            // One connection serves the right lookup, the threshold lookup and the main query.
            using (Connect dbConnection = new Connect())
            {
                dbConnection.Open();

                try
                {
                    // Récupérer le type de la personne moral rattachée à l'utilisateur connecté
                    userMoralKind = ComputeRightDalService.GetCurrentUserAttachedMoralThirdKind(dbConnection, businessResult);

                    if (businessResult.HasViolations())
                    {
                        // Nous n'avons pas réussi à récupérer le type de personne morale en cours
                        return lookupUserThirdCollection;
                    }

                    // Company and farm users may see company workers, farm workers or both,
                    // depending on the flags in UserRoleKind; person users only get farm workers,
                    // whatever the filter asks. For any other moral kind both flags stay false,
                    // and the query joins no labor table and selects no name column.
                    if (userMoralKind == MoralThirdKind.Company || userMoralKind == MoralThirdKind.Farm)
                    {
                        // L'utilisateur est une personne morale de type Entreprise / Exploitation
                        if ((lookupThirdUserFilter.UserRoleKind & UserRoleKinds.Company) == UserRoleKinds.Company)
                        {
                            showCompanyLabors = true;
                        }
                        if ((lookupThirdUserFilter.UserRoleKind & UserRoleKinds.FarmGroup) == UserRoleKinds.FarmGroup)
                        {
                            showFarmLabors = true;
                        }
                    }
                    else if (userMoralKind == MoralThirdKind.Person || userMoralKind == MoralThirdKind.PrivatePerson)
                    {
                        // L'utilisateur connecté est de type particulier

                        // Pour le moment, les particuliers ne peuvent pas avoir d'entreprises,
                        // ils ne peuvent sélectionner que leur exploitation dans la vue.
                        showFarmLabors = true;
                    }

                    // Construction de la requête en fonction des filtres de recherche.
                    string thirdUsersQuery = GetLoadThirdUsersQuery(showCompanyLabors, showFarmLabors, filterByCompany, filterByFarmGroup, lookupThirdUserFilter.LoadingLevel);

                    // The company, farm group and id-list parameters below are added under the
                    // same conditions that made GetLoadThirdUsersQuery reference @CompanyIds,
                    // @FarmGroupIds and @IdsToLoad.
                    using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = dbConnection.CreateSqlCommand(thirdUsersQuery))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        
                        if (lookupThirdUserFilter.UserRoleId != Guid.Empty)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserRoleId", lookupThirdUserFilter.UserRoleId));
                        }
                        if (filterByCompany)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", lookupThirdUserFilter.CompanyIds));
                        }

                        if (filterByFarmGroup)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupThirdUserFilter.FarmGroupIds));
                        }

                        if (lookupThirdUserFilter.LoadingLevel == LoadingLevel.IdsOnly)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupThirdUserFilter.IdsToLoad));
                        }

                        int threshold = 0;
                        BusinessResult thresholdResult = new BusinessResult();

                        // The threshold is read into its own result and merged, so a failure there
                        // stops the load before the query runs.
                        threshold = ThresholdService.GetThresholdValue(ThresholdConcept.LoadCompanyOrFarmUser, dbConnection, thresholdResult);
                        businessResult.Merge(thresholdResult);

                        if (businessResult.HasViolations())
                        {
                            return null;
                        }


                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            lookupUserThirdCollection = new LookupThirdUserCollection();
                            while (dataReader.Read())
                            {
                                // The count is compared before adding. With a threshold of 3, rows
                                // are accepted while the collection holds 0 to 3 users, so four
                                // users are loaded and the next accepted row takes the
                                // too-many-items path. Rows skipped for lack of a directory user
                                // do not count, and with RespectThreshold false every row is
                                // loaded.
                                if (lookupUserThirdCollection.Count <= threshold || !lookupThirdUserFilter.RespectThreshold)
                                {
                                    // Chargement du login de l'utilisateur via l'id
                                    User userDirectoryUser = UserDirectoryManager.DirectoryService.GetUser(SqlQueryService.GetGuidFromDataReader(dataReader, "UserId"), out businessResult);

                                    // A row whose user id has no directory user is left out, and
                                    // the loop moves on to the next row.
                                    if (userDirectoryUser != null)
                                    {
                                        lookupThirdUser = new LookupThirdUser();

                                        // Le prénom et nom du salarié
                                        lookupThirdUser.FirstName = SqlQueryService.GetStringFromDataReader(dataReader, "FirstName");
                                        lookupThirdUser.LastName = SqlQueryService.GetStringFromDataReader(dataReader, "LastName");
                                        lookupThirdUser.ThirdId = SqlQueryService.GetGuidFromDataReader(dataReader, "ThirdId");

                                        // The directory result is checked only when a user came
                                        // back; a violation on a lookup that returned a user stops
                                        // the whole load with null.
                                        if (businessResult.HasViolations())
                                        {
                                            return null;
                                        }

                                        lookupThirdUser.Login = userDirectoryUser.Login;

                                        // Chargement de la société du salarié
                                        if (showCompanyLabors)
                                        {
                                            // CompanyName and FarmGroupName exist only when
                                            // GetLoadThirdUsersQuery was told to select them, so
                                            // these reads use the same flags that built the query.
                                            lookupThirdUser.CompanyName = SqlQueryService.GetStringFromDataReader(dataReader, "CompanyName");
                                        }

                                        // Chargement du groupe d'exploitation du salarié
                                        if (showFarmLabors)
                                        {
                                            lookupThirdUser.FarmGroupName = SqlQueryService.GetStringFromDataReader(dataReader, "FarmGroupName");
                                        }

                                        lookupUserThirdCollection.Add(lookupThirdUser);
                                    }
                                }
                                else
                                {
                                    // Everything loaded so far is discarded, an Info-level
                                    // HasTooManyItems violation is added and the loop stops at the
                                    // first row over the limit.
                                    lookupUserThirdCollection = null;
                                    businessResult.Violations.Add(BusinessErrorKinds.Lookup.HasTooManyItems, BusinessViolationLevel.Info, "Common.Message.HasTooManyItems");
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // SQL errors are turned into violations on businessResult by the
                    // third-specific handler and end the load with null; other exception types are
                    // not caught here.
                    SqlDataExceptionHandlerThird<Common.Third.Third> sqlDataExceptionHandler = new SqlDataExceptionHandlerThird<Common.Third.Third>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);

                    return null;
                }

                return lookupUserThirdCollection;
            }
        }

        /// <summary>
        ///  Récupération de la requète pour les utilisateurs.
        /// </summary>
        /// <param name="showCompanyLabors">if set to <c>true</c> [show company labors].</param>
        /// <param name="showFarmLabors">if set to <c>true</c> [show farm labors].</param>
        /// <param name="filterByCompanies">if set to <c>true</c> [filter by companies].</param>
        /// <param name="filterByFarms">if set to <c>true</c> [filter by farms].</param>
        /// <param name="loadingLevel">The loading level.</param>
        /// <returns>
        /// Returns the string of  request
        /// </returns>
        private static string GetLoadThirdUsersQuery(bool showCompanyLabors, bool showFarmLabors, bool filterByCompanies, bool filterByFarms, LoadingLevel loadingLevel)
        {
            // Every variant selects FirstName, LastName, ThirdId and UserId, which LoadThirdUsers
            // reads on every row it keeps.
            string query = @"SELECT PV.Third.FirstName as FirstName,
                                                     PV.Third.Name as LastName,
                                                     PV.Third.Id as ThirdId,
                                                     PV.Third.UserId as UserId ";

            if (showCompanyLabors)
            {
                // A correlated subquery fetches the company name for each row from the
                // CompanyLabor row joined below, so this column may only be added together with
                // that join; the same holds for FarmGroupName and FarmLabor.
                query += " , (SELECT PV.Third.Name FROM PV.Third WHERE PV.Third.Id = PV.CompanyLabor.CompanyId) As CompanyName";
            }

            if (showFarmLabors)
            {
                query += " , (SELECT PV.FarmGroup.Name FROM PV.FarmGroup WHERE PV.FarmGroup.Id = PV.FarmLabor.FarmGroupId) As FarmGroupName";
            }

            query += " FROM PV.Third ";

            // With both kinds shown, LEFT OUTER JOINs keep thirds with either kind of labor row,
            // or neither, and leave the missing name NULL; these joins do not match on DomainId.
            // With one kind shown, an INNER JOIN on id and DomainId keeps only workers of that
            // kind. A third linked only to a company thus appears with a NULL FarmGroupName in the
            // first case and not at all in the farm-only case.
            if (showCompanyLabors && showFarmLabors)
            {
                query += " LEFT OUTER JOIN PV.CompanyLabor ON PV.CompanyLabor.CompanyLaborId = PV.Third.Id " +
                                                           " LEFT OUTER JOIN PV.FarmLabor ON PV.FarmLabor.FarmLaborId = PV.Third.Id ";
            }
            else if (showCompanyLabors)
            {
                query += " INNER JOIN PV.CompanyLabor ON PV.CompanyLabor.CompanyLaborId = PV.Third.Id AND PV.CompanyLabor.DomainId = PV.Third.DomainId ";
            }
            else if (showFarmLabors)
            {
                query += " INNER JOIN PV.FarmLabor ON PV.FarmLabor.FarmLaborId = PV.Third.Id AND PV.FarmLabor.DomainId = PV.Third.DomainId ";
            }

            // Only thirds of the current domain that are linked to a user account are returned.
            query += @" WHERE PV.Third.DomainId = @DomainId
                                                        AND PV.Third.UserId IS NOT NULL ";

            if (filterByCompanies)
            {
                // The id filters read table-valued parameters through their Id column. Testing a
                // joined labor column in WHERE drops rows with no matching labor row, even when
                // that join is LEFT OUTER.
                query += @" AND PV.CompanyLabor.CompanyId IN (SELECT Id FROM @CompanyIds)";
            }

            if (filterByFarms)
            {
                query += @" AND PV.FarmLabor.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
            }

            if (loadingLevel == LoadingLevel.IdsOnly)
            {
                query += " AND PV.Third.Id IN (SELECT Id FROM @IdsToLoad)";
            }

            query += " ;";

            return query;
        }

        #endregion

        #region Main Informations
        /// <summary>
        /// Loads every row of PV.ThirdKind_Image with no domain parameter; a SqlException becomes
        /// violations on businessResult and a null return.
        /// </summary>
        public LookupThirdKindCollection LoadThirdKinds(out BusinessResult businessResult)
		{
            businessResult = new BusinessResult();
			LookupThirdKindCollection LookupThirdKinds;

			using (Connect DbConnection = new Connect())
			{
				DbConnection.Open();

				string query = @"
SELECT 
    PV.ThirdKind_Image.ThirdKindId as Id,
    PV.ThirdKind_Image.ImageId as ImageId
FROM PV.ThirdKind_Image;";

                try
                {
                    using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = DbConnection.CreateSqlCommand(query))
                    {
                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            // Created only once the reader is open, so an empty table gives an
                            // empty collection and a failed query gives null.
                            LookupThirdKinds = new LookupThirdKindCollection();
                            while (dataReader.Read())
                            {
                                LookupThirdKind LookupThirdKind = new LookupThirdKind();
                                LookupThirdKind.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                // The image id is read as a nullable Guid here, whereas
                                // LoadFarmLaborKinds reads its image id as a plain Guid.
                                LookupThirdKind.ImageId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "ImageId");
                                LookupThirdKinds.Add(LookupThirdKind);
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {

                    SqlDataExceptionHandlerThird<PV.Common.Third.Third> sqlDataExceptionHandler = new SqlDataExceptionHandlerThird<PV.Common.Third.Third>();

                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    // The connection is closed before null is returned; the using block also
                    // disposes it on exit.
                    DbConnection.Close();
                    return null;
                }
			}

			return LookupThirdKinds;
		}
        #endregion

        #region Labors

        public LookupFarmLaborKindCollection LoadFarmLaborKinds(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            LookupFarmLaborKindCollection farmLaborKindCollection;

            using (Connect DbConnection = new Connect())
            {
                DbConnection.Open();

                string query = @"
SELECT 
    PV_System.FarmLaborKind.Id as Id,
    PV.FarmLaborKind_Image.ImageId as ImageId,
    PV_System.FarmLaborKind.Code as Code
FROM PV_System.FarmLaborKind
INNER JOIN PV.FarmLaborKind_Image ON (PV.FarmLaborKind_Image.FarmLaborKindId = PV_System.FarmLaborKind.Id
                                    AND PV.FarmLaborKind_Image.DomainId = PV_System.FarmLaborKind.DomainId)
;";

                using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = DbConnection.CreateSqlCommand(query))
                {
                    try
                    {
                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            farmLaborKindCollection = new LookupFarmLaborKindCollection();
                            while (dataReader.Read())
                            {
                                LookupFarmLaborKind lookupFarmLaborKind = new LookupFarmLaborKind();
                                lookupFarmLaborKind.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                lookupFarmLaborKind.ImageId = SqlQueryService.GetGuidFromDataReader(dataReader, "ImageId");
                                lookupFarmLaborKind.FarmLaborKind = SqlQueryService.GetStringFromDataReader(dataReader, "Code");

                                // Le libellé du code est lu dans le fichier de ressources.
                                lookupFarmLaborKind.FarmLaborKind = ApplicationResources.Instance.GetString("Core.Third.FarmLabor.InputFarmLaborForm." + lookupFarmLaborKind.FarmLaborKind);

                                farmLaborKindCollection.Add(lookupFarmLaborKind);
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();
                        sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                        DbConnection.Close();
                        return null;
                    }
                }
            }

            return farmLaborKindCollection;
        }
        //Load des UserId des Thirds
        public List<Guid> LoadAffectedUserIds(out BusinessResult businessResult)
        {

            // Stays null if the query throws a SqlException, so null with violations marks a
            // failure and an empty list marks a domain with no linked users.
            List<Guid> affectedUserIds = null;
            businessResult = new BusinessResult();
            using (Connect DbConnection = new Connect())
            {
                DbConnection.Open();
                // The query has no DISTINCT, so a user linked to several thirds of the domain
                // appears once per third in the returned list.
                using (Microsoft.Data.SqlClient.SqlCommand sqlCommand = DbConnection.CreateSqlCommand(@"SELECT PV.Third.UserId as UserId         
                                                                               FROM PV.Third 
                                                                               WHERE PV.Third.DomainId = @DomainId
                                                                               AND PV.Third.UserId IS NOT NULL;"))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    try
                    {
                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            affectedUserIds = new List<Guid>();
                            while (dataReader.Read())
                            {
                                affectedUserIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "UserId"));
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandlerThird<PV.Common.Third.Third> sqlDataExceptionHandler = new SqlDataExceptionHandlerThird<PV.Common.Third.Third>();
                        sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                        DbConnection.Close();
                        return null;
                    }
                }
            }
            return affectedUserIds;
        }
        #endregion

        #region Consultation du récapitulatif de droits via les profils métiers et les rôles

        /// <summary>
        /// Pour obenir la liste des UserRoles
        /// </summary>
        /// <param name="query"> La query liste des roles</param>
        /// <param name="businessResult">Le cadre metier de resultat</param>
        /// <returns></returns>
        public RoleCollection LoadRoles(UserRoleFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            RoleCollection roleCollection = null;
            using (Connect dbConnection = new Connect())
            {
                dbConnection.Open();
                try
                {

                    // When a role has no stored name or comment, ISNULL falls back to the SQL
                    // fragment that SqlQueryService.GetResourceString builds for the matching
                    // resource-id column. That fragment is concatenated into the statement, while
                    // the directory and the domain go through parameters.
                    using (SqlCommand sqlCommand = dbConnection.CreateSqlCommand(@"SELECT UR.Id as Id,
                            ISNULL(UR.Name," + SqlQueryService.GetResourceString("UR.NameResourceId") + @") as Name,
                            ISNULL(UR.Comment," + SqlQueryService.GetResourceString("UR.CommentResourceId") + @") as Comment, 
                            UR.UserRoleKindCode as UserRoleKindCode,
                            UR.IsSystem as IsSystem 
                        FROM PV.UserRole UR
                        WHERE UR.UserRoleKindCode = @Directory
                        AND UR.DomainId = @DomainId;"))
                    {
                        // The directory enum is sent in its EnumHelperPV string form, the same
                        // form UserRoleKindCode is parsed back from below. query is read inside
                        // the try, so a null filter raises an exception the SqlException handler
                        // does not catch.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Directory", EnumHelperPV.StringValueOf(query.Directory), false));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            roleCollection = new RoleCollection();

                            while (dataReader.Read())
                            {
                                Role role = new Role();
                                role.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                role.UserRoleKindCode = EnumHelperPV.EnumValueOf<UserRoleKinds>(SqlQueryService.GetStringFromDataReader(dataReader, "UserRoleKindCode"));
                                role.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                role.Comment = SqlQueryService.GetStringFromDataReader(dataReader, "Comment");
                                // IsSystem is read as a small integer, not a boolean.
                                role.IsSystem = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsSystem");
                                roleCollection.Add(role);
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // Role-specific handler; as in the other loaders, a SQL failure yields null
                    // plus violations rather than a thrown exception.
                    SqlDataExceptionHandlerRole sqlDataExceptionHandler = new SqlDataExceptionHandlerRole(); 
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    dbConnection.Close();
                    return null;
                }
            }
            return roleCollection;
        }
        #endregion
    }
}
