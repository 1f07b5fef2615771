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
    }
}
