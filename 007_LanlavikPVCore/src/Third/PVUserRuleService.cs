/*
 * Validation rules for a third's attached user account, which report problems as violations in a
 * BusinessResult. CheckUserRoles runs the last-administrator rule and, when roles are present, the
 * role-kind rule against one shared result. CheckUserUsed checks that the account is not linked to
 * another third. Two static methods ask the consent and ACL services whether a user is the one
 * linked to the partner owning the domain. The SQL checks run on the caller's connection when one
 * is given, or else open and dispose their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using System.Transactions;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Third
{
    public class PVUserRuleService
    {
        /// <summary>
        /// Runs the last-administrator query only when the third keeps no role that is both system
        /// (IsSystem 1) and assigned (IsAffected 1), or has no attached user at all. A user with a
        /// null role list skips the rule. A Unicity error from the query is then moved from the
        /// result root onto the property that caused it.
        /// </summary>
        private void CheckLastAdministrator(Lanlavik.PV.Common.Third.Third third, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(third);
            BusinessResult businessResultUsedCheck = null;

            // On gère le cas où l'utilisateur n'est pas administrateur, la regle suivante concerne seulement la récuperation du dernier administrateur.
            if (third.AttachedUser == null || (third.AttachedUser.Roles != null && !third.AttachedUser.Roles.Exists(item => item.IsSystem == 1 && item.IsAffected == 1)))
            {
                // The query leaves out this third, so a zero count means no other third in the
                // domain holds a system role.
                businessResultUsedCheck = this.CheckLastAdministrator(new List<Guid>() { third.Id }, connect);
                businessResult.Merge(businessResultUsedCheck);

                // Récupération de la violation sur unicité entité
                if (businessResult.HasViolations(BusinessErrorKindsPV.EntityRef.Unicity))
                {
                    // Supprime le violation existant à l'enregistrement
                    businessResult.Clear(BusinessErrorKindsPV.EntityRef.Unicity);

                    // On regarde si c'est le IsAffected de administrateur ou le IsUser de Tiers                       
                    if (third.AttachedUser != null && third.AttachedUser.Roles != null)
                    {
                        // Affectation du message pour utlilisateur
                        List<UserRole> roles = third.AttachedUser.Roles.Where(item => item.IsSystem == 1 && item.IsAffected == 0).ToList();
                        for (int i = 0; i < roles.Count; i++)
                        {
                            // Each system role left unassigned (IsAffected 0) receives the error
                            // on its IsAffected property; two such roles give two violations.
                            businessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Roles"].EntityChildRef[roles[i]].PropertiesRef["IsAffected"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, "Core.Third.Message.LastAdministratorError");
                        }
                    }
                    else
                    {
                        // Reached only when AttachedUser is null, since a non-null user with a
                        // null role list never enters the outer branch; the error then goes on the
                        // third's IsUser property.
                        businessResult.EntitiesRef[third].PropertiesRef["IsUser"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, "Core.Third.Message.LastAdministratorError");
                    }
                }
            }
        }

        /// <summary>
        /// Loads the user attached to the company labor entry and, when there is one, runs the
        /// partner-link check with a company-labor message key. With no attached user, the result
        /// stays empty.
        /// </summary>
        public static BusinessResult CheckLinkBetweenCompanyLaborAndUserPartner(Guid companyLaborId)
        {
            BusinessResult businessResult = new BusinessResult();

            PVUser companyLaborUser = ThirdDalService.LoadUser(Common.Right.UserInfoLevels.AttachedUser, companyLaborId, DirectoryKind.CompanyLabor, new BusinessResult());

            if (companyLaborUser != null)
            {
                businessResult = PVUserRuleService.CheckLinkUserIdAndUserPartner(companyLaborUser.Id, "Core.Third.CompanyLabor.InputCompanyLaborForm.DeleteUserAttachedWithOwnerPartnerError");
            }

            return businessResult;
        }

        /// <summary>
        /// Fails when userId is the user linked to the partner that owns the current domain. The
        /// owner comes from the consent service and its user link from the ACL service. Both
        /// adapters share one HttpClient, which is disposed at the end, and service error keys
        /// become localized error messages.
        /// </summary>
        public static BusinessResult CheckLinkUserIdAndUserPartner(Guid userId, string errorMessagekey)
        {
            BusinessResult businessResult = new BusinessResult();

            using (HttpClient httpClient = new HttpClient())
            {
                // The consent lookup below runs through Task.Run and is blocked on with GetResult,
                // so this method stays synchronous for its callers.
                ConsentAdapter consentAdapter = new ConsentAdapter(new ApiClientHelper(new InternalServiceSideHttpRequestHelper(), httpClient));
                (Guid partnerOwnerId, string partnerErrorKey) = Task.Run(() => consentAdapter.GetPartnerOwnerDomain(Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId)).GetAwaiter().GetResult();

                // A consent service error ends the check early, with that error as its only
                // violation.
                if (!partnerErrorKey.IsNullOrEmpty())
                {
                    businessResult.AddError(1, Lanlavik.ApplicationResources.Instance.GetString(partnerErrorKey));
                    return businessResult;
                }

                // A domain without an owner partner has no link to compare, so the result comes
                // back without violations.
                if (partnerOwnerId.IsNullOrEmpty())
                {
                    return businessResult;
                }

                var (userPartnerLinkDTO, errorKey) = new ACLAdapter(new ApiClientHelper(new InternalServiceSideHttpRequestHelper(), httpClient))
                    .GetUserPartnerLinkFromPartnerId(partnerOwnerId).GetAwaiter().GetResult();

                // An ACL error takes precedence, and the user comparison happens only when the
                // lookup succeeded. A link whose UserId equals userId adds the caller's message
                // key; a null link or a different user adds nothing.
                if (!errorKey.IsNullOrEmpty())
                {
                    businessResult.AddError(BusinessErrorKindsPV.FieldRef.Consistency, Lanlavik.ApplicationResources.Instance.GetString(errorKey));
                }
                else if (userPartnerLinkDTO != null && userId == userPartnerLinkDTO.UserId)
                {
                    businessResult.AddError(BusinessErrorKindsPV.FieldRef.Consistency, Lanlavik.ApplicationResources.Instance.GetString(errorMessagekey));
                }
            }

            return businessResult;
        }

        // Regles de validation
        // controle d'existance du dernier administrateur en retournant une violation
        public BusinessResult CheckLastAdministrator(List<Guid> thirdIds, ConnectBase connect = null)
        {
            // Throws on a null list. An empty list skips the query and returns an empty result, so
            // the rule passes.
            ParameterHelper.CheckNullParameter(thirdIds);

            DataAccessScalarResult dalResult;
            string sqlRequest = null;
            BusinessResult businessResult = new BusinessResult();

            if (thirdIds.Any())
            {
                // Counts non-null UserId values of domain thirds linked through UserRole_Third to
                // a system role, excluding every id in @ThirdIds. If ids {A} are given and both A
                // and B hold a system role, the count is 1 and the rule passes; if only A holds
                // one, the count is 0.
                sqlRequest = @"SELECT Count(PV.Third.UserId) 
                                                    FROM PV.Third
                                                    INNER JOIN PV.UserRole_Third ON (PV.UserRole_Third.ThirdId = PV.Third.Id AND PV.UserRole_Third.DomainId = PV.Third.DomainId)
                                                    INNER JOIN PV.UserRole ON (PV.UserRole.Id = PV.UserRole_Third.UserRoleId AND PV.UserRole.DomainId = PV.UserRole_Third.DomainId)
                                                    WHERE PV.UserRole.IsSystem = 1
                                                    AND PV.Third.DomainId = @DomainId
                                                    AND PV.Third.Id NOT IN (SELECT Id FROM @ThirdIds);";

                using (DataAccessSession<SqlDataExceptionHandler<object>> sqlSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (DataAccessCommand command = sqlSession.CreateSqlCommand(sqlRequest))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));

                        dalResult = command.ExecuteScalar();

                        if (!dalResult.BusinessResult.HasViolations())
                        {
                            // A zero count becomes a Unicity error, which the private overload
                            // then moves onto the third's fields.
                            if (dalResult.CommandResultAsInt == 0)
                            {
                                businessResult.AddError(BusinessErrorKindsPV.EntityRef.Unicity, "Core.Third.Message.LastAdministratorDeleteError");
                            }
                        }
                    }

                    // The session is completed only without violations, so a failed rule or a
                    // failed query leaves it uncompleted.
                    if (!businessResult.HasViolations())
                    {
                        sqlSession.Complete();
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Flags every assigned role whose kind differs from the first assigned role's kind, so all assigned
        /// roles must share one kind. Throws when the third, its user or its role list is null.
        /// </summary>
        private void CheckUserRoleKinds(Lanlavik.PV.Common.Third.Third third, Connect connect, BusinessResult businessResult)
        {
            // When no result is supplied, violations go into a local one that the caller never
            // receives.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            Connect connection = null;

            ParameterHelper.CheckNullParameter(third);
            ParameterHelper.CheckNullParameter(third.AttachedUser);
            ParameterHelper.CheckNullParameter(third.AttachedUser.Roles);

            //Vérifie s'il y a des UserRolesKind différents dans attacheduser.Roles
            if (third.AttachedUser.Roles.Any(role => role.IsAffected == 1))
            {

                // The IF EXISTS guard makes the batch return rows only when some listed role in
                // the domain has a kind code different from the reference kind. With R1 kind A
                // first and assigned, R2 kind B and R3 kind A, only R2 comes back.
                string sqlRequest = @"IF EXISTS
                                                    (
                                                        SELECT PV.UserRole.Id 
                                                        FROM PV.UserRole
                                                        WHERE PV.UserRole.Id IN (SELECT Id FROM @UserRoleIds)
                                                        AND PV.UserRole.UserRoleKindCode != @UserRoleKindCode
                                                        AND PV.UserRole.DomainId = @DomainId
                                                    )
                                                    SELECT PV.UserRole.Id  as UserRoleId
                                                        FROM PV.UserRole
                                                        WHERE PV.UserRole.Id IN (SELECT Id FROM @UserRoleIds)
                                                        AND PV.UserRole.UserRoleKindCode != @UserRoleKindCode
                                                        AND PV.UserRole.DomainId = @DomainId ;";

                // The scope option is derived from connect. A private connection is opened only
                // when none is given, and the finally block disposes only that one, never the
                // caller's.
                using (TransactionScope sqlTran = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    if (connect == null)
                    {
                        connection = new Connect();
                        connection.Open();
                    }
                    else
                    {
                        connection = connect;
                    }
                    try
                    {
                        using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateSqlCommand(sqlRequest))
                        {
                            // Only assigned roles are sent, the same set the Any guard above
                            // tested.
                            List<Guid> userRoleIds = new List<Guid>();

                            foreach (UserRole role in third.AttachedUser.Roles)
                            {
                                if (role.IsAffected == 1)
                                {
                                    userRoleIds.Add(role.Id);
                                }
                            }

                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UserRoleIds", userRoleIds));
                            // The reference kind is taken from the first assigned role.
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@UserRoleKindCode", EnumHelperPV.StringValueOf(third.AttachedUser.Roles.First(role => role.IsAffected == 1).UserRoleKindCode), false));

                            using (Microsoft.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    // Returned ids come from the roles that were sent, so Find
                                    // locates the in-memory role whose IsAffected property carries
                                    // the violation.
                                    UserRole role = third.AttachedUser.Roles.Find(item => item.Id == SqlQueryService.GetGuidFromDataReader(dataReader, "UserRoleId"));

                                    businessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Roles"].EntityChildRef[role].PropertiesRef["IsAffected"].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, "Common.Message.ErrorUsedEntityNotExist");
                                }
                            }
                        }
                        // If the query throws, Complete is skipped and disposing the scope rolls
                        // it back.
                        sqlTran.Complete();
                    }
                    finally
                    {
                        if (connect == null)
                        {
                            connection.Dispose();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Both rules write into the same result. The role-kind rule is guarded here because it
        /// throws on a null user or a null role list.
        /// </summary>
        public void CheckUserRoles(Lanlavik.PV.Common.Third.Third third, Connect connect, BusinessResult businessResult)
        {
            this.CheckLastAdministrator(third, connect, businessResult);

            if (third.AttachedUser != null && third.AttachedUser.Roles != null)
            {
                this.CheckUserRoleKinds(third, connect, businessResult);
            }
        }

        /// <summary>
        /// Vérification de la non utilisation d'un compte 
        /// </summary>
        /// <param name="third"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param> 
        public void CheckUserUsed(Lanlavik.PV.Common.Third.Third third, Connect connect, BusinessResult businessResult)
        {
            // Adds a UsingError on the user's Login property when the same account is already
            // linked to a different third in the domain.
            ParameterHelper.CheckNullParameter(third);
            ParameterHelper.CheckNullParameter(third.AttachedUser);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string sqlRequest = string.Empty;
            Connect connection = null;
            Guid? resultGuid;


            //récupération de l'identifiant de l'utilisateur si le login est déjà utilisé par un autre tiers
            resultGuid = null;
            sqlRequest = @"SELECT PV.Third.UserId 
                        FROM PV.Third 
                        WHERE PV.Third.UserId = @UserId 
                        AND PV.Third.DomainId = @DomainId
                        AND PV.Third.Id <> @ThirdId;";

            // A user whose id is still Guid.Empty cannot be linked to another third, so the query
            // is skipped.
            if (third.AttachedUser.Id != Guid.Empty)
            {
                using (TransactionScope sqlTran = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    // Connection ownership works as in the role-kind check: a connection is opened
                    // here and disposed in finally only when connect is null.
                    if (connect == null)
                    {
                        connection = new Connect();
                        connection.Open();
                    }
                    else
                    {
                        connection = connect;
                    }

                    try
                    {
                        using (Microsoft.Data.SqlClient.SqlCommand command = connection.CreateSqlCommand(sqlRequest))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", third.AttachedUser.Id));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", third.Id));
                            // ExecuteScalar returns null when no other third uses this UserId, and
                            // the cast turns that into an empty Guid?. Any returned id means the
                            // account is already taken.
                            resultGuid = (Guid?)command.ExecuteScalar();

                            if (resultGuid.HasValue && resultGuid.Value != Guid.Empty)
                            {
                                businessResult.EntitiesRef[third].PropertiesRef["AttachedUser"].EntityChildRef[third.AttachedUser].PropertiesRef["Login"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, "Core.Third.Message.UserUsedError");
                            }
                        }
                        sqlTran.Complete();
                    }
                    finally
                    {
                        if (connect == null)
                        {
                            connection.Dispose();
                        }
                    }
                }
            }

        }
    }
}
