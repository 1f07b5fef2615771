using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Right.InputRole;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Deletion of the roles of the role screen: the system roles stay (the screen's confirmation tells when the selection
    /// holds one), the others are deleted through the role service.
    /// </summary>
    public class RoleDeleteManager : EntityDeleteManager<Role, RoleView, Guid>
    {
        public RoleDeleteManager(UIListModule<Role, RoleView> module)
            : base(module)
        {
            DeleteMessagesPath = "Core.Right.Role";
        }

        /// <inheritdoc/>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            ServiceProviderHelper<IInputRoleService>.Instance.DeleteRoles(ids, out businessResult);
        }

        /// <inheritdoc/>
        protected override string GetName(RoleView view)
        {
            return view.Name;
        }

        /// <inheritdoc/>
        protected override List<RoleView> FilterItemsToDelete(List<RoleView> deletedItems)
        {
            return deletedItems.FindAll(role => role.IsSystem != 1);
        }
    }
}
