using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>An advice mode (PV_System.AdviceMode) as the lookup lists show it.</summary>
    public class LookupAdviceMode
    {
        public int Id { get; set; }

        /// <summary>The aspect the map gives the plots of this advice mode.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }

        public string Name { get; set; }
    }
}
