using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Technical rights of roles.</summary>
    public class TechnicalRoleRightCollection : List<TechnicalRoleRight>
    {
    }
}
