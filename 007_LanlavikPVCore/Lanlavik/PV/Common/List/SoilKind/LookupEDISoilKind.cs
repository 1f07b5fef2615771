/*
 * A lookup entry for an EDI soil kind: an int Id, a Name and a string Code.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class LookupEDISoilKind
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
