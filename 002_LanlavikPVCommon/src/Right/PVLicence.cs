using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>The PV licence of the solution: activities, commercial modules, country and customer kind.</summary>
    public class PVLicence
    {
    }
}
