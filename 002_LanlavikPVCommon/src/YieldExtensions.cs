using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    /// <summary>A sequence of one item.</summary>
    public static class YieldExtensions
    {
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }
    }
}
