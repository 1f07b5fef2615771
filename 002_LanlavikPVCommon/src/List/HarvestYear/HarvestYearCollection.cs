/*
 * A list of HarvestYear items that can start empty or as a copy of another sequence; a null
 * sequence throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    /// <summary>A list of HarvestYear.</summary>
    public class HarvestYearCollection : List<HarvestYear>
    {
        public HarvestYearCollection()
        {
        }

        public HarvestYearCollection(IEnumerable<HarvestYear> items)
            : base(items)
        {
        }
    }
}
