using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    /// <summary>List helpers of the PV.</summary>
    public static class ListHelperPV
    {
        /// <summary>Cuts the list into consecutive pieces of at most <paramref name="size"/> items, in order.</summary>
        public static IEnumerable<List<T>> CutList<T>(this List<T> list, int size)
        {
            for (int i = 0; i < list.Count; i += size)
                yield return list.GetRange(i, System.Math.Min(size, list.Count - i));
        }
    }
}
