using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.OtherSupply
{
    /// <summary>What the user filters the other supplies on: their kinds and their name.</summary>
    public class OtherFilterSettings
    {
        public List<int> OtherSupplyKinds { get; set; }

        public string NameFiltering { get; set; }
    }
}
