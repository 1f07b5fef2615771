using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>A technical right given to a role.</summary>
    public class TechnicalRoleRight
    {
    }
}
