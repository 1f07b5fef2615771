using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>The ceilings of an active substance.</summary>
    public class ActiveSubstanceCeilingCollection : List<ActiveSubstanceCeiling>
    {
        public ActiveSubstanceCeilingCollection()
        {
        }

        /// <summary>A collection holding the items given.</summary>
        public ActiveSubstanceCeilingCollection(IEnumerable<ActiveSubstanceCeiling> items)
            : base(items)
        {
        }
    }
}
