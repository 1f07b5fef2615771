/*
 * One sowing kind for lookup lists, pairing an int Id with a Name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A sowing kind.</summary>
    public class LookupSowingKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
