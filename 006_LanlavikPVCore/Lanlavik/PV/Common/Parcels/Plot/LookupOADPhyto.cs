using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A crop-protection advice tool with its category, keyed by its kind's number (PV_System.OADPhytoKind.Id), as
    /// its lookup, data provider and filter key it.</summary>
    public class LookupOADPhyto
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public OADPhytoCategory OADPhytoCategory { get; set; }
    }
}
