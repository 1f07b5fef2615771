using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of sensitive area, with its map aspect.</summary>
    public class LookupSensitiveArea
    {
        public int Id { get; set; }

        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }

        public string Name { get; set; }
    }
}
