using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.TreatmentKind
{
    /// <summary>A treatment kind of the domain as a lookup lists it.</summary>
    public class LookupTreatmentKind : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public string Name { get; set; }

        public string Code { get; set; }
    }
}
