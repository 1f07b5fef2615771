using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>How often a plot of a Wanaka order gets organic intakes (PV_System.WanakaOrganicIntakeFreq).</summary>
    public class WanakaOrganicIntakeFreq
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
