using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>A fertilizer of the fertilizing referential as a lookup lists it.</summary>
    public class LookupFertiFertilizer
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
