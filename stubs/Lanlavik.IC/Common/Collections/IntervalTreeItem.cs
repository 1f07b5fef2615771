// Stand-in for the maker's framework Lanlavik.IC.Common.Collections.IntervalTreeItem<TKey, TValue>.
namespace Lanlavik.IC.Common.Collections
{
    public class IntervalTreeItem<TKey, TValue>
    {
        public IntervalTreeItem(Interval<TKey> interval, TValue value)
        {
            Interval = interval;
            Value = value;
        }

        public Interval<TKey> Interval { get; }

        public TValue Value { get; }
    }
}
