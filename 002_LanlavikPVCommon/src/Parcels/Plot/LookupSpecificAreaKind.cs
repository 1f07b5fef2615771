using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of specific area of a plot.</summary>
    public class LookupSpecificAreaKind
    {
        public int Id { get; set; }

        /// <summary>The aspect the map gives the plots of this specific area kind.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }

        public string Name { get; set; }
    }
}
