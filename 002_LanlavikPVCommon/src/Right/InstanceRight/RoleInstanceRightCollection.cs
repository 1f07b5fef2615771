using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right.InstanceRight
{
    /// <summary>Instance rights of roles.</summary>
    public class RoleInstanceRightCollection : List<RoleInstanceRight>
    {
    }
}
