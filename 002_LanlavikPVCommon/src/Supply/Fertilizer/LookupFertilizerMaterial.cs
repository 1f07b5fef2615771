using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>A fertilizer material of the Spanish notebook (SIEX) list.</summary>
    public class LookupFertilizerMaterial
    {
        public short Id { get; set; }

        public string SiexCode { get; set; }

        public string Name { get; set; }
    }
}
