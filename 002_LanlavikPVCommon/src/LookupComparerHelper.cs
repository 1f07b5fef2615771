namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Helpers of the lookup comparers: the entries whose name starts with the text searched come first.
    /// </summary>
    public static class LookupComparerHelper
    {
        /// <summary>
        /// Negative when only the first name starts with the text searched, positive when only the second does, zero when
        /// both or neither do (the caller then orders them otherwise).
        /// </summary>
        public static int CompareFilterValueStartFirst(StringWithoutDiacriticsSearch search, string x, string y)
        {
            bool xStarts = search.StartsWithSearch(x);
            bool yStarts = search.StartsWithSearch(y);
            if (xStarts == yStarts)
            {
                return 0;
            }
            return xStarts ? -1 : 1;
        }
    }
}
