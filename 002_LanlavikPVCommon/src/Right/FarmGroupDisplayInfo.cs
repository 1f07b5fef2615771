using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>What the farm group display of a concept shows.</summary>
    public class FarmGroupDisplayInfo
    {
    }
}
