using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>An irrigation kind, with the function right that shows it.</summary>
    public class LookupIrrigationKind
    {
        public int Id { get; set; }

        public int? FunctionnalRightId { get; set; }

        public string Name { get; set; }
    }
}
