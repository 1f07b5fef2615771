using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>What a sheet's labels show: their variables in order and how they are put together.</summary>
    public class LabelDescription
    {
        public ConcatMode ConcatMode { get; set; }

        public List<LabelVariable> Variables { get; set; }
    }
}
