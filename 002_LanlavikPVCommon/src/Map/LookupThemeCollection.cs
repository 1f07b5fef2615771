/*
 * A list of LookupTheme items that can start empty or as a copy of another sequence; a null
 * sequence throws.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Themes listed by a lookup.</summary>
    public class LookupThemeCollection : List<LookupTheme>
    {
        public LookupThemeCollection()
        {
        }

        public LookupThemeCollection(IEnumerable<LookupTheme> items)
            : base(items)
        {
        }
    }
}
