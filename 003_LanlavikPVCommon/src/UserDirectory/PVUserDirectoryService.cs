/*
 * Keeps a user directory in the SQL tables PV.Users and PV.UserDirectoryDomain, with domain names
 * read from IP.Domain. It covers domain and user create, read, update and delete, login and
 * password authentication, and password change or reset with a stored expiration date. Most public
 * overrides forward to an internal or private overload with a needAccessAllowed flag, so rights
 * are checked at the public entry and internal calls skip them. The rights checks load the caller
 * from ServiceContext.Current.UserId and climb from CurrentUser to DomainAdmin to
 * UserDirectoryAdmin. Each data step runs in its own transaction scope or DataAccessSession and
 * commits only when its BusinessResult holds no violation, with SqlException mapped into
 * violations. Client identifiers come from the newest IP.Licence row or from a farm group's
 * CustomerId.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.MWC;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Security;
using Lanlavik.Security.Cryptography;
using Lanlavik.ServiceModel.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;



namespace Lanlavik.PV.Common.UserDirectory
{
    /// <summary>
    /// Service de gestion des utilisateurs dans le domaine transactionnel PV
    /// </summary>
    public class PVUserDirectoryService : UserDirectoryBase
    {

        /// <summary>
        /// Indicateur de mise en oeuvre de la  securité intégrée par le service.
        /// </summary>
        /// <remarks>
        /// Systéme d'exploitation long en implementation des fonctions de UserDirectoryBase.
        /// </remarks>
        /// <value>
        /// Valeur "<c>true</c>" servi par défaut par l'implementation du service.
        /// </value>
        /// <returns>
        /// Valeur "<c>true</c>" servi par défaut par l'implementation du service.
        /// </returns>
        public override bool UseEmbeddedSecurity => true;

        /// <summary>
        /// Encodage du mot de passe dans la base
        /// </summary>
        /// <param name="password">chaîne a encoder</param>
        /// <returns>mot de passe encodé</returns>
        static string EncodePassword(string password)
        {
            // Every stored EncodedPassword is produced here, by CreateUser,
            // CreateUserDirectoryAdmin and UpdatePassword. Checks never decode it: ChangePassword
            // and authentication hand the plain text and the stored value to
            // PasswordHelper.CheckPassword.
            return PasswordHelper.EncodePassword(password);
        }

        /// <summary>
        /// Décodage du mot de passe stocké en base AES
        /// </summary>
        /// <param name="password">chaîne encodée en AES</param>
        /// <returns>mot de passe décodé</returns>
        public static string DecodeAESPassword(string password)
        {
            // Decryption goes to a new AESEncodingHelper on each call, so the input must be a
            // string that this helper encrypted.
            return new AESEncodingHelper().DecryptString(password);
        }

        #region Implementation of security verifications

        /// <summary>
        /// Vérifie que l'utilisateur courant a les bons droits d'accès au service de gestion des utilisateur (ajout, suppression ou audition des propriétés étendues).
        /// </summary>
        private bool IsUserDirectoryAdminAccessAllowed(out BusinessResult businessResult)
        {
            // Directory administration is not tied to a domain or a target user, so -1 and
            // Guid.Empty are passed. Only a caller who is root and has no domain passes, as the
            // UserDirectoryAdmin case requires.
            return IsAccessAllowed(AccessLevel.UserDirectoryAdmin, -1, Guid.Empty, out businessResult);
        }

        /// <summary>
        /// Vérifie que l'utilisateur courant a les bons droits d'accès au service de gestion des utilisateur (ajout, suppression ou audition des propriétés étendues)
        /// d'un domaine donnée.
        /// </summary>
        /// <param name="targetDomainId">Domaine cible optionel, si aucune domaine (null) est spécifié comme domaine cible alors le domaine cible sera le domaine courant.</param>
        private bool IsDomainAdminAccessAllowed(int targetDomainId, out BusinessResult businessResult)
        {
            // Passes when the context caller is root in targetDomainId, or else is a domain-less
            // root. The caller comes from ServiceContext through the four-argument overload, so a
            // context without a user is always refused.
            return IsAccessAllowed(AccessLevel.DomainAdmin, targetDomainId, Guid.Empty, out businessResult);
        }

        /// <summary>
        /// Vérifie que l'utilisateur donnée à le droit d'avoir accès au données publiques (specifié par le domaine cible et l'identifiant de l'utilisateur)
        /// </summary>
        /// <param name="targetDomainId">Domaine cible.</param>
        /// <param name="targetUserId">Identifiant de l'utilisateur cible.</param>
        private bool IsUserAccessAllowed(int targetDomainId, Guid targetUserId, out BusinessResult businessResult)
        {
            // targetUserId is passed both as the target and as the user whose rights are checked,
            // so the rights tested are the target's own. A target whose domain is targetDomainId
            // passes the CurrentUser test on its own row. A target with no domain gets past the
            // first two tests only to the directory-admin test, so it passes only when it is root.
            return IsAccessAllowed(AccessLevel.CurrentUser, targetDomainId, targetUserId, targetUserId, out businessResult);
        }

        /// <summary>
        /// Vérifie que l'utilisateur courant du contexte à le droit d'avoir accès au domaine cible.
        /// </summary>
        /// <param name="targetDomainId">Domaine cible.</param>
        private bool IsUserAccessAllowed(int targetDomainId, out BusinessResult businessResult)
        {
            // Without a context user the level stays Anonymous and the id stays Guid.Empty. The
            // final overload has no case for Anonymous, so that path always ends with the
            // UnallowedOperation violation and false.
            Guid contextUserId = Guid.Empty;
            AccessLevel accessLevel = AccessLevel.Anonymous;

            if (!String.IsNullOrEmpty(ServiceContext.Current.UserId))
            {
                // The context holds the user id as a string. new Guid throws FormatException when
                // that string is not a well-formed GUID.
                contextUserId = new Guid(ServiceContext.Current.UserId);
                accessLevel = AccessLevel.CurrentUser;
            }

            // The context user is both target and caller here. The check passes when that user
            // belongs to targetDomainId, is root there, or is a root with no domain.
            return IsAccessAllowed(accessLevel, targetDomainId, contextUserId, contextUserId, out businessResult);
        }

        /// <summary>
        /// Vérifie que l'utilisateur courant à le droit d'avoir accès au données publiques (specifié par le domaine cible et l'identifiant de l'utilisateur courant).
        /// </summary>
        private bool IsCurrentUserAccessAllowed(int targetDomainId, Guid targetUserId, out BusinessResult businessResult)
        {
            // Unlike the three-argument IsUserAccessAllowed, the caller here is the context user,
            // not the target. Another user of the same domain is therefore refused unless the
            // caller is root of that domain or a domain-less root.
            return IsAccessAllowed(AccessLevel.CurrentUser, targetDomainId, targetUserId, out businessResult);
        }

        /// <summary>
        /// Vérifie que l'utilisateur anonyme à le droit d'avoir accès au données publiques.
        /// </summary>
        private bool IsAnonymousAccessAllowed(out BusinessResult businessResult)
        {
            // With Anonymous no user is loaded and the switch has no matching case. This therefore
            // always returns false with an UnallowedOperation violation.
            return IsAccessAllowed(AccessLevel.Anonymous, -1, Guid.Empty, Guid.Empty, out businessResult);
        }

        /// <summary>
        /// Vérifie le droit d'accès à un service donné.
        /// </summary>
        /// <param name="neededAccessLevel">Spécifie le niveau d'accès à vérifier</param>
        /// <param name="targetDomainId">Domaine cible optionel, Cette paramètre n'est pas pertinent pour certain niveau d'accès.</param>
        /// <param name="targetUserId">Identifiant de l'utilisateur cible.</param>
        private bool IsAccessAllowed(AccessLevel neededAccessLevel, int targetDomainId, Guid targetUserId, out BusinessResult businessResult)
        {
            // The caller's identity always comes from ServiceContext.Current.UserId. An empty
            // value downgrades the request to Anonymous whatever level was asked for, and the
            // final overload refuses that level.
            if (!String.IsNullOrEmpty(ServiceContext.Current.UserId))
            {
                return IsAccessAllowed(neededAccessLevel, targetDomainId, targetUserId, new Guid(ServiceContext.Current.UserId), out businessResult);
            }

            return IsAccessAllowed(AccessLevel.Anonymous, targetDomainId, targetUserId, Guid.Empty, out businessResult);
        }

        /// <summary>
        /// Vérifie le droit d'accès à un service donné pour un utilisateur donné.
        /// <remarks>
        /// Cet méthode existe principalement pour faire des vérification d'accès du domaine courant à un domaine cible qui boucle sur toute les utilisateurs directory
        /// ( Exemple GetAllUsers ).
        /// </remarks>
        /// </summary>
        /// <param name="neededAccessLevel">Spécifie le niveau d'accès à vérifier</param>
        /// <param name="targetDomainId">Domaine cible optionel, Cette paramètre n'est pas pertinent pour certain niveau d'accès.</param>
        /// <param name="targetUserId">Identifiant de l'utilisateur cible.</param>
        /// <param name="currentUserId">Identifiant de l'utilisateur cible (Visiteur).</param>
        private bool IsAccessAllowed(AccessLevel neededAccessLevel, int targetDomainId, Guid targetUserId, Guid currentUserId, out BusinessResult businessResult)
        {
            User currentUser = null;

            // The caller is read with needAccessAllowed false because the aim is to learn the
            // caller's own rights, not to check access to them. If the id is unknown or empty,
            // GetUser's UserIdNotFound violation comes back through businessResult and false is
            // returned.
            if (neededAccessLevel != AccessLevel.Anonymous)
            {
                // Get current user ( User sur lequel on vérifie les droits d'accés )
                currentUser = GetUser(currentUserId, false, out businessResult);
                if (businessResult.HasViolations())
                {
                    return false;
                }
            }

            return IsAccessAllowed(neededAccessLevel, targetDomainId, targetUserId, currentUser, out businessResult);
        }

        /// <summary>
        /// Vérifier le droit d'accès à un service donné pour un utilisateur donné.
        /// <remarks>
        /// Cet méthode existe principalement pour faire des vérification d'accès du domaine courant à un domaine cible qui boucle sur toute les utilisateurs directory
        /// ( Exemple GetAllUsers ).
        /// </remarks>
        /// </summary>
        /// <param name="neededAccessLevel">Spécifie le niveau d'accès à vérifier</param>
        /// <param name="targetDomainId">Domaine cible optionel, Cette paramètre n'est pas pertinent pour certain niveau d'accès.</param>
        /// <param name="targetUserId">Identifiant de l'utilisateur cible.</param>
        /// <param name="currentUser">Utilisateur courant.</param>
        private bool IsAccessAllowed(AccessLevel neededAccessLevel, int targetDomainId, Guid targetUserId, User currentUser, out BusinessResult businessResult)
        {
            // Every level except Anonymous needs a loaded caller. CheckNullParameter runs before
            // the switch dereferences currentUser.
            if (neededAccessLevel != AccessLevel.Anonymous)
            {
                ParameterHelper.CheckNullParameter(currentUser, "currentUser");
            }

            businessResult = new BusinessResult();
            // The levels escalate: CurrentUser falls back to DomainAdmin, which falls back to
            // UserDirectoryAdmin. Example with a non-root caller in domain 5: a CurrentUser
            // request on domain 5 for the caller's own id passes at the first test. A request on
            // domain 7 drops to DomainAdmin, which fails on the wrong domain, then to
            // UserDirectoryAdmin, which fails because the caller has a domain.
            switch (neededAccessLevel)
            {
                case AccessLevel.CurrentUser:
                    // Vérifier l'accès a un utilisateur
                    if (((currentUser.Domain != null && currentUser.Domain.Id == targetDomainId && currentUser.Id == targetUserId) || IsAccessAllowed(AccessLevel.DomainAdmin, targetDomainId, targetUserId, currentUser, out businessResult)) == true)
                    {
                        return true;
                    }

                    break;

                case AccessLevel.DomainAdmin:
                    // Vérifier l'accès au service de gestion de utilisateurs
                    if (((currentUser.Domain != null && currentUser.Domain.Id == targetDomainId && currentUser.IsRoot == true) || IsAccessAllowed(AccessLevel.UserDirectoryAdmin, targetDomainId, targetUserId, currentUser, out businessResult)) == true)
                    {
                        return true;
                    }

                    break;

                case AccessLevel.UserDirectoryAdmin:
                    // Vérifier l'accès au service de gestion de utilisateurs
                    if (currentUser.IsRoot == true && currentUser.Domain == null)
                    {
                        return true;
                    }

                    break;
            }

            // The result is recreated here, so a refusal carries exactly one UnallowedOperation
            // violation whatever the recursive calls above left in businessResult.
            businessResult = new BusinessResult();
            businessResult.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.UnallowedOperation, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.UnallowedOperation");
            return false;
        }

        #endregion

        #region Implementation of Domain

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        public override bool AreDomainsSupported
        {
            // Domains are always supported here: they are rows of PV.UserDirectoryDomain, named
            // through a join with IP.Domain.
            get { return true; }
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainInfo">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void CreateDomain(DomainDescription domainInfo, out BusinessResult businessResult)
        {
            PVUserDirectoryRuleService rulesService;
            BusinessResult tempBusinessResult;
            SqlCommand sqlCommand = null;

            ParameterHelper.CheckNullParameter(domainInfo, "domainInfo");

            // Vérification des droits d'accès

            if (!IsUserDirectoryAdminAccessAllowed(out businessResult))
            {
                return;
            }

            // Only the id is inserted. GetDomain and GetDomains read the name through an inner
            // join on IP.Domain, so a new domain is visible to them only when the same id exists
            // in IP.Domain.
            rulesService = new PVUserDirectoryRuleService();

            businessResult = new BusinessResult();

            // Vérification de l'unicité de l'identifiant du domaine
            rulesService.CheckDomainIdUnicity(domainInfo, out tempBusinessResult);
            // The unicity rule runs before any transaction opens, and a duplicate id stops the
            // insert. A duplicate that still reaches the database surfaces as a SqlException,
            // which the handler below maps onto domainInfo in businessResult.
            businessResult.Merge(tempBusinessResult);


            if (businessResult.HasViolations() == false)
            {
                // RequiresNew gives the insert its own transaction, separate from any ambient one.
                // Without Complete the scope rolls back when it is disposed.
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Lanlavik.Progiciel.Data.Connect())
                    {
                        connect.Open();

                        string txtCommand = "INSERT INTO PV.UserDirectoryDomain (Id) VALUES (@DomainId);";

                        try
                        {
                            using (sqlCommand = connect.CreateSqlCommand(txtCommand))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainInfo.Id));
                                sqlCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            SqlDataExceptionHandler<DomainDescription> exceptionHandler = new SqlDataExceptionHandler<DomainDescription>();
                            exceptionHandler.Analyze(sqlException, domainInfo, businessResult);
                        }

                        // Complete is called only when no violation was recorded, so a mapped SQL
                        // error rolls the insert back instead of committing.
                        if (businessResult.HasViolations() == false)
                        {
                            scope.Complete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainInfo">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void UpdateDomain(DomainDescription domainInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(domainInfo, "domainInfo");

            // Vérification des droits d'accès
            if (!IsUserDirectoryAdminAccessAllowed(out businessResult))
            {
                return;
            }

            businessResult = new BusinessResult();
            BusinessResult tempBusinessResult;
            // Nothing is written to the database. After the rights check the method only reloads
            // the domain, so its only effect is to report DomainIdNotFound, or a mapped SQL
            // violation, for an unknown id.
            GetDomain(domainInfo.Id, false, out tempBusinessResult);
            businessResult.Merge(tempBusinessResult);
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainId">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void DeleteDomain(int domainId, out BusinessResult businessResult)
        {
            string txtCommand = string.Empty;
            string txtCommand2 = string.Empty;
            SqlCommand sqlCommand = null;

            // Vérification des droits d'accès

            if (!IsUserDirectoryAdminAccessAllowed(out businessResult))
            {
                return;
            }

            // The existence check writes into the same out parameter, so its DomainIdNotFound
            // violation is what the caller receives when the domain is missing.
            this.GetDomain(domainId, false, out businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // The domain's users are deleted before the domain row. Both statements share
                    // one connection inside one RequiresNew scope, so either both deletions commit
                    // or neither does.
                    txtCommand = "DELETE PV.Users WHERE PV.Users.DomainId = @DomainId;";
                    txtCommand2 = "DELETE PV.UserDirectoryDomain WHERE PV.UserDirectoryDomain.Id = @DomainId ;";

                    try
                    {
                        // Suppression des PVUser
                        using (sqlCommand = connect.CreateSqlCommand(txtCommand))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            sqlCommand.ExecuteNonQuery();
                        }

                        // Suppression des domaine utilisateur
                        using (sqlCommand = connect.CreateSqlCommand(txtCommand2))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            sqlCommand.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // Analyse des éventuels erreurs pouvant survenir suite aux contraintes SQL
                        SqlDataExceptionHandler<User> exceptionHandlerPV = new SqlDataExceptionHandler<User>();
                        // The same exception is analysed twice, once as a User error and once as a
                        // DomainDescription error. A constraint failure from either statement is
                        // therefore mapped into businessResult.
                        exceptionHandlerPV.Analyze(sqlException, businessResult);

                        SqlDataExceptionHandler<DomainDescription> exceptionHandlerIP = new SqlDataExceptionHandler<DomainDescription>();
                        exceptionHandlerIP.Analyze(sqlException, businessResult);
                    }

                    if (businessResult.HasViolations() == false)
                    {
                        scope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        public static List<string> GetClientIds(Connect conn, BusinessResult br)
        {
            // Reads every ClientId from IP.Licence for one domain. CreateDomainIdParameter takes
            // no domain argument, so the domain is the one the data layer treats as current, not
            // one chosen by the caller. An empty list means no licence row was found.
            var listClientIds = new List<string>();

            string txtCommand = @"
SELECT IP.Licence.ClientId
FROM IP.Licence
WHERE IP.Licence.DomainId = @DomainId
";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(txtCommand))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
                    {
                        while (readerResult.Read())
                        {
                            listClientIds.Add(readerResult.GetString(0));
                        }
                    }

                    // The session is completed only when br has no violation, so a failed read
                    // does not commit.
                    if (br.IsSuccess)
                        session.Complete();
                }
            }

            return listClientIds;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <returns>BusinessResult<string></returns>
        public static BusinessResult<string> GetClientId(ConnectBase connectLocal, int domainId)
        {
            var result = new BusinessResult<string>();

            // TOP 1 with ORDER BY LicenceId DESC picks the licence with the highest id for this
            // domain and the configured application name. Example: licences 12 and 15 exist for
            // the domain, so the ProviderClientId of 15 is returned. With no row, Value stays null
            // and no violation is added.
            string txtCommand = @"SELECT TOP 1 IP.Licence.ProviderClientId
                            FROM IP.Licence
                            WHERE IP.Licence.DomainId = @DomainId
                            AND IP.Licence.ApplicationName = @ApplicationName
                            ORDER BY IP.Licence.LicenceId DESC;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connectLocal, result))
            {
                using (var cmd = session.Connection.CreateSqlCommand(txtCommand))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@ApplicationName", ConfigurationDeployment.ApplicationInformations.ApplicationName));

                    using (var sqlDataReader = cmd.ExecuteReader())
                    {
                        if (sqlDataReader.Read())
                        {
                            result.Value = SqlQueryService.GetStringFromDataReader(sqlDataReader, "ProviderClientId");
                        }
                    }
                }
                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        internal BusinessResult<DomainDescription> GetDomain(int domainId, bool needAccessAllowed, Connect connect)
        {
            string txtCommand = string.Empty;

            BusinessResult<DomainDescription> result = new BusinessResult<DomainDescription>();
            DomainDescription domain = null;

            // When the ambient ServiceContext has no domain (-1), its DomainId property is written
            // through reflection with the requested id. Later code in the same context that reads
            // the current domain then sees this one. A context already bound to a domain is left
            // unchanged.
            if (Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId == -1 && Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId != domainId)
                Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.GetType().GetProperty("DomainId").SetValue(Lanlavik.Progiciel.ServiceModel.ServiceContext.Current, domainId, System.Reflection.BindingFlags.NonPublic, null, null, null);

            // Vérification du droit d'accès au domaine.
            BusinessResult businessResult;
            // The rights check uses the context user as caller. It is skipped entirely when
            // needAccessAllowed is false, which is what every internal caller passes.
            if (needAccessAllowed == true && !IsUserAccessAllowed(domainId, out businessResult))
            {
                result.Merge(businessResult);
                return result;
            }

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // GetConnectLocal receives the caller's connection, which may be null. The finally
                // block passes both connections to DisposeConnectLocal, so the local connection is
                // released even when the query throws.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    txtCommand = @"SELECT PV.UserDirectoryDomain.Id,
                                               IP.Domain.Name
                                          FROM PV.UserDirectoryDomain
                                          INNER JOIN IP.Domain ON IP.Domain.Id = PV.UserDirectoryDomain.Id
                                          WHERE PV.UserDirectoryDomain.Id = @DomainId;";

                    // Récupération des information du domaine.
                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(txtCommand))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            // The loop keeps the last row read. No row leaves domain null, which
                            // is reported after the scope closes.
                            while (reader.Read())
                            {
                                domain = new DomainDescription();

                                domain.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                domain.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            }
                        }
                    }


                    if (domain != null)
                    {
                        // Il n'est pas possible de passer par ServiceContext pour recuperer le clientId car le UserId peut etre different dans le contexte courant.
                        domain.ProviderClientId = null;   // Forcer le calcul
                        var clientIdResult = GetClientId(connectLocal, domainId);
                        result.Merge(clientIdResult);
                        domain.ProviderClientId = clientIdResult.Value;
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandler<DomainDescription> exceptionHandler = new SqlDataExceptionHandler<DomainDescription>();
                    exceptionHandler.Analyze(sqlException, result);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                // A SqlException mapped into result prevents Complete, so the scope rolls back.
                // The method still returns a result instead of throwing.
                if (result.HasViolations() == false)
                {
                    scope.Complete();
                }
            }

            // Si le domaine n est pas trouvé alors joute d'une violation 
            if (domain == null)
            {
                // DomainIdNotFound is added whenever no row was read, including after a SQL error.
                // A failed lookup can therefore carry both the mapped SQL violation and this one.
                result.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.DomainIdNotFound, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.DomainIdNotFound");
            }

            result.Value = domain;
            return result;
        }

        internal DomainDescription GetDomain(int domainId, bool needAccessAllowed, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // A null connection makes GetConnectLocal supply one. The typed result is flattened
            // into the out parameter, and its Value is returned, which is null when the domain is
            // not found.
            BusinessResult<DomainDescription> result = this.GetDomain(domainId, needAccessAllowed, null);
            businessResult.Merge(result);

            return result.Value;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainId">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override DomainDescription GetDomain(int domainId, out BusinessResult businessResult)
        {
            // Récupération des information du domaine en vérifiant les droits d'accès.
            return GetDomain(domainId, true, out businessResult);
        }

        private IEnumerable<DomainDescription> GetDomains(bool needAccessAllowed, out BusinessResult businessResult)
        {
            string txtCommand = string.Empty;
            SqlCommand sqlCommand = null;
            List<DomainDescription> result = new List<DomainDescription>();

            // Vérification des droits d'accès.
            if (needAccessAllowed && !IsUserDirectoryAdminAccessAllowed(out businessResult))
            {
                // A caller who is not a directory administrator gets null rather than an empty
                // list, with the violation in businessResult.
                return null;
            }

            businessResult = new BusinessResult();

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Only Id and Name are filled; unlike GetDomain, ProviderClientId is not
                    // looked up. Rows without a matching IP.Domain entry are dropped by the inner
                    // join.
                    txtCommand = @"SELECT PV.UserDirectoryDomain.Id,
                                                IP.Domain.Name
                                         FROM PV.UserDirectoryDomain
                                         INNER JOIN IP.Domain ON IP.Domain.Id = PV.UserDirectoryDomain.Id;";

                    try
                    {
                        // Connexion à la base de donnée IP des domaines.
                        using (sqlCommand = connect.CreateSqlCommand(txtCommand))
                        {
                            using (SqlDataReader reader = sqlCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    DomainDescription domain = new DomainDescription();
                                    domain.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                    domain.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                    result.Add(domain);
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<DomainDescription> exceptionHandler = new SqlDataExceptionHandler<DomainDescription>();
                        exceptionHandler.Analyze(sqlException, businessResult);
                    }

                    if (businessResult.HasViolations() == false)
                    {
                        scope.Complete();
                    }
                }
            }

            // An empty result yields an empty list plus a Fatal DomainsNotFound violation, so
            // callers that test HasViolations treat having no domains as a failure.
            if (result.Count == 0)
            {
                businessResult.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.DomainsNotFound, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.DomainsNotFound");
            }

            return result;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="businessResult">Resultat opération</param>
        public override IEnumerable<DomainDescription> GetDomains(out BusinessResult businessResult)
        {
            // Récupération des informations des domaines en vérifiant les droits d'Accès
            return this.GetDomains(true, out businessResult);
        }
        #endregion

        #region Implementation of User

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userDirectoryAdmin">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void CreateUserDirectoryAdmin(User userDirectoryAdmin, out BusinessResult businessResult)
        {
            string txtCommand;
            PVUserDirectoryRuleService rulesService;
            BusinessResult tempBusinessResult;
            SqlCommand sqlCommand = null;

            ParameterHelper.CheckNullParameter(userDirectoryAdmin, "userDirectoryAdmin");

            rulesService = new PVUserDirectoryRuleService();
            businessResult = new BusinessResult();

            // Gestion de l'identifiant utilisateur.
            if (GuidHelper.IsNullOrEmpty(userDirectoryAdmin.Id))
            {
                // The new GUID is written onto the passed object, so the caller can read the
                // assigned id after the call.
                userDirectoryAdmin.Id = Guid.NewGuid();
            }

            // Vérification de l'unicité du login
            rulesService.CheckUserLogOnUnicity(userDirectoryAdmin, out tempBusinessResult);
            businessResult.Merge(tempBusinessResult);
            // The user unicity rule runs only when the login rule passed. Both must be free of
            // violations before anything is written.
            if (tempBusinessResult.HasViolations() == false)
            {
                    // Vérification de l'unicité de l'utilisateur
                rulesService.CheckUserUnicity(userDirectoryAdmin, out tempBusinessResult);
                businessResult.Merge(tempBusinessResult);

                if (tempBusinessResult.HasViolations() == false &&
                    businessResult.HasViolations() == false)
                {
                    using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                    {
                        using (Connect connect = new Connect())
                        {
                            connect.Open();

                            // Enregistrement de l'utilisateur gestionnaire du service
                            txtCommand = @"INSERT INTO PV.Users (Id, LastName, Login, EncodedPassword, IsRoot) 
                                                       VALUES (@UserId, @LastName, @Login, @Password, @IsRoot);";

                            try
                            {
                                using (sqlCommand = connect.CreateSqlCommand(txtCommand))
                                {
                                    sqlCommand.Parameters.Clear();

                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userDirectoryAdmin.Id));
                                    // @LastName receives the login, not
                                    // userDirectoryAdmin.LastName, and FirstName and Email are not
                                    // part of the insert.
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@LastName", userDirectoryAdmin.Login));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Login", userDirectoryAdmin.Login));

                                    // A null password is replaced by an empty string on the object
                                    // itself before encoding, so EncodePassword never receives
                                    // null.
                                    if (userDirectoryAdmin.Password == null)
                                    {
                                        userDirectoryAdmin.Password = string.Empty;
                                    }

                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Password", EncodePassword(userDirectoryAdmin.Password)));
                                    // IsRoot is fixed to 1 and DomainId is not in the column list.
                                    // GetUser later reads this row with a null domain, which is
                                    // what the UserDirectoryAdmin rights level tests for.
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRoot", 1));

                                    sqlCommand.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                SqlDataExceptionHandler<User> exceptionHandler = new SqlDataExceptionHandler<User>();
                                exceptionHandler.Analyze(sqlException, userDirectoryAdmin, businessResult);
                            }

                            if (businessResult.HasViolations() == false)
                            {
                                scope.Complete();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userInfo">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override Guid CreateUser(User userInfo, out BusinessResult businessResult)
        {
            string txtCommand;
            PVUserDirectoryRuleService rulesService;
            var rules = new Common.UserDirectory.PVUserDirectoryRule();

            ParameterHelper.CheckNullParameter(userInfo, "userInfo");
            ParameterHelper.CheckNullParameter(userInfo.Domain, "userInfo.Domain");

            // Vérification des droits d'accès
            if (!IsDomainAdminAccessAllowed(userInfo.Domain.Id, out businessResult))
            {
                // The caller must be root of the target domain or a domain-less root. Otherwise
                // Guid.Empty is returned with the violation.
                return Guid.Empty;
            }

            BusinessResult tempBusinessResult;
            rulesService = new PVUserDirectoryRuleService();
            businessResult = new BusinessResult();

            Boolean passwordEncoded = false;

            // Gestion de l'identifiant utilisateur.
            if (GuidHelper.IsNullOrEmpty(userInfo.Id))
            {
                // The generated id is written onto userInfo and is also the value returned on
                // success.
                userInfo.Id = Guid.NewGuid();
            }

            Guid result = userInfo.Id;

            // Required fields are checked before any database read, so an incomplete user stops
            // here without a domain lookup.
            rules.CheckUserRequiredFields(userInfo, DeploymentMode.isFAH, businessResult);
            if (businessResult.HasViolations())
                return Guid.Empty; 

            // Récupération des information du domaine.
            userInfo.Domain = this.GetDomain(userInfo.Domain.Id, false, out tempBusinessResult);


            // The incoming Domain may carry only an Id; it has been replaced by the stored domain
            // with name and ProviderClientId. An unknown domain id stops the creation with
            // DomainIdNotFound.
            businessResult.Merge(tempBusinessResult);
            if (businessResult.HasViolations())
            {
                return Guid.Empty;
            }

            // Vérification de l'unicité du login
            rulesService.CheckUserLogOnUnicity(userInfo, out tempBusinessResult);
            // Both unicity rules run even when the first one fails, so the result can hold both
            // violations together. Nothing is inserted if either rule reported a duplicate.
            businessResult.Merge(tempBusinessResult);

            // Vérification de l'unicité de l'utilisateur
            rulesService.CheckUserUnicity(userInfo, out tempBusinessResult);
            businessResult.Merge(tempBusinessResult);

            // Vérification du mot de passe
            if (!GuidHelper.IsNullOrEmpty(userInfo.Id) && !(string.IsNullOrEmpty(userInfo.Password)))
                passwordEncoded = userInfo.Password.Length == 76; // Le mot de passe dans userInfo vient décodé d'un appel Facade_SetUser, mais peut venir aussi encodé depuis PV_SetUser

            if (businessResult.HasViolations() == false)
            {
                // With a null connection and RequiresNew, the session provides its own connection
                // in a fresh transaction. Its handler type maps SQL errors as User errors into
                // businessResult.
                using (DataAccessSession<SqlDataExceptionHandler<User>> session = new DataAccessSession<SqlDataExceptionHandler<User>>(null, TransactionScopeOption.RequiresNew, businessResult))
                {
                    // Enregistrement de l'utilisateur
                    txtCommand = @"INSERT INTO PV.Users (Id, DomainId, FirstName, LastName, Login, Email, IsRoot, EncodedPassword) 
                                                       VALUES (@UserId, @DomainId, @FirstName, @LastName, @Login, @Email, @IsRoot, @EncodedPassword);";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(txtCommand))
                    {
                        cmd.Parameters.Clear();

                        cmd.Parameters.Add((SqlQueryService.CreateGuidParameter("@UserId", result)));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", userInfo.Domain.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@FirstName", userInfo.FirstName));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@LastName", userInfo.LastName));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Login", userInfo.Login));

                        if (userInfo.Password == null)
                        {
                            userInfo.Password = string.Empty;
                        }

                        // passwordEncoded is true when a non-empty password is exactly 76
                        // characters long; only then is the value written unchanged. Any other
                        // password, including an empty one, goes through EncodePassword. Length
                        // alone decides which path is taken.
                        if (passwordEncoded)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EncodedPassword", userInfo.Password));
                        }
                        else
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EncodedPassword", EncodePassword(userInfo.Password)));
                        }

                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Email", userInfo.Email));
                        cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsRoot", userInfo.IsRoot ? (short)1 : (short)0));
                        cmd.ExecuteNonQuery();
                    }

                    if (businessResult.HasViolations() == false)
                    {
                        session.Complete();
                    }
                    else
                    {
                        // After a recorded violation the session is not completed and Guid.Empty
                        // is returned, even though userInfo.Id was already assigned.
                        result = Guid.Empty;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userInfo">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void UpdateUser(User userInfo, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(userInfo, "userInfo");
            ParameterHelper.CheckNullParameter(userInfo.Domain, "userInfo.Domain");
            // Vérification des droits d'accès

            if (!IsCurrentUserAccessAllowed(userInfo.Domain.Id, userInfo.Id, out businessResult))
            {
                // The caller must be the user being updated, a root of that domain or a
                // domain-less root. Otherwise the access violation is returned.
                return;
            }

            BusinessResult rootBusinessResult;
            // Any update whose userInfo.IsRoot is true needs domain-admin rights on the domain,
            // even one that keeps an existing root flag unchanged. A user without those rights
            // cannot set root on their own row.
            if (userInfo.IsRoot && !IsDomainAdminAccessAllowed(userInfo.Domain.Id, out rootBusinessResult))
            {
                businessResult = rootBusinessResult;
                return;
            }

            businessResult = new BusinessResult();

            // Vérification des information de l'utilisateur.
            businessResult = CheckUserInfosBeforeUpdate(userInfo);

            // The empty result created above has been replaced by the checks' own result. That
            // result holds the domain, required-field, existing-user or login-unicity violation,
            // whichever failed first.
            if (businessResult.HasViolations())
            {
                return;
            }

            if (businessResult.HasViolations() == false)
            {
                using (DataAccessSession<SqlDataExceptionHandler<User>> session = new DataAccessSession<SqlDataExceptionHandler<User>>(null, TransactionScopeOption.RequiresNew, businessResult))
                {

                    // The password column is not part of this update; passwords change only
                    // through UpdatePassword. DomainId is written back, but
                    // CheckUserInfosBeforeUpdate has already refused any change of domain.
                    string txtCommand = @"UPDATE      PV.Users 
                                    SET         PV.Users.FirstName = @FirstName,
                                                PV.Users.LastName = @LastName,
                                                PV.Users.Login = @Login,
                                                PV.Users.IsRoot = @IsRoot,
                                                PV.Users.Email = @Email,
                                                PV.Users.DomainId = @DomainId
                                     WHERE PV.Users.Id = @UserId ;";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(txtCommand))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userInfo.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@FirstName", userInfo.FirstName));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@LastName", userInfo.LastName));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Login", userInfo.Login));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Email", userInfo.Email));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", userInfo.Domain.Id));
                        // IsRoot is sent as an int here, while the inserts use a small int. The
                        // value written is 1 or 0 either way.
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsRoot", userInfo.IsRoot ? (int?)1 : (int?)0));
                        cmd.ExecuteNonQuery();

                        if (businessResult.HasViolations() == false)
                        {
                            session.Complete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows ResetPassword by login but stores the supplied expiration date instead of the
        /// day before today. The user is looked up with needAccessAllowed false, and UpdatePassword
        /// opens its own connection, writing into br.
        /// </summary>
        public void ResetPasswordWithDate(int domainId, string userLogin, string newPassword, DateTime expirationDate, out BusinessResult br)
        {
            br = new BusinessResult();

            // The new password is checked in plain form before any lookup, so a rejected password
            // never reaches the database.
            PVUserDirectoryRule.CheckUserPasswordConsistency(newPassword, DeploymentMode.isFAH, br);

            if (br.HasViolations())
            {
                return;
            }

            // br is reassigned by the lookup, so from here on violations come from GetUser or
            // UpdatePassword.
            var user = GetUser(domainId, userLogin, false, out br);
            if (br.HasViolations())
            {
                return;
            }

            user.Password = newPassword;
            string encodedPassword = UpdatePassword(user, null, br);
            if (br.HasViolations())
            {
                return;
            }

            // The expiration record uses the encoded value UpdatePassword just wrote, so the
            // stored hash matches the new password. It is saved only after the password update
            // reported no violation.
            UpdateExpirationDate(user.Id, encodedPassword, expirationDate);
        }

        public void UpdateExpirationDate(Guid userId, string encodedPassword, DateTime expirationDate)
        {
            // The expiration record is built by GenerateNewPasswordExpirationInfo from the user
            // id, the encoded password and the date. It is then stored through
            // ExpirationDateDalService with no connection passed.
            var passwordExpirationInfo = GenerateNewPasswordExpirationInfo(userId, encodedPassword, expirationDate);
            SavePasswordExpirationDateAndHash(passwordExpirationInfo);
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userId">Donnée.</param>
        /// <param name="newPassword">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void ResetPassword(Guid userId, string newPassword, out BusinessResult br)
        {
            br = new BusinessResult();

            PVUserDirectoryRule.CheckUserPasswordConsistency(newPassword, DeploymentMode.isFAH, br);

            if (br.HasViolations())
            {
                return;
            }

            // Get userInfo.Domain.Id
            User userInfoTempo = this.GetUser(userId, false, out br);
            // The user's domain matters here because UpdatePassword matches the row by both id and
            // domain.
            if (br.HasViolations())
            {
                return;
            }

            userInfoTempo.Password = newPassword;
            string encodedPassword = UpdatePassword(userInfoTempo, null, br);
            if (br.HasViolations())
            {
                return;
            }

            // The expiration date is set to the day before today, so right after a reset the
            // stored date is already in the past.
            UpdateExpirationDate(userInfoTempo.Id, encodedPassword, System.DateTime.Today.AddDays(-1));
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userId">Donnée.</param>
        /// <param name="newPassword">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void ResetPassword(int domainId, string userLogin, string newPassword, out BusinessResult br)
        {
            br = new BusinessResult();

            PVUserDirectoryRule.CheckUserPasswordConsistency(newPassword, DeploymentMode.isFAH, br);

            if (br.HasViolations())
            {
                return;
            }

            // Get userInfo.Domain.Id
            User userInfoTempo = this.GetUser(domainId, userLogin, false, out br);
            if (br.HasViolations())
            {
                return;
            }

            // The plain password is set on the loaded object; UpdatePassword encodes it, writes it
            // and returns the encoded string. A negative domainId finds users that have no domain.
            userInfoTempo.Password = newPassword;
            string encodedPassword = UpdatePassword(userInfoTempo, null, br);
            if (br.HasViolations())
            {
                return;
            }

            UpdateExpirationDate(userInfoTempo.Id, encodedPassword, System.DateTime.Today.AddDays(-1));
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userId">Donnée.</param>
        /// <param name="oldPassword">Donnée.</param>
        /// <param name="newPassword">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void ChangePassword(Guid userId, string oldPassword, string newPassword, out BusinessResult businessResult)
        {
            // The user is loaded first, without a rights check, because the rights test needs the
            // user's domain. A user with no domain is tested with -1.
            User userInfo = this.GetUser(userId, false, out businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }
            // Vérification des droits d'accès
            if (!IsUserAccessAllowed(userInfo.Domain == null ? -1 : userInfo.Domain.Id, userInfo.Id, out businessResult))
            {
                return;
            }

            // The new password rules are applied after the rights test and before the old password
            // is compared.
            PVUserDirectoryRule.CheckUserPasswordConsistency(newPassword, DeploymentMode.isFAH, businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            // A null old password is compared as an empty string, which matches a stored encoding
            // of an empty password.
            if (oldPassword == null)
            {
                oldPassword = string.Empty;
            }

            // The old password is compared in plain form against the stored encoded value. A
            // mismatch puts WrongOldPassword on the user's Password property, and nothing is
            // written.
            if (!PasswordHelper.CheckPassword(oldPassword, userInfo.Password))
            {
                businessResult.EntitiesRef[userInfo].PropertiesRef["Password"].Violations.Add(FrameworkBusinessErrorKinds.DomainRef.WrongOldPassword, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.WrongOldPassword");
                return;
            }

            userInfo.Password = newPassword;
            string encodedPassword = UpdatePassword(userInfo, null, businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }

            // After a successful change the expiration date is one year from today, unlike a
            // reset, which dates it the day before today.
            UpdateExpirationDate(userInfo.Id, encodedPassword, System.DateTime.Today.AddYears(1));
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userId">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override void DeleteUser(Guid userId, out BusinessResult br)
        {
            string txtCommand;
            SqlCommand sqlCommand = null;

            // Récupération des information du domaine.
            User resultUser = this.GetUser(userId, false, out br);

            // The user is loaded without a rights check to learn its domain. The following test
            // accepts the user themself, a root of that domain or a domain-less root.
            if (br.HasViolations())
            {
                return;
            }

            // Vérification des droits d'accès
            if (!IsCurrentUserAccessAllowed(resultUser.Domain.Id, resultUser.Id, out br))
            {
                return;
            }

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Only the PV.Users row with this id is deleted here, in its own RequiresNew
                    // transaction that commits only when br has no violation.
                    txtCommand = "DELETE PV.Users WHERE PV.Users.Id = @UserId;";

                    try
                    {
                        using (sqlCommand = connect.CreateSqlCommand(txtCommand))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                            sqlCommand.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<User> exceptionHandler = new SqlDataExceptionHandler<User>();
                        exceptionHandler.Analyze(sqlException, br);
                    }

                    if (br.HasViolations() == false)
                    {
                        scope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="authenticationUserInfo">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override User AuthenticateUser(AuthenticationInfo authenticationUserInfo, out BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(authenticationUserInfo, "authenticatedUserInfo");

            br = new BusinessResult();
            User user = null;
            // The user is found by domain and login with needAccessAllowed false, so no rights
            // check runs and the call works with an anonymous context. GetUser also fills ClientId
            // for users in a domain.
            user = this.GetUser(authenticationUserInfo.DomainId, authenticationUserInfo.UserLogin, false, out br);

            if (br.HasViolations())
            {
                return null;
            }

            // Vérification du mot de passe de l'utilisateur.
            br.Merge(CheckPasswordForAuthentication(authenticationUserInfo, user));
            // Either failure returns null, with the violation in br saying whether the login or
            // the password was wrong.
            if (br.HasViolations())
            {
                return null;
            }

            return user;
        }

        private BusinessResult CheckPasswordForAuthentication(AuthenticationInfo authenticatedUserInfo, User user)
        {
            BusinessResult br = new BusinessResult();

            // A null or empty password is normalised to an empty string on the passed
            // AuthenticationInfo object itself.
            if (string.IsNullOrEmpty(authenticatedUserInfo.UserPass))
            {
                authenticatedUserInfo.UserPass = string.Empty;
            }

            // The plain password is checked against the stored encoded value. A mismatch is
            // recorded on the UserPass property of the authentication object, not on the user.
            if (!PasswordHelper.CheckPassword(authenticatedUserInfo.UserPass, user.Password))
            {
                br.EntitiesRef[authenticatedUserInfo].PropertiesRef["UserPass"].Violations.Add(FrameworkBusinessErrorKinds.DomainRef.WrongPassword, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.WrongPassword");
            }
            return br;
        }

        private static string UpdatePassword(User userInfo, ConnectBase connect) 
        {
            // The password is written with a new BusinessResult of its own; only the encoded
            // string comes back.
            return UpdatePassword(userInfo, connect, new BusinessResult());
        }

        private static string UpdatePassword(User userInfo, ConnectBase connect, BusinessResult businessResult)
        {
            string encodedPassword = string.Empty;

            using (DataAccessSession<SqlDataExceptionHandler<User>> session = new DataAccessSession<SqlDataExceptionHandler<User>>(connect, businessResult))
            {
                // The row is matched by id and domain, and -1 stands for no domain, matching rows
                // whose DomainId is NULL. Example: a domain-less admin gives @dominId = -1. The
                // first test compares DomainId NULL with -1 and is not true, so the second branch
                // matches. A user whose Domain differs from the row's DomainId is not updated.
                string commandText = @"   UPDATE PV.Users
                                    SET PV.Users.EncodedPassword = @password
                                    WHERE PV.Users.Id = @userId
                                        AND (PV.Users.DomainId = @dominId OR (@dominId = -1 AND PV.Users.DomainId IS NULL));";

                using (DataAccessCommand cmd = session.CreateSqlCommand(commandText))
                {
                    if (userInfo.Password == null)
                    {
                        userInfo.Password = string.Empty;
                    }

                    // The encoded string is both written and returned, so callers build the
                    // expiration hash from exactly the stored value.
                    encodedPassword = EncodePassword(userInfo.Password);
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@password", encodedPassword));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@dominId", userInfo.Domain == null ? -1 : userInfo.Domain.Id));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@userId", userInfo.Id));
                    cmd.ExecuteNonQuery();
                }

                // The session is completed only when the shared result has no violation, so a
                // mapped SQL error leaves the password unchanged.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return encodedPassword;
        }

        /// <summary>
        /// Cherche les infos du domaine associé afin de remplacer l'ID dans userInfo.Domain par l'intégralité des infos du domaine
        /// et vérifie les droits des l'utilisateur userInfo.
        /// </summary>
        public BusinessResult CheckUserInfosBeforeUpdate(User userInfo)
        {
            User resultUser = null;
            BusinessResult tempBusinessResult;
            PVUserDirectoryRule rules = new PVUserDirectoryRule();
            PVUserDirectoryRuleService rulesService = new Lanlavik.PV.Common.UserDirectory.PVUserDirectoryRuleService();

            // Récupération des information du domaine.
            userInfo.Domain = this.GetDomain(userInfo.Domain.Id, false, out tempBusinessResult);

            // userInfo.Domain is replaced by the stored domain, so it must be non-null on entry.
            // Each check returns its own result at the first failure, so only one group of
            // violations is reported.
            if (tempBusinessResult.HasViolations())
            {
                return tempBusinessResult;
            }

            // Vérification des infos du utilisateur.
            rules.CheckUserRequiredFields(userInfo, DeploymentMode.isFAH, tempBusinessResult);

            // Required fields are checked against the reloaded domain object that was just put on
            // userInfo.
            if (tempBusinessResult.HasViolations())
            {
                return tempBusinessResult;
            }

            // Récupération des information de l'utilisateur.
            resultUser = this.GetUser(userInfo.Id, false, out tempBusinessResult);

            // The stored user is loaded by id to compare its current domain with the requested
            // one. An unknown id ends here with UserIdNotFound.
            if (tempBusinessResult.HasViolations())
            {
                return tempBusinessResult;
            }

            // On ne peut pas changer le domaine d'un utilisateur
            if (resultUser.Domain.Id != userInfo.Domain.Id)
            {
                // Moving a user to another domain is refused with UserDomainIdChangeNotAllowed,
                // before any login check.
                tempBusinessResult.AddError(FrameworkBusinessErrorKinds.DomainRef.UserDomainIdChangeNotAllowed, ResourceTypes.Custom, "Startup.Errors.UserDomainIdChangeNotAllowed");
                return tempBusinessResult;
            }

            // Vérification de l'unicité du login
            rulesService.CheckUserLogOnUnicity(userInfo, out tempBusinessResult);
            // The result returned is that of the login unicity check alone, since every earlier
            // step ended with no violation.
            tempBusinessResult.HasViolations();

            return tempBusinessResult;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        public override BusinessResult<IEnumerable<User>> GetAllUsers()
        {
            BusinessResult<IEnumerable<User>> returnResult = new BusinessResult<IEnumerable<User>>();
            HashSet<User> users = new HashSet<User>();
            BusinessResult<IEnumerable<User>> usersFromDatabase;

            // Get current datasource
            string sqlDataSource = new SqlHelper().DataSource;

            // With no current DataSource the first configured one is used. It is then made the
            // current connect data source, so the domain search below targets that server.
            if (sqlDataSource == null)
            {
                sqlDataSource = SqlHelper.GetDataSources()[0];
            }

            // Change for the connected datasource
            DomainConnectionStringRule.SetCurrentConnectDataSource(sqlDataSource);

            // Retrieving connectionStrings related to the application
            IEnumerable<DomainLocation> domainLocations = DomainSqlHelper.GetApplicationDomains(new string[] { sqlDataSource }, ConfigurationDeployment.ApplicationInformations.ApplicationName).Where(d => d.VersionBase == ConfigurationDeployment.ApplicationInformations.VersionBaseMax);

            // Only this application's domains at VersionBaseMax are kept. Grouping by database
            // name opens one connection per database and reuses it for each domain in it. Example:
            // domains 1 and 2 in database A and domain 3 in database B give two connections and
            // three GetUsers calls.
            IEnumerable<IGrouping<string, int>> groupedDomainLocations = domainLocations.GroupBy(d => d.DataBaseName, d => d.Id);
            // For each database name, retrieve user from one or more domain
            foreach (IGrouping<string, int> databaseDomainLocations in groupedDomainLocations)
            {
                using (Connect connect = new Connect(databaseDomainLocations.Key))
                {
                    connect.Open();

                    foreach (int domainId in databaseDomainLocations)
                    {
                        // Users are read without a rights check on the shared connection, each
                        // carrying the client id worked out for its own domain.
                        usersFromDatabase = this.GetUsers(domainId, false, connect);
                        returnResult.Merge(usersFromDatabase);

                        // The first failing domain stops both loops. Value is then never set, so
                        // callers get the violations with a null Value.
                        if (!returnResult.IsSuccess)
                            break;

                        // The HashSet drops duplicates according to User's own equality.
                        users.UnionWith(usersFromDatabase.Value);
                    }
                }
                if (!returnResult.IsSuccess)
                    break;
            }

            if (returnResult.IsSuccess)
                returnResult.Value = users;

            return returnResult;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        private BusinessResult<IEnumerable<User>> GetUsers(int domainId, bool needAccessAllowed, Connect connect)
        {
            string txtCommand;
            List<User> userList = null;
            DomainDescription domain = null;
            BusinessResult tempBusinessResult;
            BusinessResult<IEnumerable<User>> result = new BusinessResult<IEnumerable<User>>();

            // Vérification des droits d'accès
            if (needAccessAllowed && !IsDomainAdminAccessAllowed(domainId, out tempBusinessResult))
            {
                // With needAccessAllowed, a caller who is not an admin of the domain gets the
                // violation and a null Value.
                result.Merge(tempBusinessResult);
                return result;
            }

            // Récupération des information du domaine.
            if (domainId >= 0)
            {
                // A non-negative id loads the domain on the caller's connection and stops on
                // DomainIdNotFound. A negative id selects users without a domain, and domain stays
                // null.
                BusinessResult<DomainDescription> domainResult = this.GetDomain(domainId, false, connect);
                domain = domainResult.Value;
                result.Merge(domainResult);
                if (domainResult.HasViolations())
                {
                    return result;
                }
            }

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    txtCommand = @"  SELECT PV.Users.Id,
                                                    PV.Users.FirstName,
                                                    PV.Users.LastName,
                                                    PV.Users.Login,
                                                    PV.Users.Email,
                                                    PV.Users.IsRoot,
                                                    PV.Users.EncodedPassword
                                                FROM PV.Users ";
                    // Example: domainId -1 gives WHERE PV.Users.DomainId IS NULL with no
                    // parameter, which selects the domain-less users such as directory
                    // administrators.
                    if (domainId >= 0)
                    {
                        txtCommand += " WHERE PV.Users.DomainId = @DomainId;";
                    }
                    else
                    {
                        txtCommand += " WHERE PV.Users.DomainId IS NULL;";
                    }

                    // Connexion à la base de donnée du domaine pour récupérer la liste des utilisateurs demandés.
                    using (SqlCommand userSqlCommand = connectLocal.CreateSqlCommand(txtCommand))
                    {

                        if (domainId >= 0)
                        {
                            userSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        }

                        using (SqlDataReader userReader = userSqlCommand.ExecuteReader())
                        {
                            userList = new List<User>();
                            while (userReader.Read())
                            {
                                User userItem = new User();

                                userItem.Id = SqlQueryService.GetGuidFromDataReader(userReader, "Id");
                                // Every user of the list shares the same DomainDescription
                                // instance, so changing one user's Domain object changes it for
                                // all of them.
                                userItem.Domain = domain;
                                userItem.FirstName = SqlQueryService.GetStringFromDataReader(userReader, "FirstName");
                                userItem.LastName = SqlQueryService.GetStringFromDataReader(userReader, "LastName");
                                userItem.Login = SqlQueryService.GetStringFromDataReader(userReader, "Login");
                                userItem.Password = SqlQueryService.GetStringFromDataReader(userReader, "EncodedPassword");
                                userItem.Email = SqlQueryService.GetStringFromDataReader(userReader, "Email");
                                // Only the value 1 counts as root in this reader.
                                userItem.IsRoot = SqlQueryService.GetSmallIntFromDataReader(userReader, "IsRoot") == 1;

                                if (domain != null)
                                {
                                    // On ne passe pas dans un service Facade qui fixe le clientId (ServiceContext) :
                                    // on est dans un process de synchro generique en boucle sur les domaines.
                                    userItem.ClientId = domain.ProviderClientId;
                                }

                                userList.Add(userItem);
                            }
                        }
                    }

                    if (domainId >= 0)
                    {
                        // For a real domain, each user's ClientId may then be overridden by the
                        // CustomerId of a farm group linked to that user.
                        result.Merge(InitializeFarmLaborClientId(userList, domainId, connectLocal));
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandler<User> exceptionHandler = new SqlDataExceptionHandler<User>();
                    exceptionHandler.Analyze(sqlException, result);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                if (!result.HasViolations())
                {
                    scope.Complete();
                }
            }

            // Value is set even after a failure. It is null when the SQL error came before the
            // reader opened.
            result.Value = userList;

            return result;
        }

        public static List<User> GetAddedOrUpdatedSync(ConnectBase conn, BusinessResult br, int threshold)
        {
            List<User> users = new List<User>();

            // threshold is formatted with the invariant culture into TOP. Rows with Id greater
            // than @LastId come back in Id order, so passing the last Id seen fetches the next
            // batch of at most threshold users.
            string query = FormattableString.Invariant($@"
@SELECT TOP {threshold}
    PV.Users.Id, 
    PV.Users.DomainId,
    PV.Users.FirstName,
    PV.Users.LastName,
    PV.Users.Login,
    PV.Users.Email,
    PV.Users.EncodedPassword,
    PV.Users.IsRoot
@FROM PV.Users
@WHERE 
    PV.Users.DomainId = @DomainId
    AND PV.Users.Id > @LastId 
@ORDER BY PV.Users.Id
");

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                // Every user gets the current domain id from SqlQueryService rather than the
                // DomainId column that is selected.
                int userDomainId = SqlQueryService.GetCurrentDomainId();

                // CompleteQuery receives the command together with table PV.Users and key column
                // Id before execution.
                SqlQueryService.CompleteQuery(command, "PV.Users", "Id", null);

                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var user = new User();
                        user.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                        user.Domain = new DomainDescription()
                        {
                            Id = userDomainId
                        };

                        user.FirstName = SqlQueryService.GetStringFromDataReader(reader, "FirstName");
                        user.LastName = SqlQueryService.GetStringFromDataReader(reader, "LastName");
                        user.Login = SqlQueryService.GetStringFromDataReader(reader, "Login");
                        user.Password = SqlQueryService.GetStringFromDataReader(reader, "EncodedPassword");
                        user.Email = SqlQueryService.GetStringFromDataReader(reader, "Email");
                        // Any nonzero IsRoot counts as root here, whereas the other readers
                        // require exactly 1.
                        user.IsRoot = SqlQueryService.GetSmallIntFromDataReader(reader, "IsRoot") != 0;
                        users.Add(user);
                    }
                }

                if (br.IsSuccess)
                    session.Complete();
            }

            return users;
        }

        private static BusinessResult InitializeFarmLaborClientId(IEnumerable<User> users, int domainId, Connect connect)
        {
            ParameterHelper.CheckNullParameter(users, nameof(users));

            BusinessResult result = new BusinessResult();

            // The column test comes first. When PV.FarmGroup has no CustomerId column, no user is
            // changed and no violation is added.
            BusinessResult<bool> resultExistsColumn = IsExistsColumn("CustomerId", "PV.FarmGroup", connect);
            result.Merge(resultExistsColumn);

            // Au cas où il n'y a pas encore de colonne CustomerId (cas ou la première fois qu'appelle la méthode IsExistsColumn)
            if (!result.HasViolations())
            {
                if (resultExistsColumn.Value)
                {
                    // The ids of all users go to the database in a single query rather than one
                    // query per user.
                    BusinessResult<Dictionary<Guid, string>> resultClientId = GetFarmLaborClientId(users.Select(item => item.Id), domainId, connect);
                    result.Merge(resultClientId);

                    if (!result.HasViolations())
                    {
                        foreach (var farmLaborWithClientId in resultClientId.Value)
                        {
                            // Each returned pair sets the ClientId of the user with that id. Users
                            // without a pair keep the ClientId they already had.
                            User user = users.First(item => item.Id == farmLaborWithClientId.Key);

                            if (user != null)
                            {
                                user.ClientId = farmLaborWithClientId.Value;
                            }
                        }
                    }
                }
            }

            return result;
        }

        private static BusinessResult<Dictionary<Guid, string>> GetFarmLaborClientId(IEnumerable<Guid> userIds, int domainId, Connect connect)
        {
            BusinessResult<Dictionary<Guid, string>> result = new BusinessResult<Dictionary<Guid, string>>();
            Dictionary<Guid, string> ClientIdByUserId = null;

            // The scope option comes from DalHelper.GetTransactionScopeOption for the connection
            // passed, not the fixed RequiresNew used elsewhere.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // The user ids travel as a GUID table parameter. Third, FarmLabor and
                    // FarmGroup are joined within one domain, and null or empty CustomerId values
                    // are left out.
                    string txtCommand = @"SELECT PV.Third.UserId,
                                            PV.FarmGroup.CustomerId
        
                                        FROM PV.Third 
                                            INNER JOIN PV.FarmLabor ON (PV.FarmLabor.FarmLaborId = PV.Third.Id AND PV.FarmLabor.DomainId = PV.Third.DomainId)
                                            INNER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = PV.FarmLabor.FarmGroupId AND PV.FarmGroup.DomainId = PV.FarmLabor.DomainId)
    
                                        WHERE PV.Third.DomainId = @DomainId                            
                                            AND PV.Third.UserId in (SELECT Id FROM @UserIds)
                                            AND PV.FarmGroup.CustomerId IS NOT NULL
                                            AND PV.FarmGroup.CustomerId <> ''
                                    ;";

                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(txtCommand))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UserIds", userIds));

                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            // The dictionary is created only once the reader has opened. After an
                            // earlier SQL error, Value is null and the violation is in result.
                            ClientIdByUserId = new Dictionary<Guid, string>();
                            while (reader.Read())
                            {
                                ClientIdByUserId.Add(SqlQueryService.GetGuidFromDataReader(reader, "UserId"), SqlQueryService.GetStringFromDataReader(reader, "CustomerId"));
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandler<object> exceptionHandler = new SqlDataExceptionHandler<object>();
                    exceptionHandler.Analyze(sqlException, result);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                if (!result.HasViolations())
                {
                    scope.Complete();
                }
            }

            result.Value = ClientIdByUserId;

            return result;
        }

        private static BusinessResult<bool> IsExistsColumn(string columnName, string tableName, Connect connect)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            bool returnValue = false;

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Object_ID resolves a schema-qualified name such as PV.FarmGroup. The batch
                    // returns 1 when sys.columns lists the column on that table and 0 otherwise.
                    string txtCommand = @"IF EXISTS( SELECT 1 
                                                FROM sys.columns 
                                                WHERE Name = @ColumnName 
                                                AND Object_ID = Object_ID(@TableName)) 
                                       
                                            SELECT 1
                                        ELSE
                                            SELECT 0
                                    ;";

                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(txtCommand))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ColumnName", columnName));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@TableName", tableName));

                        // ExecuteScalar's value is converted with the invariant culture. Example:
                        // 1 gives true, and 0 leaves returnValue false.
                        if (Convert.ToInt32(sqlCommand.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture) > 0)
                        {
                            returnValue = true;
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandler<object> exceptionHandler = new SqlDataExceptionHandler<object>();
                    exceptionHandler.Analyze(sqlException, result);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                if (!result.HasViolations())
                {
                    scope.Complete();
                }
            }

            // After a SQL error the value is false, with the violation in result.
            result.Value = returnValue;

            return result;
        }

        internal IEnumerable<User> GetUsers(int domainId, bool needAccessAllowed, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // A null connection makes the private overload supply its own. Its typed result is
            // flattened into the out parameter.
            BusinessResult<IEnumerable<User>> userListResult = this.GetUsers(domainId, needAccessAllowed, null);
            businessResult.Merge(userListResult);

            return userListResult.Value;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainId">Domaine cible optionel, si aucune domaine (null) est spécifie comme domaine cible alors le domaine cible sera le domaine courant.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override IEnumerable<User> GetUsers(int domainId, out BusinessResult br)
        {
            // Vérification des droits d'accès.
            return this.GetUsers(domainId, true, out br);
        }

        internal IEnumerable<User> GetUsers(int domainId, User filterUserInfo, bool needAccessAllowed, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filterUserInfo, "filterUserInfo");
            IEnumerable<User> resultList = null;

            // Vérification des droits d'accès.
            if (needAccessAllowed && !IsDomainAdminAccessAllowed(domainId, out businessResult))
            {
                return null;
            }

            // Récupération de la liste complete des utilisateurs du domaine.
            resultList = this.GetUsers(domainId, needAccessAllowed, out businessResult);

            // When needAccessAllowed is true, GetUsers runs the same domain-admin test again
            // before reading.
            if (businessResult.HasViolations())
            {
                return null;
            }

            // Flitrage des utilisateurs en fonction des proprietées.
            if (!GuidHelper.IsNullOrEmpty(filterUserInfo.Id))
            {
                // The filters are chained lazily: nothing runs until the caller enumerates, and
                // the lambdas read filterUserInfo at that time, so later changes to it alter the
                // result.
                resultList = resultList.Where(userItem => userItem.Id == filterUserInfo.Id);
            }

            // The domain filters repeat what the query already selected, keeping users of
            // domainId, or users without a domain when the id is negative.
            if (domainId >= 0)
            {
                resultList = resultList.Where(userItem => userItem.Domain != null && userItem.Domain.Id == domainId);
            }

            if (domainId < 0)
            {
                resultList = resultList.Where(userItem => userItem.Domain == null);
            }

            if (filterUserInfo.Domain != null && !String.IsNullOrEmpty(filterUserInfo.Domain.Name))
            {
                // The text filters trim both sides and match a case-insensitive substring.
                // Example: a Login filter of " adm " keeps "SysAdmin" and drops "user1".
                resultList = resultList.Where(userItem => userItem.Domain != null && !String.IsNullOrEmpty(userItem.Domain.Name) && userItem.Domain.Name.Trim().IndexOf(filterUserInfo.Domain.Name.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (!String.IsNullOrEmpty(filterUserInfo.Login))
            {
                resultList = resultList.Where(userItem => !String.IsNullOrEmpty(userItem.Login) && userItem.Login.Trim().IndexOf(filterUserInfo.Login.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (!String.IsNullOrEmpty(filterUserInfo.FirstName))
            {
                resultList = resultList.Where(userItem => !String.IsNullOrEmpty(userItem.FirstName) && userItem.FirstName.Trim().IndexOf(filterUserInfo.FirstName.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (!String.IsNullOrEmpty(filterUserInfo.LastName))
            {
                resultList = resultList.Where(userItem => !String.IsNullOrEmpty(userItem.LastName) && userItem.LastName.Trim().IndexOf(filterUserInfo.LastName.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (!String.IsNullOrEmpty(filterUserInfo.Email))
            {
                resultList = resultList.Where(userItem => !String.IsNullOrEmpty(userItem.Email) && userItem.Email.Trim().IndexOf(filterUserInfo.Email.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            }

            return resultList;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainId">Domaine cible optionel, si aucune domaine (null) est spécifie comme domaine cible alors le domaine cible sera le domaine courant.</param>
        /// <param name="filterUserInfo">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override IEnumerable<User> GetUsers(int domainId, User filterUserInfo, out BusinessResult br)
        {
            // Vérification des droits d'accès.
            return this.GetUsers(domainId, filterUserInfo, true, out br);
        }

        internal User GetUser(int domainId, string userLogin, bool needAccessAllowed, out BusinessResult businessResult)
        {
            PVUserDirectoryRule userDirectoryRule;
            string txtCommand;
            SqlCommand userSqlCommand = null;
            User userItem = null;
            DomainDescription domain = null;
            businessResult = new BusinessResult();

            // Verification de la propritété UserLogin en fonction de la règle métier.
            if (String.IsNullOrEmpty(userLogin))
            {
                // An empty login is reported as UserLogOnNotFound without touching the database.
                businessResult.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.UserLogOnNotFound, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.UserNotFound");
                return null;
            }

            // Récupération de la régle en charge de la vérification de la propriété et appel de la méthode de la propriété en charge de la vérification des règles.
            userDirectoryRule = new PVUserDirectoryRule();
            // The login must also pass the rule's consistency check before any query runs.
            userDirectoryRule.CheckUserLogOnConsistency(userLogin, businessResult);

            if (businessResult.HasViolations())
            {
                return null;
            }

            // A non-negative domainId loads the domain and stops on DomainIdNotFound. A negative
            // one looks for a user without a domain.
            if (domainId >= 0)
            {
                // Récupération des information du domaine.
                domain = this.GetDomain(domainId, false, out businessResult);

                if (businessResult.HasViolations())
                {
                    return null;
                }
            }

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    txtCommand = @"  SELECT
                                                Id,
                                                DomainId,
                                                FirstName,
                                                LastName,
                                                Login,
                                                EncodedPassword AS USERPASSWORD,
                                                Email,
                                                IsRoot
                                            FROM PV.Users
                                            WHERE Login = @UserLogin ";

                    // The query is narrowed by domain: with no domain object, only rows whose
                    // DomainId is NULL can match the login.
                    if (domain != null)
                    {
                        txtCommand += " AND DomainId = @DomainId;";
                    }
                    else
                    {
                        txtCommand += " AND DomainId IS NULL;";
                    }

                    try
                    {
                        using (userSqlCommand = connect.CreateSqlCommand(txtCommand))
                        {
                            userSqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@UserLogin", userLogin));

                            if (domain != null)
                            {
                                userSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domain.Id));
                            }

                            using (SqlDataReader sqlDataReader = userSqlCommand.ExecuteReader())
                            {
                                while (sqlDataReader.Read())
                                {
                                    userItem = new User();
                                    userItem.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                                    userItem.Domain = domain;
                                    userItem.FirstName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FirstName");
                                    userItem.LastName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastName");
                                    userItem.Login = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Login");
                                    userItem.Password = SqlQueryService.GetStringFromDataReader(sqlDataReader, "USERPASSWORD");
                                    userItem.Email = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Email");
                                    userItem.IsRoot = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsRoot") == 1;
                                }
                            }
                        }

                        if (userItem != null)
                        {
                            if (domainId >= 0)
                            {
                                // ClientId is resolved in order: the context's ClientId, then the
                                // CustomerId of a linked farm group, then the newest licence's
                                // ProviderClientId. Example: with no context client and no farm
                                // group value, the licence value is used.
                                userItem.ClientId = ServiceContext.Current.ClientId;
                                if (userItem.ClientId == null)
                                {
                                    List<User> users = new List<User>() { userItem };
                                    InitializeFarmLaborClientId(users, domainId, connect);
                                    userItem = users[0];
                                }

                                if (userItem.ClientId == null)
                                {
                                    userItem.ClientId = GetClientId(connect, domainId).Value;
                                }
                            }

                            // The rights check runs only after the user is fully loaded. On
                            // refusal the user becomes null and the access violation replaces
                            // businessResult.
                            if (needAccessAllowed)
                            {
                                // Vérification du droit d'accès à l'utilisateur.
                                if (!IsUserAccessAllowed(domain == null ? -1 : domain.Id, userItem.Id, out businessResult))
                                {
                                    userItem = null;
                                }
                            }
                        }
                        else
                        {
                            // No matching login in that domain gives UserLogOnNotFound and a null
                            // user.
                            businessResult.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.UserLogOnNotFound, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.UserNotFound");
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<User> exceptionHandler = new SqlDataExceptionHandler<User>();
                        exceptionHandler.Analyze(sqlException, businessResult);
                    }

                    if (businessResult.HasViolations() == false)
                    {
                        scope.Complete();
                    }
                }
            }

            return userItem;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainId">Domaine cible optionel, si aucune domaine (null) est spécifie comme domaine cible alors le domaine cible sera le domaine courant.</param>
        /// <param name="userLogin">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override User GetUser(int domainId, string userLogin, out BusinessResult br)
        {
            // Vérification des droits d'accès.
            return this.GetUser(domainId, userLogin, true, out br);
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainId">Domaine cible optionel, si aucune domaine (null) est spécifie comme domaine cible alors le domaine cible sera le domaine courant.</param>
        /// <param name="userId">Donnée.</param>
        public override BusinessResult<User> GetUser(int domainId, Guid userId)
        {
            BusinessResult<User> result = new BusinessResult<User>();
            User tempUser = null;
            BusinessResult tempBusinessResult;

            // The user is loaded by id alone, without a rights check.
            tempUser = this.GetUser(userId, false, out tempBusinessResult);
            result.Merge(tempBusinessResult);

            if (result.IsSuccess)
            {
                // Value is set only when the user's domain id equals domainId. Otherwise the
                // result has no violation and a null Value.
                if (tempUser.Domain.Id.Equals(domainId))
                {
                    result.Value = tempUser;
                }
            }

            return result;
        }

        private User GetUser(Guid userId, bool needAccessAllowed, out BusinessResult businessResult)
        {
            string txtCommand = string.Empty;
            SqlCommand sqlCommand = null;
            User userInfo = null;
            int? domainId = null;

            businessResult = new BusinessResult();

            // An empty id is recorded as UserIdNotFound in businessResult.
            if (GuidHelper.IsNullOrEmpty(userId))
            {
                businessResult.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.UserIdNotFound, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.UserNotFound");
            }

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Récupération des informations du pvUser.
                    txtCommand = @"  SELECT
                                            PV.Users.Id,
                                            PV.Users.DomainId,
                                            PV.Users.FirstName,
                                            PV.Users.LastName,
                                            PV.Users.Login,
                                            PV.Users.EncodedPassword as Password,
                                            PV.Users.Email,
                                            PV.Users.IsRoot
                                         FROM PV.Users
                                         WHERE PV.Users.Id = @UserId;";

                    try
                    {
                        // Connexion à la bae de donnée pour la récupération des information du pvUser.
                        using (sqlCommand = connect.CreateSqlCommand(txtCommand))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId));
                            using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                            {
                                while (sqlDataReader.Read())
                                {
                                    userInfo = new User();
                                    userInfo.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                                    // DomainId is read as nullable; null marks a directory-level
                                    // user whose Domain stays null.
                                    domainId = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "DomainId");
                                    userInfo.FirstName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FirstName");
                                    userInfo.LastName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "LastName");
                                    userInfo.Login = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Login");
                                    userInfo.Password = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Password");
                                    userInfo.Email = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Email");
                                    userInfo.IsRoot = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsRoot") == 1;
                                }
                            }
                        }

                        if (userInfo != null)
                        {
                            // Récupéraction des informations du pvDomain
                            if (domainId.HasValue)
                            {
                                // The domain lookup replaces businessResult, so its
                                // DomainIdNotFound or SQL violations become this method's result.
                                userInfo.Domain = this.GetDomain(domainId.Value, false, out businessResult);
                            }
                            else
                            {
                                userInfo.Domain = null;
                            }

                            // Vérification du droit d'accès à l'utilisateur.
                            if (needAccessAllowed)
                            {
                                // With needAccessAllowed, the user is checked against their own
                                // rights. A refusal yields null and the access violation.
                                if (!IsUserAccessAllowed(userInfo.Domain == null ? -1 : userInfo.Domain.Id, userInfo.Id, out businessResult))
                                {
                                    userInfo = null;
                                }
                            }
                        }
                        else
                        {
                            businessResult.Violations.Add(FrameworkBusinessErrorKinds.DomainRef.UserIdNotFound, BusinessViolationLevel.Fatal, ResourceTypes.Custom, "Startup.Errors.UserNotFound");
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<User> exceptionHandler = new SqlDataExceptionHandler<User>();
                        exceptionHandler.Analyze(sqlException, businessResult);
                    }

                    if (businessResult.HasViolations() == false)
                    {
                        scope.Complete();
                    }
                }
            }

            return userInfo;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userId">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override User GetUser(Guid userId, out BusinessResult br)
        {
            // Vérification des droits d'accès.
            return this.GetUser(userId, true, out br);
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainId">Domaine cible optionel, si aucune domaine (null) est spécifie comme domaine cible alors le domaine cible sera le domaine courant.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override int GetUserCount(int domainId, out BusinessResult br)
        {
            string txtCommand = string.Empty;

            // Pas besoin de vérifier les droits car ont ne retourne aucunes information sensible.

            br = new BusinessResult();
            int userNumber;

            // No rights are checked because only a count is returned. The session opens its own
            // connection.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                txtCommand = @"SELECT COUNT(*)
                                           FROM PV.Users ";
                // Example: domainId -1 counts the users whose DomainId is NULL, and 7 counts the
                // users of domain 7.
                if (domainId >= 0)
                {
                    txtCommand += " WHERE PV.Users.DomainId = @DomainId;";
                }
                else
                {
                    txtCommand += " WHERE PV.Users.DomainId IS NULL;";
                }

                using (DataAccessCommand cmd = session.CreateSqlCommand(txtCommand))
                {
                    if (domainId >= 0)
                    {
                        cmd.SetParam("@DomainId", domainId);
                    }

                    // COUNT(*) always returns one row, so CommandResultAsInt has a value whenever
                    // the query succeeds.
                    userNumber = cmd.ExecuteScalar().CommandResultAsInt.Value;
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return userNumber;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="domainId">Domaine cible optionel, si aucune domaine (null) est spécifie comme domaine cible alors le domaine cible sera le domaine courant.</param>
        /// <param name="unqiueUser">Donnée.</param>
        /// <param name="businessResult">Resultat opération</param>
        public override bool HasDomainUniqueUser(int domainId, out User uniqueUser, out BusinessResult br)
        {
            uniqueUser = null;
            IEnumerable<User> users = null;

            // The users are read without a rights check.
            users = this.GetUsers(domainId, false, out br);

            // True only when no violation occurred and the domain has exactly one user, who is
            // returned in uniqueUser. Zero users or two or more give false.
            if (!br.HasViolations() && users.Count() == 1)
            {
                uniqueUser = users.First();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Récupérer le type de licence si l'utilisateur n'est pas connecté dans le cas où la licence est actif 
        /// </summary>
        /// <param name="connect">Connexion à la base de données</param>
        /// <param name="domainId">(Nullable) Identifiant du domaine</param>
        public static Data.BusinessResult<CustomerKind> GetCustomerKindWhenNoUserLogged(ConnectBase connect, int? domainId)
        {
            Data.BusinessResult<CustomerKind> result = new Data.BusinessResult<CustomerKind>();
            byte[] usedVolumes = null;

            // A null domainId falls back to the domain SqlQueryService treats as current.
            if (!domainId.HasValue)
            {
                domainId = SqlQueryService.GetCurrentDomainId();
            }

            // The newest licence's ProviderClientId for the application is the client id used to
            // load the licence.
            Data.BusinessResult<string> clientResult = GetClientId(connect, domainId.Value);
            result.Merge(clientResult);
            // InstalledLicenceProvider receives GetLicenceStream as the callback that fetches the
            // licence content.
            InstalledLicence installedLicence = InstalledLicenceProvider.GetLicence(clientResult.Value, domainId.Value, "IS-PV", GetLicenceStream, out usedVolumes, out Data.BusinessResult brBis);
            result.Merge(brBis);
            // The customer kind is derived from the installed licence obtained, and violations
            // from both steps are merged into result.
            result.Value = FunctionManagerServerHelper.GetSolutionCustomerKind(installedLicence);
            return result;
        }

        public static BusinessResult<Dictionary<string, Guid>> GetFirstAdminUserId(ConnectBase connect, int? domainId)
        {
            // On retourne par defaut des guid vides
            BusinessResult<Dictionary<string, Guid>> result = new BusinessResult<Dictionary<string, Guid>>();
            // Both keys start at Guid.Empty. The nameof expressions yield "ThirdId" and "UserId",
            // the same literals the reader below writes to, so renaming those members would
            // desynchronise the keys.
            result.Value = new Dictionary<string, Guid>
                {
                    { nameof(ThirdIdentifier.ThirdId), Guid.Empty },
                    { nameof(ThirdIdentifier.UserId), Guid.Empty }
                };

            CustomerKind customerKindManaged;
            // An installed licence in the context gives the customer kind directly. Otherwise it
            // is worked out from the domain's licence through GetCustomerKindWhenNoUserLogged.
            if (ServiceContext.Current.InstalledLicence != null)
            {
                customerKindManaged = FunctionManagerServerHelper.GetSolutionCustomerKind();
            }
            else
            {
                // Pour ne le recalculer à chaque appel de GetCurrentUserLogged (en particulier dans la gestion des droits)
                Data.BusinessResult<CustomerKind> brResultBis = PVUserDirectoryService.GetCustomerKindWhenNoUserLogged(connect, domainId);
                result.Merge(brResultBis);
                customerKindManaged = brResultBis.Value;

            }

            // Correction du bug 43670
            // Ajout de la jointure sur Users afin de filtrer la méthode uniquement sur les tiers qui sont associées à des utilisateurs
            string txtCommand = @"   
    SELECT  TOP 1 T.Id as LaunchingThirdId, U.Id as LaunchingUserId
      FROM PV.Third T 
      INNER JOIN PV.Users U ON T.UserId = U.Id AND U.DomainId = T.DomainId
      INNER JOIN PV.UserRole_Third UT ON T.Id = UT.ThirdId AND UT.DomainId = T.DomainId
      INNER JOIN PV.UserRole UR ON UR.Id = UT.UserRoleId  AND UR.DomainId = UT.DomainId AND UR.IsSystem = 1 AND UR.UserRoleKindCode = 'INTERNAL' ";

            // Deplacement de calcul du type de client depuis le licenceTypeId.
            if (customerKindManaged == CustomerKind.RetailSoftware)
            {
                // Seulement dans le cas d'un client gestionnaire d'une bouboutique ont va cherché le le siret du magasin
                txtCommand += @"
      INNER JOIN  PV.CompanyLabor CL ON CL.CompanyLaborId = T.Id AND T.DomainId = CL.DomainId
      INNER JOIN PV.Company C ON C.CompanyId = CL.CompanyId AND CL.DomainId = C.DomainId  ";
            }

            // The query keeps thirds linked to a user of the same domain and to the system
            // INTERNAL role, and TOP 1 takes the first row in the chosen order. Example for
            // RetailSoftware: the company joins are added and rows sort by CompanyKindId
            // descending, then HasAllFarmGroupRights descending, then Code. Other kinds sort by
            // Code alone.
            txtCommand += @"
        WHERE  T.DomainId = @DomainId
        AND UR.IsSystem = 1
        AND UR.UserRoleKindCode = 'INTERNAL'  ";


            if (customerKindManaged == CustomerKind.RetailSoftware)
            {
                txtCommand += " ORDER BY  C.CompanyKindId DESC, T.HasAllFarmGroupRights DESC, T.Code ASC ";
            }
            else
            {
                txtCommand += " ORDER BY  T.Code ASC ";
            }


            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // A null domainId is replaced by the current domain id when the parameter is set.
                using (DataAccessCommand cmd = session.CreateSqlCommand(txtCommand))
                {
                    // On force le domainId
                    cmd.SetParam("@DomainId", domainId.HasValue ? domainId : (int?)SqlQueryService.GetCurrentDomainId());

                    // Calcul du type de client ( voir également le commentaire précédent.
                    if (customerKindManaged == CustomerKind.RetailSoftware)
                    {
                        cmd.SetParam("@CompanyKind", TierKind.Company);
                    }

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // With no matching row, both entries keep Guid.Empty and the result
                        // reports no violation.
                        if (reader.Read())
                        {
                            result.Value["ThirdId"] = reader.GetGuidValue("LaunchingThirdId");
                            result.Value["UserId"] = reader.GetGuidValue("LaunchingUserId");
                        }
                    }
                }

                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userId"> identifiant de l'utilisateur courant</param>
        public override bool IsApplicationAdmin(Guid userId)
        {
            BusinessResult businessResult = new BusinessResult();
            // The rights service's BusinessResult stays local, so only the boolean reaches the
            // caller.
            return ComputeRightDalService.CheckUserAdministrator(userId, null, businessResult);
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        /// <param name="userPasswordExpirationInfo">Donnée.</param>
        public override BusinessResult SavePasswordExpirationDateAndHash(UserPasswordExpirationInfo userPasswordExpirationInfo)
        {
            ExpirationDateDalService expirationIdDalService = new ExpirationDateDalService();
            // Storage is delegated to ExpirationDateDalService with no connection passed, and its
            // result is returned as is.
            return expirationIdDalService.SavePasswordExpirationDateAndHash(userPasswordExpirationInfo, null);
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        public override BusinessResult<DateTime?> GetExpirationDate(Guid userId)
        {
            ExpirationDateDalService expirationIdDalService = new ExpirationDateDalService();
            // The date is read through the same data service, with no connection passed.
            return expirationIdDalService.GetExpirationDate(userId, null);
        }

        /// <summary>
        /// Voir la doc de UserDirectoryBase
        /// </summary>
        public override BusinessResult<string> GetExpirationDateHash(Guid userId)
        {
            ExpirationDateDalService expirationIdDalService = new ExpirationDateDalService();
            return expirationIdDalService.GetExpirationDateHash(userId, null);
        }

        public static Stream GetLicenceStream(string clientId, int domainId, string applicationName, out string dateOfLastUse,
                                                out DateTime systemDate, out bool updated, out byte[] usedVolumes, out BusinessResult br)
        {
            GetLicenceResponse response;
            // The client, domain and application name are passed to InstalledLicenceService in one
            // parameter object.
            GetLicenceParameters parameters = new GetLicenceParameters()
            {
                ClientId = clientId,
                DomainId = domainId,
                ApplicationName = applicationName
            };

            // Appel au service
            response = new InstalledLicenceService().GetLicence(parameters);

            // All out values are copied from the response before the result is tested, so they are
            // set even when no stream is returned.
            dateOfLastUse = response.DateOfLastUse;
            systemDate = response.SystemDate;
            updated = response.Updated;
            usedVolumes = response.UsedVolumes;

            // Violations or a missing stream give null. Both paths return the service's own
            // BusinessResult in br.
            if (response.Br.HasViolations() || response.Stream == null)
            {
                br = response.Br;
                return null;
            }

            br = response.Br;
            return response.Stream;
        }


        #endregion

    }
}
