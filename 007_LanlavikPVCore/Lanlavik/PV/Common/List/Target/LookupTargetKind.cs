/*
 * A lookup entry that pairs an int Id with a Name for target kinds.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupTargetKind
    {
        public string Name { get; set; }

        public int Id { get; set; }
    }
}
