using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>What the user filters the phytos on: their kinds and their name.</summary>
    public class PhytoFilterSettings
    {
        public List<int> PhytoKinds { get; set; }

        public string NameFiltering { get; set; }
    }
}
