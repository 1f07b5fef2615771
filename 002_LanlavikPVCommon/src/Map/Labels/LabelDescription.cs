using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>What a sheet's labels show: their variables in order and how they are put together.</summary>
    public class LabelDescription
    {
        public ConcatMode ConcatMode { get; set; }

        public List<LabelVariable> Variables { get; set; }

        /// <summary>A copy with its own list of the same variables.</summary>
        public LabelDescription Clone()
        {
            return new LabelDescription { ConcatMode = ConcatMode, Variables = Variables != null ? new List<LabelVariable>(Variables) : null };
        }
    }
}
