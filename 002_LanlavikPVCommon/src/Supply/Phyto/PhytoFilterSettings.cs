using System;
using Lanlavik.PV.Common.Settings;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>What the user filters the phytos on: their kinds and their name.</summary>
    public class PhytoFilterSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public List<int> PhytoKinds { get; set; }

        public string NameFiltering { get; set; }
    }
}
