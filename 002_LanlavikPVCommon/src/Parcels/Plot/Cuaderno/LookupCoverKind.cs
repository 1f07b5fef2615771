/*
 * Holds one cover kind as a lookup list item: a short id and its name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Cuaderno
{
    /// <summary>A kind of cover (Cuaderno).</summary>
    public class LookupCoverKind
    {
        /// <summary>
        /// A short, like the CoverKindIds a CuadernoPlot keeps and the lookup filter's key.
        /// </summary>
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
