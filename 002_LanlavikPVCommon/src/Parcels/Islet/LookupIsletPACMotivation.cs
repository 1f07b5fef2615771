using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>A PAC motivation of an islet, an item of the motivation lookup (keyed by its number, not by a Guid).</summary>
    public class LookupIsletPACMotivation : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public new int Id { get; set; }

        public string MotivationType { get; set; }

        public string Name { get; set; }

        public bool NeedJustication { get; set; }

        public string TelePACCode { get; set; }
    }
}
