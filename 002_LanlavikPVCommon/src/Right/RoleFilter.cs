using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Filter of the roles.</summary>
    public class RoleFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
