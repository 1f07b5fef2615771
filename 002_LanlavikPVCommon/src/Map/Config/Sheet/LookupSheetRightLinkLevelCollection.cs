/*
 * A list of LookupSheetRightLinkLevel items that can start empty or as a copy of another sequence;
 * passing a null sequence to the copying constructor throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Right link levels listed by a lookup.</summary>
    public class LookupSheetRightLinkLevelCollection : List<LookupSheetRightLinkLevel>
    {
        public LookupSheetRightLinkLevelCollection()
        {
        }

        public LookupSheetRightLinkLevelCollection(IEnumerable<LookupSheetRightLinkLevel> items)
            : base(items)
        {
        }
    }
}
