using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>An advice mode (PV_System.AdviceMode) as the lookup lists show it.</summary>
    public class LookupAdviceMode
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
