using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Technical rights.</summary>
    public class TechnicalRightCollection : List<TechnicalRoleRight>
    {
    }
}
