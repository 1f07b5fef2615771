using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>A unit as listed in lookups.</summary>
    public class LookupUnit
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Symbol shown after a value, e.g. "t" or "ha".</summary>
        public string Symbol { get; set; }

        /// <summary>Kind of the unit (mass, volume, surface...); units convert only within one kind.</summary>
        public UnitKinds UnitKinds { get; set; }

        /// <summary>Factor to the base unit of the kind.</summary>
        public decimal Conversion { get; set; }
    }
}
