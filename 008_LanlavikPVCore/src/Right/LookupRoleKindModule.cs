/*
 * Offers just Owner and Extender, in that order, to an enum lookup that takes no parameters; a new
 * list is built on each call.
 */
using System.Collections.Generic;

using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;  

namespace Lanlavik.PV.Core.Right
{
    public class LookupRoleKindModule : 
        EnumLookupModule
        <
            LookupRoleKindModule, UserRoleKinds, LookupParamsEmpty
        >
    {
        protected override IEnumerable<UserRoleKinds> LoadValues()
        {
            return new List<UserRoleKinds>(
                new UserRoleKinds[]
                {
                    UserRoleKinds.Owner,
                    UserRoleKinds.Extender
                }
            );
        }
    }
}
