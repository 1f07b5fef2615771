/*
 * A lookup entry for a target that extends LookupEntity with its int kind id and kind name, its
 * Name, short visibility and referential flags, and an EDI code.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupTarget : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public int TargetKindId { get; set; }

        public string KindName { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        public string EDICode { get; set; }

        public short IsReferential { get; set; }
    }
}
