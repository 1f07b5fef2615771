// Stand-in for the maker's framework Lanlavik.IC.Common.Collections.IntervalTree (factory of items).
namespace Lanlavik.IC.Common.Collections
{
    public static class IntervalTree
    {
        /// <summary>An item holding <paramref name="value"/> over [start, end).</summary>
        public static IntervalTreeItem<TKey, TValue> MakeItem<TKey, TValue>(TKey start, TKey end, TValue value)
        {
            return new IntervalTreeItem<TKey, TValue>(Interval.Make(start, end), value);
        }
    }
}
