using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of plot as the lookup lists show it.</summary>
    public class LookupPlotKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
