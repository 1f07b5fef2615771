/*
 * Lookup entry that pairs an int id with a display name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupProductionKind
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
