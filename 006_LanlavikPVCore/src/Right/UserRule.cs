using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.UserDirectory;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Règles de gestion liées aux entités implémentant l'interface IUserIdentifiable.
    /// </summary>
    public class UserRule
    {
        #region CheckRequiredFields

        public UserRule() { }

        /// <summary>
        /// Vérifie la présence des informations obligatoires lors d'un affectation d'utilisateur à l'aide de l'assistant
        /// </summary>
        /// <param name="user">L'urilisateurs à vérifier</param>
        /// <param name="isFAHDeployment">True si on est en déploiement FAH</param>
        /// <param name="businessResult">BusinessResult pour la remontée des messages d'erreur</param>
        /// <param name="readablePassword">The password as typed on the user screen; null (an imported user) checks the stored password.</param>
        public void CheckRequiredFields(PVUser user, bool isFAHDeployment, BusinessResult businessResult, string readablePassword = null)
        {
            //Appel de la règle commune à l'identification Windows et l'identification applicative
            new PVUserDirectoryRule().CheckUserRequiredFields(user, isFAHDeployment, businessResult, readablePassword);

            // The shared directory checks run first, then the role check adds its own error to the
            // same result.
            CheckRoleRequired(user, businessResult);
        }

        /// <summary>
        /// Vérifie la présence d'un rôle (obligatoire dans le cadre d'une affectation)
        /// </summary>
        /// <param name="user">L'utilisateur à vérifier</param>
        /// <param name="businessResult">BusinessResult pour la remontée des messages d'erreur</param>
        public void CheckRoleRequired(PVUser user, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(user, "user");
            // Throws if Roles is null. An empty list is allowed and leads to the Required error.
            ParameterHelper.CheckNullParameter(user.Roles, "user.Roles");

            foreach (UserRole role in user.Roles)
            {
                // A single affected role is enough. The error is added only when no role has
                // IsAffected equal to 1.
                if (role.IsAffected == 1)
                {
                    return;
                }
            }

            businessResult.EntitiesRef[user].PropertiesRef[lambda.Name(() => user.Roles)].Violations.Add(
                 BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.Message.UserRoleRequired");
        }

        #endregion

        #region InitializeDefaultValues

        /// <summary>
        /// Initialise les valeurs par défaut d'un nouvel utilisateur.
        /// </summary>
        /// <param name="user">Le nouvel utilisateur.</param>
        /// <param name="third">Le tiers utilisé pour initialiser l'utilisateur. La cohérence du login n'est pas vérifiée.</param>
        /// <param name="defaultPassword">Le mot de passe par défaut du nouvel utilisateur.</param>
        /// <param name="roles">Les rôles utilisateurs issue de la session courante.</param>
        /// <param name="domainId">L'identifiant du domaine</param>
        public void InitializeDefaultValues(PVUser user, Lanlavik.PV.Common.Third.Third third,
           string defaultPassword, List<Role> roles, int domainId)
        {
            ParameterHelper.CheckNullParameter(user, "user");
            ParameterHelper.CheckNullParameter(third, "third");
            ParameterHelper.CheckNullParameter(roles, "roles");

            user.Id = Guid.NewGuid();
            // The login is generated from the third party's names. Name must not be null, or
            // GetDefaultLogin throws.
            user.Login = GetDefaultLogin(third.ThirdDescription.FirstName, third.ThirdDescription.Name);
            user.FirstName = third.ThirdDescription.FirstName;
            user.LastName = third.ThirdDescription.Name;
            // A null or empty default password leaves the user's existing Password untouched.
            if (!StringHelper.IsNullOrEmpty(defaultPassword))
            {
                user.Password = defaultPassword;
            }
            user.Email = third.ThirdDescription.Email;
            user.IsRoot = false;
            user.Domain = new DomainDescription();
            user.Domain.Id = domainId;

            InitializeRoles(user, roles);

            // With an empty role list, UserRoleKind keeps its previous value.
            if (roles.Count > 0)
            {
                user.UserRoleKind = roles[0].UserRoleKindCode;/*fonctionnement OK puisque les roles tiers uniquement sont renseignés dans l'écran*/
            }
        }

        /// <summary>
        /// Initialiser les rôles d'un utilisateur.
        /// </summary>
        /// <param name="user">L'utilisateur.</param>
        /// <param name="roles">Les rôles à initialiser.</param>
        public void InitializeRoles(PVUser user, List<Role> roles)
        {
            ParameterHelper.CheckNullParameter(user, "user");
            ParameterHelper.CheckNullParameter(roles, "roles");

            // Replaces any existing roles instead of merging with them.
            user.Roles = new List<UserRole>();

            foreach (var role in roles)
            {
                user.Roles.Add(
                    new UserRole
                    {
                        Id = role.Id,
                        IsSystem = role.IsSystem,
                        UserRoleKindCode = role.UserRoleKindCode,
                        IsAffected = (short)(role.IsSystem == 0 ? 1 : 0)
                    });
            }
        }

        private string GetDefaultLogin(string firstName, string name)
        {
            ParameterHelper.CheckNullParameter(name, "name");

            return UserDirectoryHelper.GenerateUserLogin(firstName, name);
        }

        #endregion

        #region CheckDirectory

        /// <summary>
        /// Vérifie que l'annuaire associé est renseigné.
        /// </summary>
        public void CheckDirectory(DirectoryKind directoryKind)
        {
            // Only PV, AD and LDAP are accepted. Any other value, including an unset enum, throws.
            if (directoryKind != DirectoryKind.PV &&
                directoryKind != DirectoryKind.AD &&
                directoryKind != DirectoryKind.LDAP)
            {
                throw new System.Exception("User directory must be informed!");
            }
        }

        #endregion
    }
}
