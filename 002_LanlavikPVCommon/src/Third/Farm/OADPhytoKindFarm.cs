using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>The address of a crop-protection advice tool for a farm.</summary>
    public class OADPhytoKindFarm
    {
        public Guid FarmId { get; set; }

        public OADPhytoKind Kind { get; set; }

        public string Url { get; set; }
    }
}
