/*
 * Manages roles: loading, deleting, adding and updating them. Each public method creates a new
 * BusinessResult and hands it back through its out parameter. RoleRuleService checks run first,
 * and RoleDalService is called only when no violations have been collected. The data layer is
 * always called with a RoleFilter at the RightWithAssociations info level. Adding a role also
 * triggers a recomputation of domain rights through InputRightService.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common;
using BusinessFilter = Lanlavik.PV.Common.BusinessFilter;


namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// <seealso cref="IInputRoleService"/>
    /// </summary>
    public class InputRoleService : Lanlavik.ServiceModel.ServiceBase, IInputRoleService
    {

        /// <summary>
        /// Chargement des rôles.
        /// </summary>
        /// <param name="businessResult">Résultat.</param>
        /// <returns>Les rôles.</returns>
        public RoleCollection LoadRoles(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // Data-layer problems are written into the result that was just created, so the caller
            // gets them through the out parameter.
            return RoleDalService.LoadRoles(false, new RoleFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.RightWithAssociations }, businessResult);
        }

        /// <summary>
        /// Suppression de roles.
        /// </summary>
        /// <param name="roleIds">Liste des Id des rôles.</param>
        /// <param name="businessResult">Résultat.</param>
        public void DeleteRoles(List<System.Guid> roleIds, out BusinessResult businessResult)
        {
            // This list holds only the ids that passed the deletable check. It is the list passed
            // to the data layer, not the incoming roleIds.
            var roleIdList = new List<System.Guid>();
            string roleName = string.Empty;

            ParameterHelper.CheckNullParameter(roleIds, "roleIds");
            businessResult = new BusinessResult();
            // Contrôle des rôles pas supprimables
            BusinessResult viols;
            // Each id is checked on its own, and its violations are merged whether or not it
            // passed. For example, with ids A and B where only B fails, A is listed, but B's
            // violations still block the whole deletion, so nothing is removed.
            foreach (var roleId in roleIds)
            {
                if (new RoleRuleService().CheckDbAuthenticatedUserRole(roleId, out roleName, out viols))
                {
                    roleIdList.Add(roleId);
                }
                businessResult.Merge(viols);
            }
            if (!businessResult.HasViolations())
                RoleDalService.DeleteRoles(roleIdList, new Common.Right.RoleFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.RightWithAssociations }, businessResult);
        }

        /// <summary>
        /// Ajoute un role.
        /// </summary>
        /// <param name="role">Role.</param>
        /// <param name="businessResult">Résultat.</param>
        public void AddRole(Role role, out BusinessResult businessResult)
        {
            RoleCollection roles;

            ParameterHelper.CheckNullParameter(role, "role");
            businessResult = new BusinessResult();
            roles = new RoleCollection();
            // AddRoles takes a collection, so the single role is wrapped in one.
            roles.Add(role);
            // Controle d'unicité
            RoleRuleService ruleService = new RoleRuleService();
            // The unicity check writes directly into businessResult, and any violation it adds
            // prevents the insert.
            ruleService.CheckUnicity(role, businessResult);
            if (!businessResult.HasViolations())
            {
                RoleDalService.AddRoles(roles, new Common.Right.RoleFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.RightWithAssociations }, businessResult);
                // Domain rights are refreshed only after a clean insert. The out call replaces
                // businessResult with the result of that refresh, so the caller receives that
                // object instead of the one filled by the insert.
                if (!businessResult.HasViolations())
                {
                    // Mise à jour des droits calculés
                    new InputRightService().UpdateDomainRights(out businessResult);
                }
            }
        }

        /// <summary>
        /// Met à jour un role.
        /// </summary>
        /// <param name="role">Role.</param>
        /// <param name="businessResult">Résultat.</param>
        public void UpdateRole(Role role, out BusinessResult businessResult)
        {
            string roleName = string.Empty;

            ParameterHelper.CheckNullParameter(role, "role");
            businessResult = new BusinessResult();
            if (!businessResult.HasViolations())
            {
                BusinessResult viols;
                // Interdit la modification du rôle d'un utilisateur connecté
                if (!new RoleRuleService().CheckAuthenticatedUserRole(role, out viols))
                {
                    BusinessResult viols2;
                    if (!new RoleRuleService().CheckDbAuthenticatedUserRole(role.Id, out roleName, out viols2))
                        businessResult.EntitiesRef[role].PropertiesRef["ThirdUsers"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error, "Core.Right.Message.ConnectedUserRoleError", new object[] { roleName });

                    businessResult.Merge(viols);
                    businessResult.Merge(viols2);
                }
                // Controle d'unicité
                if (!businessResult.HasViolations())
                {
                    // Unicity is checked only when the connected-user checks left no violations,
                    // and the update runs only if unicity passes as well.
                    RoleRuleService ruleService = new RoleRuleService();
                    ruleService.CheckUnicity(role, businessResult);
                    if (!businessResult.HasViolations())
                    {
                        RoleCollection roles;

                        roles = new RoleCollection();
                        roles.Add(role);
                        RoleDalService.UpdateRoles(roles, new Common.Right.RoleFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.RightWithAssociations }, businessResult);
                    }
                }
            }
        }
    }
}
