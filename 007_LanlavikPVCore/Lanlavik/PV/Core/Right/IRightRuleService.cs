/*
 * Declares role-right upkeep and the filtering of computed right ids, the latter given either a
 * connection or a FunctionManager.
 */
namespace Lanlavik.PV.Core.Right
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Right.InstanceRight;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>Contract of the service RightRuleService.</summary>
    public interface IRightRuleService
    {
        void UpdateTechnicalRoleRightsForRole(Guid roleId, string newRoleKindCode, bool userRoleIsSystem, out BusinessResult businessResult);

        /// <summary>
        /// Both overloads take and return lists of nullable ints; callers pick the one that matches
        /// what they hold, a Connect or a FunctionManager.
        /// </summary>
        BusinessResult<List<int?>> GetAuthorizedComputedRights(List<int?> computedRightIds, Lanlavik.Progiciel.Data.Connect connect);

        BusinessResult<List<int?>> GetAuthorizedComputedRights(List<int?> computedRightIds, FunctionManager functionManager);
    }
}
