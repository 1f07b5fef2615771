using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A protection kind of a plot.</summary>
    public class LookupProtectionKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
