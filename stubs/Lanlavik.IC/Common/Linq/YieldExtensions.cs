// Stand-in for the maker's framework extension Lanlavik.IC.Common.Linq.YieldExtensions.Yield: a sequence of one item.
// Every file that calls Yield imports this namespace; Yield is nowhere else, so no call is ambiguous.
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Linq
{
    public static class YieldExtensions
    {
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }
    }
}
