using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of grassing of planted grapes, with its map aspect.</summary>
    public class LookupGrassingKind
    {
        public int Id { get; set; }

        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }

        public string Name { get; set; }
    }
}
