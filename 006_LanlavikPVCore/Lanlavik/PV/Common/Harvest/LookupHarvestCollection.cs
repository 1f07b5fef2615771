/*
 * A List of LookupHarvest whose only constructor of its own builds it empty.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>A list of LookupHarvest.</summary>
    public class LookupHarvestCollection : List<LookupHarvest>
    {
        public LookupHarvestCollection()
        {
        }
    }
}
