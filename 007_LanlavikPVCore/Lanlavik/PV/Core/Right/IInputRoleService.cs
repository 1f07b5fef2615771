/*
 * Loads, adds, updates and deletes roles; status goes out through a BusinessResult, and deletion
 * takes a list of role Guids.
 */
namespace Lanlavik.PV.Core.Right
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Right;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputRoleService.</summary>
    public interface IInputRoleService
    {
        RoleCollection LoadRoles(out BusinessResult businessResult);

        void DeleteRoles(List<System.Guid> roleIds, out BusinessResult businessResult);

        void AddRole(Role role, out BusinessResult businessResult);

        void UpdateRole(Role role, out BusinessResult businessResult);
    }
}
