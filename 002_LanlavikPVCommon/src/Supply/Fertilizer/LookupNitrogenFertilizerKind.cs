using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>A kind of nitrogen fertilizer as a lookup lists it.</summary>
    public class LookupNitrogenFertilizerKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
