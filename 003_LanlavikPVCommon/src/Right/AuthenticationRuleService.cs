/*
 * Runs authentication checks against the PV database and the installed licence. The two static
 * methods each open a DataAccessSession, query by the user's Id and domain Id, and report problems
 * through a BusinessResult returned as an out parameter. CheckLicencesCompatibility first reads
 * the current user's role and login through a direct connection. It then compares that role and
 * the installed licence with its provider licence, adding an error for each combination it
 * rejects.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Contient des méthodes de vérifications 
    /// </summary>
    public class AuthenticationRuleService
    {
        /// <summary>
        /// Récupère le type de consommation de l'utilisateur sur la base PV
        /// </summary>
        /// <param name="user">L'utilisateur qu'on vérifie</param>
        /// <param name="connect">La connection à la base de données</param>
        /// <param name="businessResult">Objet contenant les erreurs d'exécution</param>
        /// <returns>Le type de consommation de l'utilisateur sur la base PV</returns>
        public static DataConsumptionModes GetUserConsumptionMode(User user, ConnectBase connect, out BusinessResult businessResult)
        {
            // The existence test on sysobjects lets the query run on a database without the
            // ACL.USER_Partner table: there it returns one row holding 'UNDEFINED' instead of
            // failing on a missing object.
            string SQL_QUERY = @"if exists (select 1
           from  sysobjects
           where  id = object_id('ACL.USER_Partner')
            and   type = 'U')
			BEGIN
			SELECT DataConsumptionModeCode as ConsumptionMode
                                FROM ACL.User_Partner
								 WHERE UserId = @UserId
								AND DomainId = @DomainId
			END
else
	SELECT 'UNDEFINED' as ConsumptionMode;";

            businessResult = new BusinessResult();
            // RequiresNew runs the read in its own transaction, apart from any ambient one, and
            // the session records its errors into businessResult.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                using (var command = session.CreateSqlCommand(SQL_QUERY))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", user.Id));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", user.Domain.Id));
                    using (var result = command.ExecuteReader())
                    {
                        // Only the first row is read; when the table exists but has no row for
                        // this user and domain, Read is false and Undefined is returned without
                        // any string conversion.
                        if (result.Read())
                        {
                            return SqlQueryService.GetStringFromDataReader(result, "ConsumptionMode").ToDataConsumptionModes();
                        }
                        else
                        {
                            return DataConsumptionModes.Undefined;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vérifie l'existence d'un tiers liée à un utilisateur en base PV
        /// </summary>
        /// <param name="user">L'utilisateur à qui appartient le tiers</param>
        /// <param name="connect">La connection à la base de données</param>
        /// <param name="businessResult">Objet contenant les erreurs d'exécution</param>
        public static void CheckThirdUserExist(User user, ConnectBase connect, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(user, "user");
            businessResult = new BusinessResult();

            string SQL_QUERY = @"SELECT PV.Third.Id as ThirdId
                                FROM PV.Third
                                WHERE PV.Third.UserId = @UserId
                                AND PV.Third.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                using (var command = session.CreateSqlCommand(SQL_QUERY))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", user.Id));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", user.Domain.Id));
                    // CommandResult is null when no PV.Third row matches both the user and the
                    // domain, which is the only case this method reports as a violation.
                    var str = command.ExecuteScalar().CommandResult;
                    if (str == null)
                    {
                        businessResult.Violations.Add(BusinessErrorKindsPV.Rule.EmptyResult
                            , BusinessViolationLevel.Error, "Core.Right.Message.AuthenticationThirdError");
                    }
                }

                // The session is completed only when no violation was recorded, including the
                // missing-third one added just above.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Fonction qui fait la vérification de la compatibilité des licences
        /// </summary>
        /// <param name="businessResult">Objet contenant les erreurs d'exécution</param>
        public void CheckLicencesCompatibility(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // These defaults remain when the role query returns no row: role stays Undefined and
            // login stays empty, so the empty-provider error further down then carries an empty
            // login.
            var countryUser = string.Empty;
            var countryProvider = string.Empty;
            var role = UserRoleKinds.Undefined;
            var login = string.Empty;
            User user = null;

            var installedLicence = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.InstalledLicence;
            var sql = string.Empty;
   
            // TOP (1) limits the query to one role row, so the loop below runs at most once and
            // GetUser is called at most once.
            sql = @"   SELECT TOP (1) PV.UserRole.UserRoleKindCode
                                                FROM PV.Third 
                                                INNER JOIN PV.UserRole_Third ON (PV.Third.Id = PV.UserRole_Third.ThirdId)
                                                INNER JOIN PV.UserRole ON PV.UserRole_Third.UserRoleId = PV.UserRole.Id
                                                WHERE PV.Third.DomainId = @DomainId
                                                AND PV.Third.UserId = @UserId;";

            using (Lanlavik.Progiciel.Data.Connect connex = new Lanlavik.Progiciel.Data.Connect())
            {
                connex.Open();
                using (var cmd = connex.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The context UserId is a string, and new Guid throws FormatException if it is
                    // not a valid GUID.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", new Guid(Progiciel.ServiceModel.ServiceContext.Current.UserId)));
                    using (SqlDataReader sqlDataReader = cmd.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            role = EnumHelperPV.EnumValueOf<UserRoleKinds>(SqlQueryService.GetStringFromDataReader(sqlDataReader, "UserRoleKindCode"));
                            // GetUser replaces businessResult; on violations the method returns
                            // them unchanged, before any licence check is made.
                            user = Progiciel.Data.Authentication.UserDirectoryManager.DirectoryService.GetUser(new Guid(Progiciel.ServiceModel.ServiceContext.Current.UserId), out businessResult);
                            if (businessResult.HasViolations())
                            {
                                return;
                            }

                            login = user.Login;
                        }
                    }
                }
            }

            // Licence exploitation
            if (installedLicence.ClientKind == Progiciel.Data.Licence.ClientKind.Local && installedLicence.ProviderLicence != null)
            {
                // A Local client that also carries a provider licence is rejected at once,
                // whatever the user's role.
                businessResult.AddError(BusinessErrorKindsPV.EntityRef.LoadingError, "Core.Right.Message.SchoolLicenceUseError");
                return;
            }
            else if (installedLicence.ProviderLicence != null)
            {
                // Récupere la licence de la licence installée car licence exploitation
                ActivityCollection activitiesUser = installedLicence.Activities;
                // The user-side values come from the installed licence. They are cleared below for
                // roles other than ChefExploitation, so only that role is compared with the
                // provider.
                countryUser = installedLicence.Country;

                // Récupere la licence de la base central
                ActivityCollection activitiesProvider = installedLicence.ProviderLicence.Activities;
                countryProvider = installedLicence.ProviderLicence.Country;

                // At this point businessResult is either the fresh one or the one GetUser returned
                // without violations.
                if (!businessResult.HasViolations())
                {
                    // Cas ou l'utilisateur est collaborateur
                    if ((role & UserRoleKinds.Collaborateur) == UserRoleKinds.Collaborateur)
                    {
                        // Collaborateur gets an error but checking continues, so further
                        // violations may be added to the same result.
                        businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.LoadingError, BusinessViolationLevel.Error, "Core.Right.Message.PersonalLicenceUseError");
                    }

                    // For non-chef roles, clearing activitiesUser here and countryUser below turns
                    // off the country and activity comparisons that follow.
                    if (activitiesUser != null && activitiesUser.Count != 0 && ((role & UserRoleKinds.ChefExploitation) != UserRoleKinds.ChefExploitation))
                    {
                        activitiesUser = null;
                    }

                    if (!string.IsNullOrEmpty(countryUser) && ((role & UserRoleKinds.ChefExploitation) != UserRoleKinds.ChefExploitation))
                    {
                        countryUser = string.Empty;
                    }

                    // Cas ou l'utilisateur est chef d'exploitation
                    if ((role & UserRoleKinds.ChefExploitation) == UserRoleKinds.ChefExploitation)
                    {
                        // A chef needs at least one installed activity, and a non-empty country
                        // must map to a ManagedCountry other than Undefined.
                        if (activitiesUser == null || activitiesUser.Count == 0 || (!string.IsNullOrEmpty(countryUser) && EnumHelperPV.EnumValueOf<ManagedCountry>(countryUser) == ManagedCountry.Undefined))
                        {
                            businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.LoadingError, BusinessViolationLevel.Error, "Core.Right.Message.InvalidPersonalLicenceError");
                        }
                    }

                    // On compare que les pays sont identiques en base PV.
                    if (!string.IsNullOrEmpty(countryUser) && countryUser.ToUpper(CultureInfo.InvariantCulture) != countryProvider.ToUpper(CultureInfo.InvariantCulture))
                    {
                        // Country codes compare without case, so 'fr' against 'FR' raises nothing;
                        // an empty user country skips the test entirely.
                        businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.LoadingError, BusinessViolationLevel.Error, "Core.Right.Message.CountryLicenceConsistencyError");
                    }

                    // On compare que les activités sont identiques en base PV.
                    if (activitiesUser != null)
                    {
                        // The per-activity comparison runs only when the provider lacks at least
                        // one of these five activities. A provider holding all five accepts any
                        // user activities.
                        if (!activitiesProvider.Any(item => item.Code == EnumHelperPV.StringValueOf(ActivityKinds.Livestock))
                            || !activitiesProvider.Any(item => item.Code == EnumHelperPV.StringValueOf(ActivityKinds.Process))
                            || !activitiesProvider.Any(item => item.Code == EnumHelperPV.StringValueOf(ActivityKinds.RegionalManagement))
                            || !activitiesProvider.Any(item => item.Code == EnumHelperPV.StringValueOf(ActivityKinds.AdvisorExtension))
                            || !activitiesProvider.Any(item => item.Code == EnumHelperPV.StringValueOf(ActivityKinds.AdministrationAgricultural)))
                        {
                            // For example, with provider codes {A} and user activities {A, B}, B
                            // is not found, so one ActivitiesLicenceConsistencyError is added and
                            // the loop stops. At most one such error is recorded.
                            var activitiesProviderCollection = new System.Collections.Generic.List<string>(activitiesProvider.Select(activity => activity.Code));
                            foreach (Activity item in activitiesUser)
                            {
                                if (!activitiesProviderCollection.Contains(item.Code))
                                {
                                    businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.LoadingError, BusinessViolationLevel.Error, "Core.Right.Message.ActivitiesLicenceConsistencyError");
                                    break;
                                }
                            }
                        }
                    }

                    // This empty-provider test comes after the comparisons, and its error message
                    // receives the login read from the directory.
                    if (activitiesProvider == null || activitiesProvider.Count == 0)
                    {
                        businessResult.Violations.Add(BusinessErrorKindsPV.Rule.EmptyResult, BusinessViolationLevel.Error, "Core.Right.Message.AuthenticationThirdError", login);
                        return;
                    }
                }
            }
            else if (installedLicence.ClientKind == Progiciel.Data.Licence.ClientKind.Central && (role & UserRoleKinds.ChefExploitation) == UserRoleKinds.ChefExploitation)
            {
                // A Central client without a provider licence refuses users who hold the
                // ChefExploitation role.
                businessResult.AddError(BusinessErrorKindsPV.EntityRef.LoadingError, "Core.Right.Message.OrganismLicenceUseError");
            }
        }
    }
}
