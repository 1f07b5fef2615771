using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>An irrigation kind, with the function right that shows it.</summary>
    public class LookupIrrigationKind
    {
        public int Id { get; set; }

        public int? FunctionnalRightId { get; set; }

        /// <summary>The aspect the map gives the plots of this irrigation kind.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }

        public string Name { get; set; }
    }
}
