using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Right.InputRole;

namespace Lanlavik.PV.Core.Right
{
    /// <summary>
    /// Deletion of the users of a role, rows of the role screen: they leave the role when it is saved, and the manager
    /// gives the confirmation naming them.
    /// </summary>
    public class ThirdUserDeleteManager : EntityDeleteManager<ThirdUser, ThirdUserView, Guid>
    {
        public ThirdUserDeleteManager(IList<ThirdUserView> deletedItems)
            : base(deletedItems)
        {
            DeleteMessagesPath = "Core.Right.ThirdUser";
        }

        /// <inheritdoc/>
        protected override string GetName(ThirdUserView view)
        {
            return string.Join(" ", view.FirstName, view.LastName).Trim();
        }
    }
}
