using System.Collections.Generic;

namespace Lanlavik.PV.Common.DataProvider
{
    /// <summary>
    /// Compares the collections of two queries of a data provider's cache: equal when both are null or hold the same
    /// values whatever their order (the framework's comparison).
    /// </summary>
    public static class EqualsHelper<T>
    {
        public static bool AreEquals(IEnumerable<T> first, IEnumerable<T> second)
        {
            return Lanlavik.EqualsHelper<T>.AreEquals(first, second);
        }
    }
}
