using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A crop-protection advice tool with its category.</summary>
    public class LookupOADPhyto
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public OADPhytoCategory OADPhytoCategory { get; set; }
    }
}
