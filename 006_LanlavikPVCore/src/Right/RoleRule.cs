using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Classe définissant les règles de gestion concernant les rôles.
    /// </summary>
    public class RoleRule
    {
        #region InitializeDefaultValues

        /// <summary>
        /// Initialise les valeurs par défaut d'un nouveau rôle.
        /// </summary>
        /// <param name="newRole">Le nouveau rôle.</param>
        public void InitializeDefaultValues(Role newRole)
        {
            // Each new role gets a fresh Id and starts as a non-system third-farm role with no
            // users attached.
            ParameterHelper.CheckNullParameter(newRole, "newRole");

            newRole.Id = System.Guid.NewGuid();
            newRole.UserRoleKindCode = UserRoleKinds.ThirdFarm;
            // IsSystem is numeric, and 0 means a user-defined role. UserRule.InitializeRoles
            // relies on this: a role with 0 becomes affected by default.
            newRole.IsSystem = 0;
            newRole.Comment = string.Empty;
            newRole.ThirdUsers = new ThirdUserCollection();
        }

        #endregion

        #region CheckNameRequired

        /// <summary>
        /// Vérification de la présence du nom (champ obligatoire) d'un rôle.
        /// </summary>
        /// <param name="role">Le rôle à vérifier.</param>
        /// <param name="businessResult">Le résultat de la vérification.</param>
        public void CheckNameRequired(Role role, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(role, "role");

            // Replacing a null result with a local one keeps the method from throwing, but any
            // violations added to it are lost to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Trimming writes back to the role, so a name made only of spaces becomes empty and
            // fails the check below.
            if (role.Name != null)
            {
                role.Name = role.Name.Trim();
            }

            if (string.IsNullOrEmpty(role.Name))
            {
                businessResult.EntitiesRef[role].PropertiesRef[lambda.Name(() => role.Name)].Violations.Add(
                    BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Right.Message.RoleNameRequiredError");
            }
        }

        #endregion

        #region CheckRoleKindChange

        /// <summary>
        /// Vérification sur un rôle que le changement de type de rôle est possible.
        /// </summary>
        /// <param name="role">Le rôle à vérifier.</param>
        /// <param name="businessResult">Le résultat de la vérification.</param>
        public void CheckRoleKindChange(Role role, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(role, "role");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            //Erreur si le rôle est déjà associé à un tiers.
            if (role.ThirdUsers != null && role.ThirdUsers.Count > 0 && !GuidHelper.IsNullOrEmpty(role.ThirdUsers[0].ThirdId))
            {
                businessResult.EntitiesRef[role].PropertiesRef[lambda.Name(() => role.UserRoleKindName)].Violations.Add(
                     BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Right.Message.RoleKindChangingError");
            }
        }

        #endregion
    }
}
