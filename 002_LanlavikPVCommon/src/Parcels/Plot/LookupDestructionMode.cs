using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A destruction mode of a crop.</summary>
    public class LookupDestructionMode
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
