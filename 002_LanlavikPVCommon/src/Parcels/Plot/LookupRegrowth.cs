using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A regrowth kind of a crop.</summary>
    public class LookupRegrowth
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
