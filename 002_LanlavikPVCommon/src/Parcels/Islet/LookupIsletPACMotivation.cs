using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>A PAC motivation of an islet.</summary>
    public class LookupIsletPACMotivation
    {
        public int Id { get; set; }

        public string MotivationType { get; set; }

        public string Name { get; set; }

        public bool NeedJustication { get; set; }

        public string TelePACCode { get; set; }
    }
}
