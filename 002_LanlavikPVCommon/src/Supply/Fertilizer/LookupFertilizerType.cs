using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>A fertilizer type of the Spanish notebook (SIEX) list.</summary>
    public class LookupFertilizerType
    {
        public short Id { get; set; }

        public string Code { get; set; }
    }
}
