using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A fertilizing advice tool, with its map aspect.</summary>
    public class LookupOADFertilizing
    {
        public Guid Id { get; set; }

        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }

        public string Name { get; set; }
    }
}
