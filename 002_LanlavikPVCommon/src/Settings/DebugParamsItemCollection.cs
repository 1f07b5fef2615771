using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The debug parameters of a set.</summary>
    public class DebugParamsItemCollection : List<DebugParamsItem>
    {
    }
}
